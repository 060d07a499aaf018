// The catalogue (UI_ModelListView), its web pages (UI_WebPublicModel, UI_ExbitionHall) and the
// hologram lists (UI_QHListView, UI_QHPublic, UI_QHMain).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts the app itself with App.Start, so no state passes between tests apart from
    /// what a test writes to a data directory and hands back to App.Start.
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// Scene paths built from the main panel root: List is the model list's scroll view, and QH
        /// is the parent of the own and public hologram lists.
        /// </summary>
        const string M = "UI/UI_Main/Main";
        const string Model = M + "/Top/scrollView/page/Model";
        const string List = Model + "/ModelList";
        const string QH = M + "/Top/scrollView/QH";


        /// <summary>
        /// Returns a copy of App.Log made while holding the lock on that list, so callers can
        /// filter and search it with LINQ without enumerating the live list.
        /// </summary>
        static List<string> Logs()
        {
            lock (App.Log) return App.Log.ToList();
        }

        /// <summary>
        /// Polled through App.RunUntil: true only when the grid has exactly rows children and every
        /// child's "icon" texture is set. A grid with more rows than expected also returns false,
        /// and a row without an "icon" child would throw.
        /// </summary>
        static bool IconsLoaded(string grid, int rows)
        {
            Transform g = Game.Find(grid).transform;
            return g.childCount == rows && g.Cast<Transform>().All(r => r.Find("icon").GetComponent<UITexture>().mainTexture != null);
        }

        // My models: signed in, the tab opens the list, which asks for its first page.
        static void OpenModels()
        {
            App.Login();
            Game.Click(M, "ClickModelView");
        }

        /// <summary>
        /// Drags the list by dy and then releases it. In the drag test a negative dy pulls the list
        /// down and a positive one pushes it up past its end.
        /// </summary>
        static void Pull(float dy)
        {
            Game.Drag(List, 0, dy);
            Game.Press(List, false);
        }

        [Fact]
        public void ModelRowsAndIconsCachedForNextStart()
        {
            // App.Start returns the data directory, where the icons are expected under res/Icon.
            string dir = App.Start();
            OpenModels();
            Assert.True(App.RunUntil(() => IconsLoaded(List + "/UIGride", 3)), "rows or icons missing");
            string[] sn = { "cube", "pyramid", "poster" };
            for (int i = 0; i < 3; i++)
            {
                Transform row = Game.Find(List + "/UIGride/" + (i + 1)).transform;
                // Rows are 270 apart going down: rows 1, 2 and 3 sit at 0, -270 and -540.
                Assert.Equal(-270f * i, row.localPosition.y);
                Assert.Equal(120, row.Find("icon").GetComponent<UITexture>().width);
                Assert.True(File.Exists(Path.Combine(dir, "res/Icon", sn[i] + ".xht")));
            }
            // The next start (saved session) reads the icon from disk: a 32x32 one there shows.
            string cube = Path.Combine(dir, "res/Icon/cube.xht");
            byte[] b = File.ReadAllBytes(cube);
            b[19] = 32;
            b[23] = 32;
            File.WriteAllBytes(cube, b);
            // Restarts on the same directory, so the icon cache and saved session from the first
            // run are kept.
            App.Start(true, dir);
            Assert.True(App.RunUntil(() => Game.Scene() == "UI_Main"), "no start with the saved session");
            Game.Step(Game.FrameTime, 2);
            Game.Click(M, "ClickModelView");
            Assert.True(App.RunUntil(() => IconsLoaded(List + "/UIGride", 3)), "rows or icons missing");
            Assert.Equal(32, Game.Find(List + "/UIGride/1/icon").GetComponent<UITexture>().mainTexture.width);
        }

        [Fact]
        public void ModelDragPagesRefreshesAndEnds()
        {
            App.Start();
            // With a page size of 2, the three models take two pages: two rows come first, then
            // one more row, and the next pull finds nothing.
            Config.pageSize = 2;
            OpenModels();
            Transform grid = Game.Find(List + "/UIGride").transform;
            // Waits for the overlay to close as well, so that later checks of Waiting see only the
            // requests made by the pulls.
            Assert.True(App.RunUntil(() => grid.childCount == 2 && !App.On("UI/UI_Main/Waiting")), "no first page");
            // A small pull down does nothing; past 80 it asks for page 1 again.
            Pull(-60);
            Assert.False(App.On("UI/UI_Main/Waiting"));
            Pull(-120);
            Assert.True(App.On("UI/UI_Main/Waiting"));
            Assert.True(App.RunUntil(() => !App.On("UI/UI_Main/Waiting")), "no reply");
            // Up past the end: the next page.
            Pull(400);
            Assert.True(App.RunUntil(() => grid.childCount == 3), "no next page");
            // The third row continues the same 270 spacing: -270 × 2 = -540.
            Assert.Equal(-540f, grid.Find("3").localPosition.y);
            // Again: all shown.
            Pull(400);
            Assert.Equal(new[] { "已无更多商品" }, App.Prompts());
        }

        [Fact]
        public void ModelClickOpensItsPage()
        {
            App.Start();
            OpenModels();
            Assert.True(App.RunUntil(() => Game.Find(List + "/UIGride/2") != null), "no rows");
            // Row 2 is the pyramid model, so the expected page is that model's upload folder.
            Game.Click(Model, "ClickDisplay", List + "/UIGride/2");
            string url = "http://www.showroom.example/upload/pyramid/index.html";
            Assert.True(App.On("UI/UI_Main/WebQH") && !App.On(M));
            Assert.Equal(url, Game.Find("UI/UI_Main/WebQH").GetComponent<UI_ExbitionHall>().m_uri);
            List<string> log = Logs();
            // Only the last WebView line is compared, so the load for this URL must come after any
            // earlier web view activity.
            Assert.Equal("Log: WebView WebQH: load " + url, log.Last(l => l.Contains("WebView")));
            Assert.Contains("Log: WebView WebQH: margins 0,0,0,0", log);
            Game.Click("UI/UI_Main/WebQH", "ClickBack");
            Assert.True(App.On(M) && !App.On("UI/UI_Main/WebQH"));
        }

        [Fact]
        public void WebPagesMarginsAndLoadWaiting()
        {
            App.Start();
            App.Login();
            string ar = "Log: WebView PublicModel: load http://www.showcase.example/shop/products/mobile/0/1.jhtml";
            string menu = "Log: WebView PublicModel: margins 0,100,0,100";
            List<string> log = Logs().Where(l => l.Contains("WebView PublicModel")).ToList();
            // The first open squeezed, the first enable with the menu margins.
            Assert.Equal(new[] { "Log: WebView PublicModel: margins 540,540,960,960", ar, menu, ar }, log);
            // After 16 steps of 0.1 the menu margins are still the last WebView line, so nothing
            // set later replaces them.
            Game.Step(0.1f, 16);
            Assert.Equal(menu, Logs().Last(l => l.Contains("WebView")));
            // Later opens are not squeezed.
            Game.Click(M, "ClickWebModel");
            Assert.DoesNotContain(Logs().Skip(log.Count), l => l.Contains("540,540"));
            // The page's load messages show and hide the waiting overlay.
            GameObject pub = Game.Find(M + "/Top/scrollView/page/PublicModel");
            // Calls the page's load callbacks directly with the argument "x", as the web view
            // would.
            pub.SendMessage("onLoadStart", "x");
            Assert.True(App.On("UI/UI_Main/WebWaiting"));
            pub.SendMessage("onLoadFinish", "x");
            Assert.False(App.On("UI/UI_Main/WebWaiting"));

            // The exhibition: full screen.
            Game.Click(M, "ClickDisplaySetting");
            Game.Click(M + "/setting", "ClickExhib");
            Assert.True(App.On("UI/UI_Main/Exhibition"));
            List<string> ex = Logs().Where(l => l.Contains("WebView Exhibition")).ToList();
            Assert.Equal("Log: WebView Exhibition: load http://www.showcase.example/car/vr/VR-PC3.html", ex.Last());
            // The full-screen margins come just before the last load, so they are set before the
            // page loads.
            Assert.Equal("Log: WebView Exhibition: margins 0,0,0,0", ex[ex.Count - 2]);
        }

        [Fact]
        public void HologramListsAndTheirButtons()
        {
            App.Start();
            // These saved settings show up in the expected public URL as angle=3 and direction=1.
            PlayerPrefs.SetString("QH_Angle", "270");
            PlayerPrefs.SetString("QH_Dir", "1");
            App.Login();
            Game.Click(M, "ClickDisplayQHList");
            string person = QH + "/person", pub = QH + "/public";
            // The QH tab opens on the member's own list and leaves the public one hidden.
            Assert.True(App.On(person) && !App.On(pub));
            // (Its thumbnail first: a second request for the same picture while one waits gets no reply.)
            Assert.True(App.RunUntil(() => Game.Find(person + "/QHList/UIGride/201/icon")?.GetComponent<UITexture>().mainTexture != null), "no own rows");
            Assert.Equal("My cube", App.Text(person + "/QHList/UIGride/201/name"));
            // A playlist with no model opens nothing, without an error.
            Game.Click(person, "ClickDisplay", person + "/QHList/UIGride/200");
            // Checks the log for any line starting with "Exception", as well as that the list
            // stays open.
            Assert.True(App.On(person) && !Logs().Any(l => l.StartsWith("Exception")));

            Game.Click(QH, "clickPublic");
            Assert.True(App.On(pub) && !App.On(person));
            string grid = pub + "/QHList/UIGride";
            Assert.True(App.RunUntil(() => IconsLoaded(grid, 3)), "public rows or icons missing");
            string[] names = { "Robot", "Pyramid in the snow", "Spinning cube" };
            for (int i = 0; i < 3; i++)
            {
                // Public rows are named by id and appear in descending order: 103, 102 and 101 at
                // 0, -145 and -290.
                Transform row = Game.Find(grid).transform.Find((103 - i).ToString());
                Assert.Equal(-145f * i, row.localPosition.y);
                Assert.Equal(names[i], row.Find("name").GetComponent<UILabel>().text);
                UITexture icon = row.Find("icon").GetComponent<UITexture>();
                Assert.True(icon.width == 120 && icon.height == 120);
            }
            // Row 101 is the third row, "Spinning cube", so the URL carries id=cube.
            Game.Click(pub, "ClickDisplay", grid + "/101");
            Assert.True(App.On("UI/UI_Main/WebQH") && !App.On(M));
            Assert.Contains("Log: WebView WebQH: load http://www.showroom.example/test/parse.html?id=cube&angle=3&direction=1", Logs());
            Game.Click("UI/UI_Main/WebQH", "ClickBack");

            Game.Click(QH, "clickPerson");
            Assert.True(App.On(person) && !App.On(pub));
            Game.Click(person, "clickRemote");
            Assert.True(App.On("UI/UI_Main/Remote") && !App.On(M));
            Game.Click("UI/UI_Main/Remote", "Back");
            Assert.True(App.On(M));
            Game.Click(person, "ClickEditor");
            Assert.True(App.On("UI/UI_Main/Editor") && !App.On(M));
            // Opened from the plain editor button, the editor has no item to update.
            Assert.Null(Game.Find("UI/UI_Main/Editor").GetComponent<UI_EditorView>().m_updateItem);
            Game.Click("UI/UI_Main/Editor", "ClickBack");
            // The clicked object is the child named 201 inside row 201. The editor then gets that
            // item, with id 201.
            Game.Click(person, "ClickEditorSelf", person + "/QHList/UIGride/201/201");
            Assert.True(App.On("UI/UI_Main/Editor"));
            Assert.Equal(201, Game.Find("UI/UI_Main/Editor").GetComponent<UI_EditorView>().m_updateItem.id);
        }
    }
}
