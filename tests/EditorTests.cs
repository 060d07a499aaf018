// The hologram editor (UI_EditorView) with its three choosers: choosing, the checks, adding,
// modifying and deleting a playlist item, from the program's start against the server stand-in.
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Opens the hologram editor from a signed-in member's list and works its model, effect and
    /// music choosers through clicks and typed input against the server. Choose opens a chooser
    /// when needed, waits for its rows from the server and clicks one. The tests then check tick
    /// marks, the labels handed back to the editor, the prompts for refused input, and the list
    /// after add, modify and delete. RowNamed finds a new item's row id by its displayed name,
    /// since the id is given by the server.
    /// </summary>
    public class EditorTests
    {
        const string UM = "UI/UI_Main/", Ed = UM + "Editor", Person = UM + "Main/Top/scrollView/QH/person";
        const string Row = Person + "/QHList/UIGride/";


        // Signed in, on the member's hologram list with its rows fetched.
        static void OpenList()
        {
            App.Start();
            App.Login();
            Game.Click(UM + "Main", "ClickDisplayQHList");
            // Row 201 is an item the server already holds for the member, so its presence shows
            // the list was fetched.
            Assert.True(App.RunUntil(() => App.On(Row + "201")), "no rows");
        }

        // Opens a chooser from the editor and waits for its rows.
        static string Choose(string fn, string view, string list, string id)
        {
            // A chooser left open, such as the model chooser after a refused yes, is used as it
            // is. Clicking the editor button again is only needed when it is closed.
            if (!App.On(UM + view))
            {
                Game.Click(Ed, fn);
            }
            string grid = UM + view + "/" + list + "/UIGrid/";
            Assert.True(App.RunUntil(() => App.On(grid + id)), view + " rows");
            // ClickChoose gets the row's path, so the chosen row is the one whose id was waited
            // for.
            Game.Click(UM + view, "ClickChoose", grid + id);
            return grid;
        }

        static string Label(string btn)
        {
            return App.Text(Ed + "/editor_list/offset/offset/" + btn + "/name");
        }

        [Fact]
        public void ChoosersTickLabelAndHandBack()
        {
            OpenList();
            Game.Click(Person, "ClickEditor");
            Assert.True(App.On(Ed) && !App.On(Ed + "/delete_btn"));
            Assert.Equal("无", Label("choose_effect_btn"));

            // The model chooser refuses yes with nothing chosen; a choice ticks only its row.
            System.IO.TextWriter con = System.Console.Out, srv = new System.IO.StringWriter();
            System.Console.SetOut(srv);
            Game.Click(Ed, "ClickChooseModel");
            Game.Click(UM + "ChooseModel", "ClickYes");
            Assert.Contains("请选择一个模型", App.Prompts());
            string grid = Choose("ClickChooseModel", "ChooseModel", "Model/ModelList", "2");
            Assert.Equal("Pyramid", App.Text(UM + "ChooseModel/currentUse/text"));
            // Its one short page is asked for once.
            App.RunUntil(() => false, 1);
            System.Console.SetOut(con);
            // Exactly one captured line may mention products/page, so the one short page is not
            // asked for twice.
            Assert.Single(srv.ToString().Split('\n'), l => l.Contains("products/page"));
            Assert.True(App.On(grid + "2/gou") && !App.On(grid + "1/gou"));
            Game.Click(UM + "ChooseModel", "ClickYes");
            Assert.True(App.On(Ed) && !App.On(UM + "ChooseModel"));
            Assert.Equal("Pyramid", Label("choose_model_btn"));

            // Effect: the choice ticks its row only (not the fixed "none" row) and is handed back.
            grid = Choose("ClickChooseEffect", "ChooseEffect", "Effect/EffectList", "12");
            // Only the chosen row 12 carries the gou tick. Row 11 and the fixed none row -1 must
            // not.
            Assert.True(App.On(grid + "12/gou") && !App.On(grid + "11/gou") && !App.On(grid + "-1/gou"));
            Assert.Equal("Snow", App.Text(UM + "ChooseEffect/currentUse/text"));
            Game.Click(UM + "ChooseEffect", "ClickYes");
            Assert.Equal("Snow", Label("choose_effect_btn"));

            // Music: back drops the choice, yes keeps it.
            Choose("ClickChooseMusic", "ChooseMusic", "Music/musicList", "22");
            Game.Click(UM + "ChooseMusic", "ClickBack");
            Assert.True(App.On(Ed));
            Assert.Equal("无", Label("choose_backmusic_btn"));
            Choose("ClickChooseMusic", "ChooseMusic", "Music/musicList", "21");
            Game.Click(UM + "ChooseMusic", "ClickYes");
            Assert.Equal("Bell", Label("choose_backmusic_btn"));
            Assert.Equal("Pyramid", Label("choose_model_btn"));
            // The model chooser's back drops the model, not the music.
            Game.Click(Ed, "ClickChooseModel");
            Game.Click(UM + "ChooseModel", "ClickBack");
            Assert.Equal("Bell", Label("choose_backmusic_btn"));
            Assert.Equal("请选择", Label("choose_model_btn"));
            Game.Click(Ed, "ClickFinish");
            Assert.Contains("请先选择模型", App.Prompts());
        }
    
        [Fact]
        public void FinishChecksModelAndName()
        {
            OpenList();
            Game.Click(Person, "ClickEditor");
            // A name but no model: refused before sending.
            Game.Type(Ed + "/editor_list/offset/customName/input_name", "No model");
            Game.Click(Ed, "ClickFinish");
            Assert.Equal(new[] { "请先选择模型" }, App.Prompts());
            Assert.False(App.On(UM + "Waiting"));
            // The name is cleared so the next check has a model without a name.
            Game.Type(Ed + "/editor_list/offset/customName/input_name", string.Empty);
            // A model but no name: refused before sending.
            Choose("ClickChooseModel", "ChooseModel", "Model/ModelList", "1");
            Game.Click(UM + "ChooseModel", "ClickYes");
            Game.Step(Game.FrameTime, 40);
            Game.Click(Ed, "ClickFinish");
            Assert.Equal(new[] { "请输入名称" }, App.Prompts());
            Assert.False(App.On(UM + "Waiting"));
            Assert.True(App.On(Ed));
        }

        static string RowNamed(string name)
        {
            // Only active rows are searched. The id returned is the row object's name, which the
            // add test needs later.
            Transform grid = Game.Find(Row.TrimEnd('/')).transform;
            foreach (Transform t in grid)
            {
                if (t.gameObject.activeSelf && App.Text(Row + t.name + "/name") == name)
                {
                    return t.name;
                }
            }
            return null;
        }

        [Fact]
        public void FinishAddsModifiesAndDeleteRemoves()
        {
            OpenList();
            // Add: the list fetches the new item, newest first.
            Game.Click(Person, "ClickEditor");
            Choose("ClickChooseModel", "ChooseModel", "Model/ModelList", "2");
            Game.Click(UM + "ChooseModel", "ClickYes");
            Choose("ClickChooseEffect", "ChooseEffect", "Effect/EffectList", "11");
            Game.Click(UM + "ChooseEffect", "ClickYes");
            // The name and the custom content carry & and = so they must come back unchanged after
            // the round trip to the server.
            Game.Type(Ed + "/editor_list/offset/customName/input_name", "Editor & test");
            Game.Type(Ed + "/editor_list/offset/offset/choose_customcontent_btn/input_name", "a=1&b=2");
            Game.Click(Ed, "ClickFinish");
            Assert.True(App.WaitPrompt("添加成功"), "no add reply");
            Assert.True(App.On(UM + "Main") && !App.On(Ed));
            Assert.True(App.RunUntil(() => RowNamed("Editor & test") != null), "new row not fetched");
            string id = RowNamed("Editor & test");
            // The next new item starts empty.
            Game.Click(Person, "ClickEditor");
            Assert.Equal(string.Empty, App.Text(Ed + "/editor_list/offset/customName/input_name"));
            Assert.Equal("请选择", Label("choose_model_btn"));
            Game.Click(Ed, "ClickBack");
            // The new row sits at y=0, the top of the list.
            Assert.Equal(0f, Game.Find(Row + id).transform.localPosition.y);
            UITexture icon = Game.Find(Row + id + "/icon").GetComponent<UITexture>();
            // Waiting for the thumbnail and an empty registration list ensures no reply is still
            // pending before the modify starts.
            Assert.True(App.RunUntil(() => icon.mainTexture != null && HttpClient.Instance().m_registerList.Count == 0), "no thumbnail");

            // Modify: other name and model; the item is updated and its thumbnail fetched again.
            Game.Click(Person, "ClickEditorSelf", Row + id + "/" + id);
            Assert.True(App.On(Ed + "/delete_btn"));
            Assert.Equal("Editor & test", App.Text(Ed + "/editor_list/offset/customName/input_name"));
            Assert.Equal("a=1&b=2", App.Text(Ed + "/editor_list/offset/offset/choose_customcontent_btn/input_name"));
            Assert.Equal("Pyramid", Label("choose_model_btn"));
            Assert.Equal("Sparkle", Label("choose_effect_btn"));
            Choose("ClickChooseModel", "ChooseModel", "Model/ModelList", "1");
            Game.Click(UM + "ChooseModel", "ClickYes");
            Game.Type(Ed + "/editor_list/offset/customName/input_name", "Editor & test 2");
            // The old texture is kept so the wait below can see a fresh thumbnail replace it after
            // the modify.
            Texture before = icon.mainTexture;
            Game.Click(Ed, "ClickFinish");
            Assert.True(App.WaitPrompt("操作成功"), "no modify reply");
            Assert.True(App.RunUntil(() => icon.mainTexture != before), "thumbnail not fetched again");
            Game.Click(Person, "ClickEditorSelf", Row + id + "/" + id);
            Assert.Equal("Editor & test 2", App.Text(Ed + "/editor_list/offset/customName/input_name"));
            Assert.Equal("Cube", Label("choose_model_btn"));

            // Delete: the dialog's yes removes the row.
            Game.Click(Ed, "ClickDelete");
            // The confirm dialog is the UI_Dialog named prompt under UI/Prompt. Its yes sends the
            // delete.
            GameObject dialog = Game.Find("UI/Prompt").GetComponentsInChildren<UI_Dialog>().Single(d => d.name == "prompt").gameObject;
            Assert.Equal("确定删除这个全息吗？", dialog.transform.Find("box/content").GetComponent<UILabel>().text);
            dialog.SendMessage("ClickYes");
            Assert.True(App.WaitPrompt("删除成功"), "no delete reply");
            // One frame after the reply the row is gone, while the server's own row 201 remains.
            Game.Step();
            Assert.Null(Game.Find(Row + id));
            Assert.True(App.On(UM + "Main") && App.On(Row + "201"));
        }
    }
}
