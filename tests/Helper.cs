using Server;
using System.Configuration;
using System.Net;
using System.Text;

namespace Tests
{
    /// <summary>
    /// 테스트 도우미: 이 프로세스의 서버 스탠드인, 에코 서버, 메시지 루프가 있는 UI 스레드, 대화 상자 버튼 누르기.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Four levels up from the test build output is the root that holds the examples folders.
        /// </summary>
        public static readonly string ROOT_DIR = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public static readonly string MAIN_DIR = Path.Combine(ROOT_DIR, "examples/ExampleMain/bin/Debug/net48");
        /// <summary>
        /// The keys "Main" and "Updater" map to the build folders of the two example programs,
        /// served under the name "example".
        /// </summary>
        public static readonly StandInServer SERVER = new StandInServer(new Uri(ConfigurationManager.AppSettings["ServerUri"]).Port, "example", new Dictionary<string, string>
        {
            ["Main"] = MAIN_DIR,
            ["Updater"] = Path.Combine(ROOT_DIR, "examples/ExampleUpdater/bin/Debug/net48")
        });
        public static readonly string ECHO_URI = "http://127.0.0.1:18081/";
        private static Control UI;

        static Helper()
        {
            Control ui = null;
            // The constructor waits on ready so that UI is assigned only after CreateControl has
            // given the control a handle, which BeginInvoke in OnUi needs.
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            UI = ui;
            SERVER.Start();
            HttpListener echo = new HttpListener();
            echo.Prefixes.Add(ECHO_URI);
            echo.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx = echo.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd());
                    // Every reply carries the request method, a space and the request body, sets
                    // the cookie sid=abc on path /, and has status 200 except for /missing, which
                    // gets 404.
                    ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                    ctx.Response.SetCookie(new Cookie("sid", "abc", "/"));
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        public static string TempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// UI 스레드(메시지 루프 하나)에서 work를 돌려 결과를 기다린다. Mono는 async 연속을 처음 Control을 만든 스레드로 보내므로,
        /// 테스트의 창은 모두 이 스레드에서 만든다.
        /// </summary>
        public static T OnUi<T>(Func<Task<T>> work)
        {
            // The awaited work resumes on the UI thread, and its result or exception is handed to
            // done. GetResult then returns that result or rethrows the exception on the calling
            // thread, which must not be the UI thread itself or the wait would block the loop.
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            UI.BeginInvoke(new Action(async () =>
            {
                try
                {
                    done.SetResult(await work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }));
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// 다른 스레드에서, 열린 창에 나타나는 버튼들을 차례로 (그 창에 edit를 한 뒤) 누른다.
        /// </summary>
        public static void Press(Action<Form> edit, params string[] texts)
        {
            new Thread(() =>
            {
                foreach (string text in texts)
                {
                    // Each text is looked for up to 150 times, 200 ms apart, which is about 30
                    // seconds. If it is never found, the loop moves on to the next text.
                    for (int i = 0; i < 150; i++, Thread.Sleep(200))
                    {
                        Button button = null;
                        try
                        {
                            // OpenForms is enumerated from this non-UI thread and can change
                            // meanwhile; the resulting InvalidOperationException just leads to the
                            // next try.
                            button = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == text && b.Enabled && b.Visible);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                        if (button != null)
                        {
                            // The edit and the click run on the button's own thread. The 500 ms
                            // pause gives the click time to take effect before the next text is
                            // searched for.
                            button.BeginInvoke(new Action(() =>
                            {
                                edit?.Invoke(button.FindForm());
                                button.PerformClick();
                            }));
                            Thread.Sleep(500);
                            break;
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static void Press(params string[] texts)
        {
            Press(null, texts);
        }
    }
}
