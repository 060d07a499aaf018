// Stand-in for the app's backend (the server at Config.URL): members, SMS codes, sessions, profile,
// feedback, products, playlists, materials, version and file downloads, in memory, seeded from data/.
// Replies carry the JSON the callers in src/ parse; every API reply is HTTP 200 (HttpClient drops errors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class Backend : IDisposable
    {
        class Member { public int id; public string username, password, nick, head; }
        class Product { public int id, type; public string sn, name, path; }
        class Material { public int id; public string name, type, file; public long size; }
        class Item { public int id, owner; public string name, remark; public List<int> product = new List<int>(), materials = new List<int>(); }
        class Version { public string file, mask; public int number; }
        class Catalog { public List<Product> products; public List<Material> materials; public List<Item> playlists; public Version version; }

        static readonly JsonSerializerOptions jsonIn = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        static readonly JsonSerializerOptions jsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly object gate = new object();
        readonly string upload = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "data", "upload")) + "/";
        List<Member> members;
        Catalog cat;
        int seq;
        readonly Dictionary<string, string> sent = new Dictionary<string, string>();     // "target|model" -> last code sent
        readonly Dictionary<string, string> pending = new Dictionary<string, string>();  // same, until used
        readonly Dictionary<string, int> sessions = new Dictionary<string, int>();       // token -> member id
        readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();  // path under upload/ -> bytes
        readonly List<string> feedback = new List<string>();
        WebApplication app;
        Device device;

        public int Port { get; private set; }

        public static Backend Start(int port = 0, bool device = true)
        {
            Backend b = new Backend();
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            b.members = JsonSerializer.Deserialize<List<Member>>(File.ReadAllText(Path.Combine(data, "members.json")), jsonIn);
            b.cat = JsonSerializer.Deserialize<Catalog>(File.ReadAllText(Path.Combine(data, "catalog.json")), jsonIn);
            foreach (Material m in b.cat.materials)
            {
                m.size = new FileInfo(b.upload + m.file).Length;
            }
            b.seq = b.members.Select(x => x.id).Concat(b.cat.playlists.Select(x => x.id)).Max();

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            b.app = builder.Build();
            ((IApplicationBuilder)b.app).Run(b.Handle);
            b.app.StartAsync().GetAwaiter().GetResult();
            b.Port = new Uri(b.app.Urls.First()).Port;
            Log("HTTP on http://127.0.0.1:" + b.Port + " (origin-form, and proxy-form for http://www.showroom.example/...)");
            foreach (Member m in b.members)
            {
                Log("member " + m.username + " password " + m.password);
            }
            if (device)
            {
                b.device = new Device();
            }
            return b;
        }

        public string LastSmsCode(string target, string model)
        {
            lock (gate)
            {
                return sent.TryGetValue(target + "|" + model, out string code) ? code : null;
            }
        }

        // The version the version query reports (tests offer an update with it).
        public void SetVersion(int number, string mask)
        {
            lock (gate)
            {
                cat.version.number = number;
                cat.version.mask = mask;
            }
        }

        public IReadOnlyList<string> DeviceCommands
        {
            get { return device == null ? new string[0] : device.Commands; }
        }

        public IReadOnlyList<string> Feedback
        {
            get { lock (gate) { return feedback.ToArray(); } }
        }

        public void Dispose()
        {
            if (device != null)
            {
                device.Dispose();
            }
            app.StopAsync().Wait(2000);
            app.DisposeAsync().AsTask().Wait(2000);
            Log("stopped");
        }

        // Returns when the host is told to stop (Ctrl+C or SIGTERM).
        internal void WaitForShutdown()
        {
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        internal static void Log(string s)
        {
            Console.WriteLine("[server] " + s);
        }

        async Task Handle(HttpContext c)
        {
            HttpRequest r = c.Request;
            string path = r.Path.Value ?? string.Empty;
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (var kv in r.Query)
            {
                p[kv.Key] = kv.Value.ToString();
            }
            byte[] file = null;
            string fileName = null;
            if (r.HasFormContentType)
            {
                IFormCollection form = await r.ReadFormAsync();
                foreach (var kv in form)
                {
                    p[kv.Key] = kv.Value.ToString();
                }
                if (form.Files.Count > 0)
                {
                    MemoryStream ms = new MemoryStream();
                    await form.Files[0].CopyToAsync(ms);
                    file = ms.ToArray();
                    fileName = form.Files[0].FileName;
                }
            }
            string info = r.Method + " " + path + (p.Count > 0 ? " " + string.Join("&", p.Select(kv => kv.Key + "=" + kv.Value)) : string.Empty)
                + (file != null ? " +file " + fileName + " (" + file.Length + " bytes)" : string.Empty);
            string url = "http://" + r.Host.Value;

            if (path.StartsWith("/upload/") || path == "/FileDownload" || path == "/Picture")
            {
                string uri = path.StartsWith("/upload/") ? path : Get(p, "uri");
                byte[] bytes = Read(uri);
                if (bytes == null)
                {
                    c.Response.StatusCode = 404;
                    Log(info + " -> 404");
                    return;
                }
                await Results.Bytes(bytes, TypeOf(uri), null, true).ExecuteAsync(c);
                Log(info + (r.Headers.Range.Count > 0 ? " [" + r.Headers.Range + "]" : string.Empty) + " -> " + c.Response.StatusCode
                    + " " + c.Response.Headers.ContentRange + " (" + bytes.Length + " bytes file)");
                return;
            }

            string json;
            lock (gate)
            {
                object reply = Api(c, path, p, file, fileName, url);
                json = reply == null ? null : JsonSerializer.Serialize(reply, jsonOut);
            }
            if (json == null)
            {
                c.Response.StatusCode = 404;
                Log(info + " -> 404");
                return;
            }
            c.Response.ContentType = "application/json; charset=utf-8";
            await c.Response.WriteAsync(json);
            Log(info + " -> " + (json.Length > 300 ? json.Substring(0, 300) + "..." : json));
        }

        // The file a /upload/ path, a FileDownload uri or a Picture uri names: a full URL, an
        // /upload/... path or a path relative to data/upload/.
        byte[] Read(string uri)
        {
            if (Uri.TryCreate(uri, UriKind.Absolute, out Uri u) && u.Scheme.StartsWith("http"))
            {
                uri = u.AbsolutePath;
            }
            uri = Uri.UnescapeDataString(uri).Replace('\\', '/').TrimStart('/');
            if (uri.StartsWith("upload/"))
            {
                uri = uri.Substring(7);
            }
            lock (gate)
            {
                if (uploads.TryGetValue(uri, out byte[] b))
                {
                    return b;
                }
            }
            string f = Path.GetFullPath(upload + uri);
            return f.StartsWith(upload) && File.Exists(f) ? File.ReadAllBytes(f) : null;
        }

        static string TypeOf(string uri)
        {
            switch (Path.GetExtension(uri).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".wav": return "audio/wav";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }

        static string Get(Dictionary<string, string> p, string k)
        {
            return p.TryGetValue(k, out string v) ? v : string.Empty;
        }

        static int Int(Dictionary<string, string> p, string k)
        {
            return int.TryParse(Get(p, k), out int v) ? v : 0;
        }

        static object Msg(bool ok, string text)
        {
            return new { type = ok ? "success" : "error", content = text };
        }

        static object Pack(bool ok, string text)
        {
            return new { code = ok ? 1 : 0, message = Msg(ok, text) };
        }

        static bool Phone(string s)
        {
            return s.Length == 11 && s[0] == '1' && s.All(char.IsDigit);
        }

        static IEnumerable<T> Page<T>(List<T> list, Dictionary<string, string> p)
        {
            int n = Math.Max(1, Int(p, "pageNumber"));
            int size = Int(p, "pageSize") > 0 ? Int(p, "pageSize") : 10;
            return list.Skip((n - 1) * size).Take(size);
        }

        bool UseCode(string target, string code, params string[] models)
        {
            foreach (string model in models)
            {
                string key = target + "|" + model;
                if (code != string.Empty && pending.TryGetValue(key, out string c) && c == code)
                {
                    pending.Remove(key);
                    return true;
                }
            }
            return false;
        }

        void SignIn(HttpContext c, Member m)
        {
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = m.id;
            c.Response.Cookies.Append("memberId", m.id.ToString());
            c.Response.Cookies.Append("token", token);
        }

        Member Auth(HttpContext c)
        {
            string token = c.Request.Cookies["token"] ?? string.Empty;
            if (sessions.TryGetValue(token, out int id) && c.Request.Cookies["memberId"] == id.ToString())
            {
                return members.Find(x => x.id == id);
            }
            return null;
        }

        static string Img(Product x, string url)
        {
            return url + "/upload/" + x.sn + "/" + x.sn + ".png";
        }

        static object Prod(Product x, string url)
        {
            return new { id = x.id, sn = x.sn, name = x.name, type = x.type, image = Img(x, url), mediumImage = Img(x, url), path = x.path };
        }

        static object Mat(Material x, string url)
        {
            return new { id = x.id, name = x.name, type = x.type, path = url + "/upload/" + x.file, fileSize = x.size };
        }

        object ItemOf(Item x, string url)
        {
            return new
            {
                id = x.id, name = x.name, remark = x.remark,
                product = x.product.Select(i => cat.products.Find(y => y.id == i)).Where(y => y != null).Select(y => Prod(y, url)).ToList(),
                materials = x.materials.Select(i => cat.materials.Find(y => y.id == i)).Where(y => y != null).Select(y => Mat(y, url)).ToList()
            };
        }

        object Lists(int owner, Dictionary<string, string> p, string url)
        {
            List<Item> list = cat.playlists.Where(x => x.owner == owner).OrderByDescending(x => x.id).ToList();
            List<object> page = Page(list, p).Select(x => ItemOf(x, url)).ToList();
            return new { message = Msg(true, page.Count == 0 ? "暂无内容" : "查询成功"), total = list.Count, currentPlayList = (long)owner, page = page };
        }

        List<int> Mats(string s)
        {
            return s.Split(',').Select(x => int.TryParse(x, out int i) ? i : 0).Where(i => cat.materials.Exists(y => y.id == i)).ToList();
        }

        object Api(HttpContext c, string path, Dictionary<string, string> p, byte[] file, string fileName, string url)
        {
            switch (path)
            {
                case "/api/login/submit.jhtml":
                {
                    Member m = members.Find(x => x.username == Get(p, "username"));
                    if (m == null || m.password != Get(p, "password"))
                    {
                        return Msg(false, "用户名或密码错误");
                    }
                    SignIn(c, m);
                    return Msg(true, "登录成功");
                }
                case "/sms/send.jhtml":
                {
                    string target = Get(p, "target"), model = Get(p, "model");
                    bool known = members.Exists(x => x.username == target);
                    if (!Phone(target))
                    {
                        return Pack(false, "手机号码格式不正确");
                    }
                    if (model == "memberRegister" && known)
                    {
                        return Pack(false, "该手机号已注册");
                    }
                    if (model != "memberRegister" && !known)
                    {
                        return Pack(false, "该手机号未注册");
                    }
                    string code = Random.Shared.Next(1000000).ToString("D6");
                    sent[target + "|" + model] = code;
                    pending[target + "|" + model] = code;
                    Log("SMS to " + target + " for " + model + ": code " + code);
                    return Pack(true, "验证码已发送");
                }
                case "/api/register/submit.jhtml":
                {
                    string u = Get(p, "username"), pw = Get(p, "password");
                    if (!Phone(u))
                    {
                        return Pack(false, "手机号码格式不正确");
                    }
                    if (members.Exists(x => x.username == u))
                    {
                        return Pack(false, "该手机号已注册");
                    }
                    if (pw.Length < 6 || pw != Get(p, "enPassword"))
                    {
                        return Pack(false, "密码至少6位且两次输入一致");
                    }
                    if (!UseCode(u, Get(p, "captcha"), "memberRegister"))
                    {
                        return Pack(false, "验证码错误");
                    }
                    Member m = new Member { id = ++seq, username = u, password = pw, nick = string.Empty, head = string.Empty };
                    members.Add(m);
                    SignIn(c, m);
                    return Pack(true, "注册成功");
                }
                case "/api/password/reset.jhtml":
                {
                    Member m = members.Find(x => x.username == Get(p, "username"));
                    string pw = Get(p, "password");
                    if (m == null)
                    {
                        return Pack(false, "该手机号未注册");
                    }
                    if (pw.Length < 6 || pw != Get(p, "confirmPassword"))
                    {
                        return Pack(false, "密码至少6位且两次输入一致");
                    }
                    if (!UseCode(m.username, Get(p, "captcha"), "findPassword", "resetPassword"))
                    {
                        return Pack(false, "验证码错误");
                    }
                    m.password = pw;
                    return Pack(true, "密码已重置");
                }
                case "/api/version/query.jhtml":
                    return new { code = 1, data = new { uri = url + "/upload/" + cat.version.file, number = cat.version.number, mask = cat.version.mask } };
                case "/api/material/page.jhtml":
                {
                    List<Material> list = cat.materials.Where(x => Get(p, "type") == string.Empty || x.type == Get(p, "type")).ToList();
                    return new { message = Msg(true, "查询成功"), total = list.Count, page = Page(list, p).Select(x => Mat(x, url)).ToList() };
                }
                case "/api/playListItem/page.jhtml":
                    return Lists(0, p, url);
            }
            if (!path.StartsWith("/api/member/"))
            {
                return null;
            }
            Member me = Auth(c);
            if (me == null)
            {
                // One refusal every member caller reads: {type,content}, {code,message} and {message}.
                return new { code = 0, type = "error", content = "请先登录", message = Msg(false, "请先登录") };
            }
            switch (path)
            {
                case "/api/member/profile/query.jhtml":
                    return new { code = 1, data = new { username = me.username, nick = me.nick, head = me.head == string.Empty ? string.Empty : url + "/upload/" + me.head } };
                case "/api/member/profile/update.jhtml":
                    if (Get(p, "nick").Trim() == string.Empty)
                    {
                        return Pack(false, "昵称不能为空");
                    }
                    me.nick = Get(p, "nick").Trim();
                    return Pack(true, "修改成功");
                case "/api/member/profile/head.jhtml":
                {
                    if (file == null || file.Length == 0)
                    {
                        return Pack(false, "没有收到图片");
                    }
                    string ext = Path.GetExtension(fileName ?? string.Empty);
                    me.head = "head/" + me.id + (ext == string.Empty ? ".jpg" : ext);
                    uploads[me.head] = file;
                    return new { code = 1, message = Msg(true, "上传成功"), data = url + "/upload/" + me.head };
                }
                case "/api/member/feedback/add.jhtml":
                    feedback.Add(Get(p, "question"));
                    Log("feedback from " + me.username + " (" + Get(p, "application") + "): " + Get(p, "question"));
                    return Pack(true, "感谢您的反馈");
                case "/api/member/products/page.jhtml":
                {
                    List<Product> list = cat.products.Where(x => Get(p, "type") == string.Empty || x.type.ToString() == Get(p, "type")).ToList();
                    return new { code = 1, total = list.Count, page = Page(list, p).Select(x => Prod(x, url)).ToList() };
                }
                case "/api/member/playListItem/page.jhtml":
                    return Lists(me.id, p, url);
                case "/api/member/playListItem/add.jhtml":
                {
                    Product pr = cat.products.Find(x => x.id == Int(p, "model"));
                    if (pr == null || Get(p, "name") == string.Empty)
                    {
                        return Msg(false, pr == null ? "请选择模型" : "请输入名称");
                    }
                    cat.playlists.Add(new Item { id = ++seq, owner = me.id, name = Get(p, "name"), remark = Get(p, "remark"), product = { pr.id }, materials = Mats(Get(p, "material")) });
                    return Msg(true, "添加成功");
                }
                case "/api/member/playListItem/delete.jhtml":
                {
                    Item it = cat.playlists.Find(x => x.id == Int(p, "pListItemId") && x.owner == me.id);
                    if (it == null)
                    {
                        return Msg(false, "删除失败");
                    }
                    cat.playlists.Remove(it);
                    return Msg(true, "删除成功");
                }
                case "/api/member/playListItem/modify.jhtml":
                {
                    Item it = cat.playlists.Find(x => x.id == Int(p, "pListItem") && x.owner == me.id);
                    Product pr = cat.products.Find(x => x.id == Int(p, "model"));
                    if (it == null || pr == null || Get(p, "name") == string.Empty)
                    {
                        return new { code = 0, message = Msg(false, "修改失败") };
                    }
                    it.name = Get(p, "name");
                    it.remark = Get(p, "remark");
                    it.product = new List<int> { pr.id };
                    it.materials = Mats(Get(p, "material"));
                    return new { code = 1, data = Img(pr, url) };
                }
            }
            return null;
        }
    }
}
