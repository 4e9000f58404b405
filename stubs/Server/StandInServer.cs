/*
 * Stand-in for the maker's server, which can't be had here: a small HttpListener program on
 * 127.0.0.1 that ServerApi and the update check talk to.
 * - sign-in (a plain stand-in): any non-empty ID and password for the program type it serves; it
 *   remembers each user's refund-policy agreement;
 * - licence check: always refuses, as expired;
 * - purchase: answers unpaid; only SetPaid, called by a test in this process, sets a user paid;
 * - update information of the folders it was started with (version of each folder's exe, its zip's
 *   URI, the Main folder's hash by the library's own GetAssembliesHash), and each folder as a zip.
 * Start: mono Server.exe PORT TYPE Main=DIR Updater=DIR [NAME=DIR ...]
 */
using CommonLibrary.Lib.Common;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace Server
{
    public class StandInServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _uri;
        private readonly string _type;
        private readonly Dictionary<string, string> _dirs;
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly HashSet<string> _agreedIds = new HashSet<string>();
        private readonly HashSet<string> _paidIds = new HashSet<string>();
        public List<string> Requests { get; } = new List<string>();

        public StandInServer(int port, string type, Dictionary<string, string> dirs)
        {
            _uri = "http://127.0.0.1:" + port + "/";
            _type = type;
            _dirs = dirs;
            _listener.Prefixes.Add(_uri);
        }

        public static void Main(string[] args)
        {
            Dictionary<string, string> dirs = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => Path.GetFullPath(a[1]));
            StandInServer server = new StandInServer(int.Parse(args[0]), args[1], dirs);
            server.Start();
            Console.WriteLine("stand-in server for " + args[1] + " on " + server._uri);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Handle(ctx);
                }
            });
        }

        public void Stop()
        {
            _listener.Close();
        }

        /// <summary>
        /// 테스트만 부른다: 그 사용자를 결제된 것으로 한다. HTTP로는 할 수 없다.
        /// </summary>
        public void SetPaid(string id)
        {
            lock (_paidIds)
            {
                _paidIds.Add(id);
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            Console.WriteLine(ctx.Request.HttpMethod + " " + path);
            lock (Requests)
            {
                Requests.Add(path);
            }
            JObject res;
            try
            {
                if (path == "update/" + _type)
                {
                    res = UpdateInformation();
                }
                else if (path.StartsWith(_type + "/") && _dirs.TryGetValue(Path.GetFileNameWithoutExtension(path), out string dir))
                {
                    using (ZipFile zip = new ZipFile())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        zip.AddDirectory(dir);
                        zip.Save(ms);
                        Send(ctx, 200, ms.ToArray(), "application/zip");
                        return;
                    }
                }
                else
                {
                    JObject req = JObject.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    res = path == "login" ? Login(req) : Answer(path, req["session"]?.ToString() ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                res = Fail(ex.Message);
            }
            Send(ctx, (bool?)res["isSuccessful"] == false ? 400 : 200, Encoding.UTF8.GetBytes(res.ToString()), "application/json");
        }

        private JObject UpdateInformation()
        {
            JObject files = new JObject();
            JObject fileNames = new JObject();
            foreach (KeyValuePair<string, string> kv in _dirs)
            {
                string? exe = Directory.GetFiles(kv.Value, "*.exe").FirstOrDefault();
                string? name = exe == null ? null : Path.GetFileNameWithoutExtension(exe);
                JObject item = new JObject
                {
                    ["Ver"] = exe == null ? "0.0.0" : FileVersionInfo.GetVersionInfo(exe).FileVersion,
                    ["Uri"] = _uri + _type + "/" + kv.Key + ".zip"
                };
                if (kv.Key == "Main")
                {
                    item["Hash"] = EnvironmentLib.GetAssembliesHash(kv.Value, name).Item1;
                }
                files[kv.Key] = item;
                fileNames["New_" + kv.Key] = name;
            }
            return new JObject { ["UpdateFiles"] = files, ["FileNames"] = fileNames };
        }

        private JObject Login(JObject req)
        {
            string id = req["id"]?.ToString() ?? string.Empty;
            if (req["type"]?.ToString() != _type)
            {
                return Fail("알 수 없는 프로그램입니다.");
            }
            if (id == string.Empty || string.IsNullOrEmpty(req["password"]?.ToString()))
            {
                return Fail("아이디와 비밀번호를 입력해주세요.");
            }
            string session = Guid.NewGuid().ToString("N");
            lock (_sessions)
            {
                _sessions[session] = id;
                return new JObject { ["isSuccessful"] = true, ["session"] = session, ["isAgree"] = _agreedIds.Contains(id) };
            }
        }

        private JObject Answer(string path, string session)
        {
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(session, out string id))
                {
                    return Fail("로그인 정보가 없습니다.");
                }
                switch (path)
                {
                    case "auth":
                        return new JObject { ["isSuccessful"] = true, ["isExpiry"] = true, ["isAuth"] = false, ["reason"] = "사용권이 없습니다" };
                    case "agree":
                        _agreedIds.Add(id);
                        return new JObject { ["isSuccessful"] = true };
                    case "payment":
                        bool isPaid;
                        lock (_paidIds)
                        {
                            isPaid = _paidIds.Contains(id);
                        }
                        return new JObject { ["isSuccessful"] = true, ["isPaid"] = isPaid, ["reason"] = isPaid ? "결제되었습니다." : "결제 수단이 등록되어 있지 않습니다." };
                    default:
                        return Fail("알 수 없는 요청입니다: " + path);
                }
            }
        }

        private static JObject Fail(string reason)
        {
            return new JObject { ["isSuccessful"] = false, ["reason"] = reason };
        }

        private static void Send(HttpListenerContext ctx, int status, byte[] body, string contentType)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
