// The model viewers (ModelShow with LoadModelZip, the hologram pyramid and video views, VR, local AR,
// HiAR, FBX models), each started with the model (effect, audio, remark) the Player's hand command
// puts into SwitchSceneManager, or ModelShow's LoadMdoel; the models are the server stand-in's catalogue's.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CYDAVIK_Json;
using Player;
using SolJSON.Convert;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// List is ModelShow's feature list; choosing one of its items by typing opens HQ, VR or
        /// AR.
        /// </summary>
        const string Main = "UI/UI_Main/Main", List = "ModelShow/View/btnList/featrue_list", HQ = "ModelShow/HQ";
        /// <summary>
        /// This is the catalogue model that most tests hand over and wait for.
        /// </summary>
        static readonly CYDAVIK_ModelData Cube = Model(1, "cube", "Cube", 1, "model/cube.zip");

        static CYDAVIK_ModelData Model(int id, string sn, string name, int type, string path)
        {
            // The image address comes from sn alone. For example, "cube" gives Config.URL +
            // "/upload/cube/cube.png".
            return new CYDAVIK_ModelData { id = id, sn = sn, name = name, type = type, path = path, image = Config.URL + "/upload/" + sn + "/" + sn + ".png" };
        }

        static CYDAVIK_Component Material(int id, string name, string type, string file)
        {
            // fileSize is the real length of the file under data/upload, and the served path
            // mirrors that folder.
            long size = new FileInfo(Path.Combine(AppContext.BaseDirectory, "data", "upload", file)).Length;
            return new CYDAVIK_Component { id = id, name = name, type = type, path = Config.URL + "/upload/" + file, fileSize = size };
        }


        // The object of that name under path (inactive ones too), or null.
        static GameObject Under(string path, string name)
        {
            GameObject go = Game.Find(path);
            // Passing true includes inactive objects. The search covers the root itself and
            // returns the first match in hierarchy order, or null if path is missing.
            return go == null ? null : go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        }

        static string Res(string file)
        {
            return Path.Combine(Application.dataPath, "res", file);
        }

        static bool Logged(string text)
        {
            return Count(text) > 0;
        }

        static int Count(string text)
        {
            // Counting holds App.Log's lock, so other code that locks App.Log cannot add lines
            // while the count runs.
            lock (App.Log) return App.Log.Count(l => l.Contains(text));
        }

        static AudioSource[] Sounds()
        {
            // Effect and handed-over music are checked through the AudioSources on
            // ApplicationMain.
            return Game.Find("ApplicationMain").GetComponents<AudioSource>();
        }

        // Waits for a model of the catalogue to be loaded (its .obj object) under path.
        static GameObject Loaded(string path, string sn)
        {
            // The loaded object is named by its relative path; for "cube" that is
            // "Model/cube/cube.obj".
            string name = "Model/" + sn + "/" + sn + ".obj";
            // On failure, the message includes the whole log.
            Assert.True(App.RunUntil(() => Under(path, name) != null), name + " not loaded:\n" + string.Join("\n", App.Log));
            return Under(path, name);
        }

        // From UI_Main to ModelShow the way the app goes there, m handed over first: VR (which keeps
        // the main view) and its back, which hands SwitchSceneManager's model on to ModelShow.
        static UI_ModelShow Show(CYDAVIK_ModelData m, bool login = true)
        {
            // Passing false lets a caller set PlayerPrefs before starting and signing in itself.
            if (login)
            {
                App.Start();
                App.Login();
            }
            // With a null model the hand command gets an empty argument, so ModelShow opens with
            // nothing to load.
            Game.Exec("hand model " + (m == null ? "" : JsonConverter.ToJSON(m)));
            Game.Click(Main, "ClickVR");
            Assert.True(App.RunUntil(() => Game.Scene() == "VR"));
            // Pressing A leaves VR, and that hand-off passes SwitchSceneManager's model on to
            // ModelShow.
            Host.KeyDown(KeyCode.A);
            Assert.True(App.RunUntil(() => Game.Scene() == "ModelShow" && App.On("ModelShow/View")));
            Game.Step();
            if (m != null)
            {
                Loaded("ModelShow/Model3D", m.sn);
            }
            return Game.Find("ModelShow/View").GetComponent<UI_ModelShow>();
        }

        [Fact]
        public void ModelShowLoadsTheModelSharesAndGoesBack()
        {
            Show(Cube);
            Assert.Equal("Cube", App.Text("ModelShow/View/btnList/name/value"));
            GameObject model = Loaded("ModelShow/Model3D", "cube");
            GameObject holder = model.transform.parent.gameObject;
            // The model sits on the ModelShow layer, but the camera's RotateScale turns the
            // holder, its parent.
            Assert.Equal(LAYER.ModelShow, model.layer);
            Assert.NotNull(model.GetComponentInChildren<MeshFilter>());
            Assert.Same(holder.transform, Game.Find("ModelShow/Model3D/ModelCamera").GetComponent<RotateScale>().Target);
            // After unpacking, the .obj stays under res/Model and the downloaded zip is deleted.
            Assert.True(File.Exists(Res("Model/cube/cube.obj")) && !File.Exists(Res("Model/cube.zip")));
            // The effect shows for a second, then the loader leaves.
            Assert.True(holder.transform.Find("effect").gameObject.activeSelf);
            // About 35 frames is enough for the one-second effect to go off and for LoadModelZip
            // to remove itself.
            Game.Step(Game.FrameTime, 35);
            Assert.False(holder.transform.Find("effect").gameObject.activeSelf);
            Assert.Null(holder.GetComponent<LoadModelZip>());

            Game.Click("ModelShow/View", "ClickShare");
            // A model share passes the product page, 1, the image address and the name.
            Assert.True(Logged("shareInSDK(" + Config.URL + "/shop/products/view/cube.jhtml, 1, " + Cube.image + ", Cube)"));
            Game.Click("ModelShow/View", "ClickBack");
            Game.Step();
            // Back shows UI again and destroys the ModelShow objects.
            Assert.True(App.On("UI") && Game.Find("ModelShow") == null);
        }

        [Fact]
        public void ModelZipResumesUnpacksSafelyScalesAndRefusesNoModel()
        {
            // A ModelShow with no model is used, so the test can call LoadMdoel directly.
            UI_ModelShow ms = Show(null);
            // A download cut short goes on from its .temp file.
            byte[] zip = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "upload", "model", "pyramid.zip"));
            // The first 150 bytes stand as a .temp file, and the loader has to carry on from them
            // to a working model.
            File.WriteAllBytes(Res("Model/pyramid.zip.temp"), zip.Take(150).ToArray());
            ms.LoadMdoel(Model(2, "pyramid", "Pyramid", 1, "model/pyramid.zip"));
            Assert.NotNull(Loaded("ModelShow/Model3D", "pyramid").GetComponentInChildren<MeshFilter>());

            // A zip already there: an entry outside the folder is skipped, the zip deleted, and a
            // small model (10 units: 0.1 after the /100) is scaled up to 1.
            using (ZipArchive z = ZipFile.Open(Res("Model/tiny.zip"), ZipArchiveMode.Create))
            {
                // The vertices reach 10 units. That is 0.1 after the /100, so scaling it up to 1
                // gives a localScale of 10.
                Write(z, "tiny.obj", "o tiny\nv 0 0 0\nv 10 0 0\nv 0 10 0\nv 0 0 10\nf 1 2 3\nf 1 3 4\n");
                Write(z, "tiny_d.png", "png");
                Write(z, "../evil.txt", "x");
            }
            ms.LoadMdoel(Model(9, "tiny", "Tiny", 1, "model/tiny.zip"));
            GameObject tiny = Loaded("ModelShow/Model3D", "tiny");
            Assert.Equal(10f, tiny.transform.localScale.x, 3);
            Assert.False(File.Exists(Res("Model/evil.txt")) || File.Exists(Res("Model/tiny.zip")));

            // With no diffuse file the model's icon is its texture.
            using (ZipArchive z = ZipFile.Open(Res("Model/bare.zip"), ZipArchiveMode.Create))
            {
                Write(z, "bare.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            }
            CYDAVIK_ModelData bare = Model(8, "bare", "Bare", 1, "model/bare.zip");
            bare.image = Cube.image;
            ms.LoadMdoel(bare);
            Assert.Equal(16, Loaded("ModelShow/Model3D", "bare").GetComponentInChildren<MeshRenderer>().material.mainTexture.width);

            // The poster zip holds no model, so the load ends in a prompt instead of an object.
            ms.LoadMdoel(Model(3, "poster", "Poster (no model)", 1, "model/poster.zip"));
            Assert.True(App.WaitPrompt("当前状态不支持改类型"));
        }

        static void Write(ZipArchive z, string name, string text)
        {
            // Disposing the writer closes the entry's stream. A ZipArchive in Create mode allows
            // only one open entry at a time, so this must happen before the next CreateEntry.
            using (StreamWriter w = new StreamWriter(z.CreateEntry(name).Open())) w.Write(text);
        }

        [Fact]
        public void HQWindowsShowsTheModelInEveryViewAndGoesBack()
        {
            Show(Cube);
            // Typing the localized hq_name into the list selects the HQ item.
            Game.Type(List, Localization.Get("hq_name"));
            Assert.True(App.On(HQ) && !App.On("ModelShow/View"));
            // Each of the four cameras, p0 to p3, gets its own copy of the model.
            for (int i = 0; i < 4; i++)
            {
                Loaded("ModelShow/HQCamera/p" + i + "/parent/model", "cube");
            }
            // Each face is a third of the screen width in UI units. For example, a width of 900
            // with an adjustment of 1 gives 300.
            float side = Screen.width * UIRoot.GetPixelSizeAdjustment(Game.Find(HQ)) / 3f;
            foreach (string s in new[] { "left", "right", "up", "down" })
            {
                UITexture t = Game.Find(HQ + "/Textures/" + s).GetComponent<UITexture>();
                Assert.Equal((int)side, t.width);
            }
            // The remark labels come two seconds after the model.
            Assert.False(App.On(HQ + "/Textures/up/Label"));
            // Around 65 frames covers the two seconds before the remark labels appear.
            Game.Step(Game.FrameTime, 65);
            Assert.True(App.On(HQ + "/Textures/up/Label"));

            // A tap shows back until the next three-second tick.
            Game.Click(HQ, "ClickScreen");
            Assert.True(App.On(HQ + "/back_btn") && !App.On(HQ + "/screen_btn"));
            // 95 frames passes the three-second tick, which hides back again.
            Game.Step(Game.FrameTime, 95);
            Assert.False(App.On(HQ + "/back_btn"));
            Game.Click(HQ, "ClickBack");
            Assert.True(!App.On(HQ) && App.On("ModelShow/View"));
        }

        [Fact]
        public void HQWindowsOnItsOwnLoadsEffectAudioRemarkAndLays270And180()
        {
            App.Start();
            // Both preferences are set before Login and Show, so the view reads 270 and 90 when it
            // starts.
            PlayerPrefs.SetString("QH_Angle", "270");
            PlayerPrefs.SetString("QH_Dir", "90");
            App.Login();
            Show(null, false);
            // Shown on its own (no view to go back to), it takes all that was handed over.
            Game.Exec("hand model " + JsonConverter.ToJSON(Cube));
            Game.Exec("hand effect " + JsonConverter.ToJSON(Material(11, "Sparkle", "special", "effect/sparkle.unity3d")));
            Game.Exec("hand audio " + JsonConverter.ToJSON(Material(21, "Bell", "sound", "sound/bell.wav")));
            Game.Exec("hand remark Public demo");
            // Activating HQ directly, with no View, makes it take the handed model, effect, audio
            // and remark.
            Game.Find(HQ).SetActive(true);
            // At 270 only p1 to p3 get a model, and p0 stays inactive.
            for (int i = 1; i < 4; i++)
            {
                Loaded("ModelShow/HQCamera/p" + i + "/parent/model", "cube");
            }
            Assert.False(App.On("ModelShow/HQCamera/p0"));
            // A scale of 0.001 leaves the left face practically invisible.
            Assert.Equal(0.001f, Game.Find(HQ + "/Textures/left").transform.localScale.x, 5);
            // At 270 the side is min(width/2, height/3) in UI units. For example, 1200×900 gives
            // min(600, 300) = 300.
            int side = (int)(Math.Min(Screen.width / 2f, Screen.height / 3f) * UIRoot.GetPixelSizeAdjustment(Game.Find(HQ)));
            Assert.Equal(side, Game.Find(HQ + "/Textures/right").GetComponent<UITexture>().width);
            // A QH_Dir of 90 turns the faces 90 degrees about z.
            Assert.Equal(90f, Game.Find(HQ + "/Textures/up").transform.localEulerAngles.z, 3);
            // The effect is downloaded into res/Effect, and the handed audio plays on a looping
            // source.
            Assert.True(App.RunUntil(() => File.Exists(Res("Effect/sparkle.unity3d")) && Sounds().Any(a => a.loop && a.isPlaying)));
            Game.Step(Game.FrameTime, 65);
            Assert.Equal("Public demo", App.Text(HQ + "/Textures/down/Label"));
            // Its back goes to UI_Main.
            Game.Click(HQ, "ClickBack");
            Assert.True(App.On("UI"));

            // 180: one view, the model in the last slot only.
            PlayerPrefs.SetString("QH_Angle", "180");
            Show(Cube, false);
            Game.Type(List, Localization.Get("hq_name"));
            Loaded("ModelShow/HQCamera/p3/parent/model", "cube");
            Assert.True(App.On("ModelShow/HQCamera/p3/parent/model"));
            Assert.True(new[] { 0, 1, 2 }.All(i => Game.Find("ModelShow/HQCamera/p" + i + "/parent") == null));
            // The single face at 180 takes the full screen width in UI units.
            Assert.Equal((int)(Screen.width * UIRoot.GetPixelSizeAdjustment(Game.Find(HQ))), Game.Find(HQ + "/Textures/down").GetComponent<UITexture>().width);
        }

        [Fact]
        public void HQVideosLaysFacesPlaysEffectAndAudioAndGoesBack()
        {
            App.Start();
            // Only the direction is set here; the face width check below uses a third of the
            // width.
            PlayerPrefs.SetString("QH_Dir", "90");
            App.Login();
            Game.Click(Main, "ClickVR");
            Assert.True(App.RunUntil(() => Game.Scene() == "VR"));
            Game.Exec("hand effect " + JsonConverter.ToJSON(Material(12, "Snow", "special", "effect/snow.unity3d")));
            Game.Exec("hand audio " + JsonConverter.ToJSON(Material(22, "Chime", "sound", "sound/chime.wav")));
            Game.Exec("load QHVideo");
            UITexture left = Game.Find("QHVideo/View/left").GetComponent<UITexture>();
            Assert.Equal((int)(Screen.width * UIRoot.GetPixelSizeAdjustment(left.gameObject) / 3), left.width);
            Assert.Equal(90f, left.transform.localEulerAngles.z, 3);
            RenderHeads.Media.AVProVideo.MediaPlayer player = Game.Find("QHVideo/Video").GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
            // The video is muted while handed music plays.
            Assert.Equal(0f, player.m_Volume);
            Assert.True(App.RunUntil(() => File.Exists(Res("Effect/snow.unity3d")) && Sounds().Any(a => a.loop && a.isPlaying)));

            // A leaves QHVideo for UI and logs a RotateScreen(1) call.
            Host.KeyDown(KeyCode.A);
            Game.Step(Game.FrameTime, 2);
            Assert.True(Game.Find("QHVideo") == null && App.On("UI"));
            Assert.True(Logged("RotateScreen(1)"));

            // With no music the video's own sound plays.
            Game.Exec("hand audio");
            Game.Exec("load QHVideo");
            Assert.Equal(1f, Game.Find("QHVideo/Video").GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>().m_Volume);
        }

        [Fact]
        public void HandedModelSpinsInVRAndGoesOnToModelShowAndBackToVR()
        {
            // The Player's own commands: the model handed over, the main view's VR button.
            App.Start();
            App.Login();
            // This raw JSON holds the same fields that Cube serializes to.
            Game.Exec("hand model {\"id\":1,\"name\":\"Cube\",\"type\":1,\"sn\":\"cube\",\"path\":\"model/cube.zip\",\"image\":\"" + Cube.image + "\"}");
            Game.Exec("click " + Main + " ClickVR");
            Assert.True(App.RunUntil(() => Game.Scene() == "VR"));
            // In VR the model is placed under VR/View, in an object named after it.
            Loaded("VR/View/Cube", "cube");
            Game.Exec("key A");
            Assert.True(App.RunUntil(() => App.Text("ModelShow/View/btnList/name/value") == "Cube"));
            Loaded("ModelShow/Model3D", "cube");
            // ModelShow's VR item hands its model on.
            Game.Exec("type " + List + " VR");
            Assert.True(App.RunUntil(() => Game.Scene() == "VR"));
            Transform holder = Loaded("VR/View/Cube", "cube").transform.parent;
            // VR shows the holder at scale 3 and turns it from frame to frame.
            Assert.Equal(3f, holder.localScale.x, 3);
            Quaternion was = holder.localRotation;
            Game.Step(Game.FrameTime, 5);
            Assert.NotEqual(was, holder.localRotation);

            // Counting first shows that this return logged a RotateScreen(1) call of its own.
            int turns = Count("RotateScreen(1)");
            Host.KeyDown(KeyCode.A);
            Assert.True(App.RunUntil(() => App.Text("ModelShow/View/btnList/name/value") == "Cube"));
            Assert.True(Count("RotateScreen(1)") > turns);
            Loaded("ModelShow/Model3D", "cube");
        }

        [Fact]
        public void LocalARShowsTheModelTakesAndSharesAPhotoAndGoesBack()
        {
            Show(Cube);
            Game.Type(List, "AR");
            Assert.True(App.RunUntil(() => Game.Scene() == "LocalAR"));
            const string V = "LocalAR/ARModel";
            Transform holder = Loaded(V + "/parent", "cube").transform.parent;
            // The AR camera's RotateScale turns the model's holder.
            Assert.Same(holder, Game.Find("LocalAR/ARCamera").GetComponent<RotateScale>().Target);
            Assert.Contains(Sounds(), a => a.clip != null && a.clip.name == "show" && a.isPlaying);

            Game.Click(V, "TakePhoto");
            // Taking a photo hides both buttons at once.
            Assert.False(App.On(V + "/Sprite") || App.On(V + "/TakePhone"));
            Game.Step(Game.FrameTime, 16);
            string shot = Res("../Sceenshot.png");
            byte[] png = File.ReadAllBytes(shot);
            // In a PNG, the IHDR width sits at bytes 16 to 19 and the height at bytes 20 to 23,
            // both big-endian. That is after the 8-byte signature, the 4-byte length and the
            // 4-byte type.
            Assert.Equal(Screen.width, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(Screen.height, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            Assert.True(App.On(V + "/pict") && Game.Find(V + "/pict/Texture").GetComponent<UITexture>().mainTexture != null);
            // 25 more frames bring back the buttons and the share button.
            Game.Step(Game.FrameTime, 25);
            Assert.True(App.On(V + "/Sprite") && App.On(V + "/pict/share"));
            Assert.True(Logged("CompressPict(" + ResourceManager.Instance().GetSavePath() + "Sceenshot.png)"));

            Texture photo = Game.Find(V + "/pict/Texture").GetComponent<UITexture>().mainTexture;
            Game.Click(V, "ClickShare");
            // A photo share passes the saved file and 0, where a model share passes 1.
            Assert.True(Logged("shareInSDK(" + ResourceManager.Instance().GetSavePath() + "Sceenshot.png, 0"));
            Assert.False(App.On(V + "/pict"));
            Game.Step();
            // Unity's == treats a destroyed texture as null, so the preview's texture is released
            // after sharing.
            Assert.True(photo == null);
            // Hidden and shown again, the window still previews a photo and brings its buttons back.
            Game.Find(V).SetActive(false);
            Game.Find(V).SetActive(true);
            Game.Click(V, "TakePhoto");
            // 41 frames is the 16 plus 25 used above, enough for the preview and the buttons to
            // come back.
            Game.Step(Game.FrameTime, 41);
            Assert.True(App.On(V + "/pict/Texture") && App.On(V + "/Sprite") && App.On(V + "/TakePhone"));
            Game.Click(V, "ClickBack");
            Assert.True(App.RunUntil(() => App.Text("ModelShow/View/btnList/name/value") == "Cube"));
        }

        [Fact]
        public void HiArBackHidesTheWebThenReturnsToMain()
        {
            App.Start();
            App.Login();
            Game.Click(Main, "ClickAR");
            Assert.True(App.RunUntil(() => Game.Scene() == "AR"));
            Game.Step();
            // The main UI still exists during AR, but it is inactive.
            Assert.True(Game.Find("UI") != null && !App.On("UI"));
            // A recognised picture shows its page over the camera.
            Game.Find("UI Root/AR/webview").SetActive(true);
            Assert.False(App.On("EasyAR_Startup"));
            Game.Click("UI Root/AR", "ClickBack");
            // The first back only hides the page and shows the camera again; UI stays hidden.
            Assert.True(!App.On("UI Root/AR/webview") && App.On("EasyAR_Startup") && !App.On("UI"));
            // Then back to the main view, its web page shown again.
            int loads = Count("WebView PublicModel: load");
            Game.Click("UI Root/AR", "ClickBack");
            Game.Step();
            // The second back shows UI, which loads its web page again, and destroys the AR
            // objects.
            Assert.True(App.On("UI") && Count("WebView PublicModel: load") > loads);
            Assert.True(Game.Find("EasyAR_Startup") == null && Game.Find("UI Root") == null);
        }

        [Fact]
        public void FBXModelDownloadsAndEndsInLoadError()
        {
            App.Start();
            App.Login();
            // Type 3 and the fbx path mark this catalogue model as FBX.
            Game.Exec("hand model " + JsonConverter.ToJSON(Model(4, "1004", "Robot (FBX)", 3, "fbx/1004.zip")));
            Game.Click(Main, "ClickVR");
            Assert.True(App.RunUntil(() => Game.Scene() == "VR"));
            Host.KeyDown(KeyCode.A);
            // ModelShow's own loader finds no .obj in the FBX zip.
            Assert.True(App.WaitPrompt("当前状态不支持改类型"));
            // The failed load leaves the app in ModelShow.
            Assert.Equal("ModelShow", Game.Scene());
            Game.Type(List, Localization.Get("hq_name"));
            Assert.True(App.WaitPrompt(Localization.Get("load_model_error")));
            // Unlike a loaded .obj model, whose zip is deleted, this zip stays in res/Model.
            Assert.True(File.Exists(Res("Model/1004.zip")));
        }
    }
}
