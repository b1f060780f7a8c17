/*
 * Every test runs window.dmlite functions through the single Page, which builds one browser for
 * the whole run the first time it is used and counts the process messages its page sends. Call
 * gives the function's string result. Arrives and Reply first open an Inbox on the default
 * Messenger, then make the call and wait for the first message of the wanted type, which Reply
 * then decodes into readable text. LoopbackServer answers the requests the app makes, and Encrypt
 * and Gzip shape the bodies the database fills download. Settings, the log repository and the
 * Messenger are shared by all tests, so each test puts back what it changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqliteUtils.Models;
using Valrivan.ZenlaLia.DM_Lite;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.Utils.CefGlue;
using Xilium.CefGlue;
using Xunit;

namespace DMLite.Tests
{
    /// <summary>
    /// The page bridge end to end: window.dmlite functions called as a page calls them, the process
    /// message handled by CefBrowserService, and what comes out (a Messenger message, a reply to
    /// the page, a log line, a queued error, a database row). Opening browser windows, the clipboard
    /// and a window's active state need WPF, which Mono can't load, so they are not run here.
    /// </summary>
    [Collection("app")]
    public class BridgeTests
    {
        /// <summary>
        /// One Page is shared by every test, so the window.dmlite object is set up once per run.
        /// </summary>
        private readonly Page _page;
        /// <summary>
        /// Taking the fixture makes xUnit start the app before the first test builds Page.Instance,
        /// which relies on the services being initialized.
        /// </summary>
        public BridgeTests(AppFixture app) { _page = Page.Instance; }

        [Fact]
        public void AppInfoThemeAndProcessIdAreAnsweredDirectly()
        {
            var settings = UserSettingsService.Instance.UserSettings;
            var theme = settings.ThemeType;
            try
            {
                // Flipping the theme (0 gives 1, 1 gives 0) shows that GetThemeType reads the
                // current setting and does not return a value fixed at start.
                settings.ThemeType = 1 - theme;
                var info = JObject.Parse(_page.Call("GetAppInfo"));

                // The three fields are joined with spaces, so the expected text is "DM-Lite test"
                // followed by the version AppService reports.
                Assert.Equal("DM-Lite test " + AppService.Instance.GetAppVersion(), $"{info["customerName"]} {info["environment"]} {info["version"]}");
                // The version the main window and the updater show (Application.ProductVersion) has no commit hash.
                Assert.DoesNotContain("+", typeof(AppService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
                Assert.Equal((1 - theme).ToString(), _page.Call("GetThemeType"));
                // The page runs in the test process, so the id it reports is this process's id.
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), _page.Call("GetCurrentProcessId"));
            }
            finally
            {
                // The settings object is shared with later tests, so the theme is restored even
                // when an assert fails.
                settings.ThemeType = theme;
            }
        }

        [Fact]
        public void LogAndPushErrorReachLog4netAndTheErrorQueue()
        {
            // A MemoryAppender on the root logger keeps every event logged during the calls, so
            // the test can look for the page's line afterwards.
            var memory = new MemoryAppender();
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            root.AddAppender(memory);
            try
            {
                Assert.Equal("success", _page.Call("Log", "main", "page says hi"));
                Assert.Equal("success", _page.Call("PushError", "main", "page failed 42"));
            }
            finally
            {
                // It is removed in finally so it collects nothing from later tests.
                root.RemoveAppender(memory);
            }
            // The queue is a private dictionary of HttpService, keyed by the error text, so it is
            // read by reflection.
            var pending = (IDictionary<string, ErrorLogDTO>)typeof(HttpService).GetField("_pendingErrors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HttpService.Instance);

            Assert.Contains("[main] page says hi", memory.GetEvents().Select(e => e.RenderedMessage));
            // The queued error's description is "BrowserPushError: " followed by the browser id
            // the page passed.
            Assert.Equal("BrowserPushError: main", pending["page failed 42"].Description);
        }

        [Fact]
        public void WindowAndTabRequestsArriveAsTheirMessages()
        {
            const string config = "{\"userInfo\":{\"name\":\"ann\"},\"menuSettings\":[{\"id\":1,\"name\":\"Home\",\"url\":\"http://localhost/home\"}]}";

            // Each line checks that the arguments of one call reach the fields of its message in
            // order, shown as text joined by spaces.
            Assert.Equal("b1 Tab http://localhost/tab", _page.Arrives<OpenTabMessage>(m => $"{m.BrowserId} {m.Title} {m.Url}", "OpenTab", "b1", "Tab", "http://localhost/tab"));
            Assert.Equal("b1 640 480", _page.Arrives<ResizeBrowserWindowMessage>(m => $"{m.BrowserId} {m.Width} {m.Height}", "ResizeBrowserWindow", "b1", 640, 480));
            Assert.Equal("b1 True", _page.Arrives<FlashWindowMessage>(m => $"{m.BrowserId} {m.IsFlash}", "FlashWindow", "b1", true));
            Assert.Equal("b1", _page.Arrives<ActiveWindowMessage>(m => m.BrowserId, "ActiveWindow", "b1"));
            Assert.Equal("b1", _page.Arrives<CloseWindowMessage>(m => m.BrowserId, "CloseWindow", "b1"));
            Assert.Equal("b1 True", _page.Arrives<RefreshBrowserMessage>(m => $"{m.BrowserId} {m.IgnoreCache}", "ReloadBrowser", "b1", true));
            // The page passes no id here: the message carries the Identifier of the browser whose
            // context made the call.
            Assert.Equal(_page.BrowserIdentifier, _page.Arrives<CloseCefBrowserMessage>(m => m.Identifier, "CloseCurrentBrowser"));
            Assert.Equal("b1 r1 True False 120 90", _page.Arrives<ScreenCaptureRequestMessage>(m => $"{m.BrowserId} {m.RequestId} {m.IsHideCurrentBrowser} {m.HasThumb} {m.ThumbMaxWidth} {m.ThumbMaxHeight}", "ScreenCaptureRequest", "b1", "r1", true, false, 120, 90));
            Assert.Equal("ann http://localhost/home", _page.Arrives<InitAppConfigMessage>(m => $"{m.InitConfig.UserInfo.Name} {m.InitConfig.MenuSettings[0].Url}", "InitAppContent", config));
            Assert.Equal("http://localhost/app", _page.Arrives<InitAppSingleContentMessage>(m => m.Url, "InitAppSingleContent", "http://localhost/app"));
            Assert.NotNull(_page.Arrives<LogoutMessage>(m => m, "LogoutApp"));
            // Reply shows the script sent back to the page, with its quoted base64 arguments
            // decoded.
            Assert.Equal("b2 onData(x, y)", _page.Reply("ExecBrowserFunc", "b2", "onData", "x", "y"));
            // No window is open, so the list in the reply is empty.
            Assert.Equal("b1 Shell_GetBrowserListResponse(r2, [])", _page.Reply("GetBrowserListRequest", "b1", "r2"));
            // No window can be read without WPF: the page still gets its answer.
            Assert.Equal("b1 Shell_GetWindowActiveResponse(r3, False)", _page.Reply("GetWindowActiveRequest", "b1", "r3"));
        }

        [Fact]
        public void TrayAndBalloonRequestsArriveAsTheirMessages()
        {
            Assert.Equal("b1 r1 g1 Mail Hello http://localhost/i.png d1", _page.Arrives<AddTrayMessageMessage>(m => $"{m.BrowserId} {m.RequestId} {m.GroupId} {m.GroupName} {m.Text} {m.IconUrl} {m.Data}", "AddTrayMessageRequest", "b1", "r1", "g1", "Mail", "Hello", "http://localhost/i.png", "d1"));
            Assert.Equal("b1_g1", _page.Arrives<RemoveTrayMessageMessage>(m => m.BrowserGroupId, "RemoveTrayMessage", "b1", "g1"));
            Assert.Equal("b1 r2 Note <b>hi</b> 5000 OK:ok d2", _page.Arrives<BalloonRequestMessage>(m => $"{m.BrowserId} {m.RequestId} {m.Title} {m.HtmlContent} {m.Duration} {string.Join(",", m.Buttons.Select(b => b.Text + ":" + b.Action))} {m.Data}", "BalloonRequest", "b1", "r2", "Note", "<b>hi</b>", 5000, "[{\"text\":\"OK\",\"action\":\"ok\"}]", "d2"));
        }

        [Fact]
        public void LocalHttpRequestIsAnsweredWithTheServersStatusAndBody()
        {
            // The server echoes the method, the X-Test header and the body, all with status 201,
            // so the reply shows what reached the server and the status it returned.
            using (var server = new LoopbackServer(r => Tuple.Create(201, Encoding.UTF8.GetBytes($"{r.HttpMethod} {r.Headers["X-Test"]} {new StreamReader(r.InputStream).ReadToEnd()}"))))
            {
                // The headers are passed as a JSON object. The second argument of the reply is
                // empty once decoded.
                Assert.Equal("b1 Shell_LocalHttpResponse(r1, , 201, POST yes {\"a\":1})", _page.Reply("LocalHttpRequest", "b1", "r1", server.Url + "echo", "POST", "{\"a\":1}", "{\"X-Test\":\"yes\"}"));
                // A GET with an empty body echoes a trailing space where the body would be.
                Assert.Equal("b1 Shell_LocalHttpResponse(r2, , 201, GET yes )", _page.Reply("LocalHttpRequest", "b1", "r2", server.Url + "echo", "GET", "", "{\"X-Test\":\"yes\"}"));
            }
        }

        [Fact]
        public void DatabaseFunctionsCreateFillAndQueryWithRowsInTheReply()
        {
            const string table = "{\"tableName\":\"pageItems\"}";
            var create = JsonConvert.SerializeObject(new CreateTableTemplate
            {
                TableName = "pageItems",
                Columns = new[] { new ColumnInfo { Name = "id", Type = "INTEGER" }, new ColumnInfo { Name = "name", Type = "TEXT" } },
                PrimaryKey = new[] { "id" }
            });
            // The key is read by reflection from the web host so the encrypted downloads can be
            // made with it; its value is never inspected.
            var key = (byte[])typeof(LocalWebHostService).GetField("_key", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LocalWebHostService.Instance);
            // A path under /enc gets an encrypted gzip row whose id comes from the path, so
            // "/enc4" gives id 4. Any other path gets a gzip row with id 3.
            using (var server = new LoopbackServer(r => Tuple.Create(200, r.Url.AbsolutePath.StartsWith("/enc") ? Encrypt(Gzip("[{\"id\":" + r.Url.AbsolutePath.Substring(4) + ",\"name\":\"e\"}]"), key) : Gzip("[{\"id\":3,\"name\":\"c\"}]"))))
            {
                Assert.Equal("b1 Shell_DatabaseResponse(c1, {\"data\":true,\"exception\":null})", _page.Reply("DatabaseCreateTableTemplateRequest", "b1", "c1", create));
                // The fill answers with the number of rows it stored, here 2.
                Assert.Equal("b1 Shell_DatabaseResponse(f1, {\"data\":2,\"exception\":null})", _page.Reply("DatabaseFillWithJsonRequest", "b1", "f1", table, "[{\"id\":1,\"name\":\"a\"},{\"id\":2,\"name\":\"b\"}]"));
                Assert.Equal("b1 Shell_DatabaseResponse(u1, {\"data\":1,\"exception\":null})", _page.Reply("DatabaseFillWithJsonUrlRequest", "b1", "u1", table, server.Url + "rows.json.gz"));
                // Each batch URL gets its own result inside data: one row from enc4 and one from
                // enc5.
                Assert.Equal("b1 Shell_DatabaseResponse(e1, {\"data\":[{\"data\":1,\"exception\":null},{\"data\":1,\"exception\":null}],\"exception\":null})",
                    _page.Reply("DatabaseFillWithBatchJsonUrlEncryptRequest", "b1", "e1", table, JsonConvert.SerializeObject(new[] { server.Url + "enc4", server.Url + "enc5" })));
            }
            // WHERE id < 4 leaves out rows 4 and 5 from the encrypted batch, so the rows shown are
            // those from the plain JSON fill and the gzip URL fill.
            Assert.Equal("b1 Shell_DatabaseResponse(q1, {\"data\":[{\"id\":1,\"name\":\"a\"},{\"id\":2,\"name\":\"b\"},{\"id\":3,\"name\":\"c\"}],\"exception\":null})",
                _page.Reply("DatabaseQueryJsonRequest", "b1", "q1", "{\"sql\":\"SELECT id, name FROM pageItems WHERE id < 4 ORDER BY id\"}"));
        }

        [Fact]
        public void BadArgumentsAreRefusedBeforeAnythingIsSent()
        {
            // The count is taken before the calls, so the last assert shows that none of them sent
            // a process message.
            var sent = _page.SentCount;

            Assert.Equal("[exception] browserId can't be empty.", _page.Call("Log", "", "lost line"));
            // A browser id that is only whitespace is refused just like an empty one.
            Assert.Equal("[exception] browserId can't be empty.", _page.Call("PushError", " ", "lost error"));
            // The SQL template is JSON that ends early, so it can't be parsed.
            Assert.Equal("[exception] sqlTemplateStr can't be converted", _page.Call("DatabaseQueryJsonRequest", "b1", "q2", "{\"sql\": [1"));
            // Only http and https URLs may be started, so a file URL is refused.
            Assert.Equal("[exception] url must be http or https.", _page.Call("ProcessStartUrl", "file:///etc/passwd"));
            Assert.Equal(sent, _page.SentCount);
        }

        /// <summary>
        /// Downloaded data as the encrypted fills take it: AES-CBC, the key also the IV.
        /// </summary>
        private static byte[] Encrypt(byte[] data, byte[] key)
        {
            // Aes.Create uses CBC with PKCS7 padding by default, and the key passed as the IV
            // makes both the same.
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, key))
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static byte[] Gzip(string text)
        {
            using (var bytes = new MemoryStream())
            {
                // The gzip stream must be closed before ToArray so that its final block and footer
                // are written to the memory stream.
                using (var gzip = new GZipStream(bytes, CompressionMode.Compress))
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    gzip.Write(data, 0, data.Length);
                }
                return bytes.ToArray();
            }
        }
    }

    /// <summary>
    /// One page in a stand-in browser, set up as the app does it: EntryPoint's own InitializeCEF
    /// (which gives SimpleCefApp the dmlite mappings), a client whose process messages go to
    /// CefBrowserService as EnhancedWinformCefBrowser hands them on, and a UI thread running a
    /// Dispatcher for DispatcherHelper, as App sets it up. Mono's Dispatcher lacks the
    /// BeginInvoke(Delegate, object[]) that DispatcherHelper.CheckBeginInvokeOnUI uses from other
    /// threads, so the page's calls run on the UI thread, where it runs the work at once.
    /// </summary>
    internal sealed class Page
    {
        /// <summary>
        /// Lazy builds the Page once, on the first Instance read, and its default mode is
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<Page> _instance = new Lazy<Page>(() => new Page());
        public static Page Instance { get { return _instance.Value; } }

        public readonly int BrowserIdentifier;
        private readonly CefV8Context _context;
        private readonly CefV8Value _dmlite;
        private int _sentCount;

        private Page()
        {
            // EntryPoint's private InitializeCEF is called by reflection and must return 0. It
            // passes the app to CefRuntime.Initialize, which later LoadUrl calls read.
            Assert.Equal(0, typeof(EntryPoint).GetMethod("InitializeCEF", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { true, false, new string[0] }));
            var client = new EnhancedCefClient();
            // This handler is added first so the count goes up before CefBrowserService handles
            // the message, for each message the page sends.
            client.ProcessMessageReceived += (s, e) => Interlocked.Increment(ref _sentCount);
            client.ProcessMessageReceived += CefBrowserService.Instance.OnProcessMessageReceived;
            var browser = new CefBrowser(client);
            BrowserIdentifier = browser.Identifier;
            // LoadUrl makes the frame's V8 context and hands it to the app's render-process
            // handler. Because of that, the dmlite object can only be read from the global object
            // after this call.
            browser.GetMainFrame().LoadUrl("http://localhost/");
            _context = browser.GetMainFrame().GetV8Context();
            // If the handler added no dmlite, this is an undefined value. A later Call then fails
            // with a NullReferenceException, which OnUi rethrows in the test.
            _dmlite = _context.GetGlobal().GetValue("dmlite");
        }

        /// <summary>
        /// Process messages the page has sent to the browser process.
        /// </summary>
        public int SentCount { get { return _sentCount; } }

        /// <summary>
        /// window.dmlite.name(args...) on the UI thread, with strings, numbers and bools as their V8
        /// values.
        /// </summary>
        public string Call(string name, params object[] args)
        {
            // Strings and bools keep their V8 kinds, and anything else becomes a double. An int
            // such as 640 becomes 640.0, which still counts as an int because it is whole.
            var v8Args = args.Select(x => x is string ? CefV8Value.CreateString((string)x) : x is bool ? CefV8Value.CreateBool((bool)x) : CefV8Value.CreateDouble(Convert.ToDouble(x))).ToArray();
            string result = null;
            // Entering the context makes it current on the UI thread while the handler runs. A
            // result that is not a string gives null, and a handler exception comes back to the
            // caller through OnUi.
            AppFixture.OnUi(() => result = _dmlite.GetValue(name).ExecuteFunctionWithContext(_context, _dmlite, v8Args).GetStringValue());
            return result;
        }

        /// <summary>
        /// Calls the function, which must answer "success", and shows the first T sent on the
        /// Messenger afterwards (waiting for it up to 20 seconds).
        /// </summary>
        public object Arrives<T>(Func<T, object> show, string name, params object[] args) where T : class
        {
            // The inbox is opened before the call so that a message sent while the call runs is
            // not missed.
            using (var inbox = new Inbox())
            {
                Assert.Equal("success", Call(name, args));
                // Messages of other types that arrive first are taken and dropped.
                var message = inbox.Next<T>();
                Assert.True(message != null, typeof(T).Name + " did not arrive");
                return show(message);
            }
        }

        /// <summary>
        /// The script run in the page for the function's reply: browser id, then the called
        /// function with its base64 arguments decoded.
        /// </summary>
        public string Reply(string name, params object[] args)
        {
            // The function name is the text up to the first '('. Only single-quoted arguments are
            // kept, each base64-decoded and joined with ", ", and quotes holding nothing show as
            // an empty argument.
            return (string)Arrives<ExecBrowserJsMessage>(m => m.BrowserId + " " + m.ExecJsFunc.Substring(0, m.ExecJsFunc.IndexOf('(')) + "(" +
                string.Join(", ", Regex.Matches(m.ExecJsFunc, "'([^']*)'").Cast<Match>().Select(x => Encoding.UTF8.GetString(Convert.FromBase64String(x.Groups[1].Value)))) + ")", name, args);
        }

        /// <summary>
        /// Every Messenger message sent while it is open.
        /// </summary>
        private sealed class Inbox : IDisposable
        {
            private readonly BlockingCollection<object> _messages = new BlockingCollection<object>();

            /// <summary>
            /// Registering for object with derived types included makes this inbox receive messages
            /// of every type.
            /// </summary>
            public Inbox() { Messenger.Default.Register<object>(this, true, Receive); }

            public void Receive(object message) { _messages.Add(message); }

            public T Next<T>() where T : class
            {
                var deadline = DateTime.UtcNow.AddSeconds(20);
                object message;
                // The wait left is worked out again on each pass and kept at 0 or more. A negative
                // value would make TryTake throw, or wait forever when it is -1.
                while (_messages.TryTake(out message, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
                {
                    if (message is T) return (T)message;
                }
                return null;
            }

            /// <summary>
            /// Unregistering stops the Messenger from delivering to an inbox that no test reads any
            /// more.
            /// </summary>
            public void Dispose() { Messenger.Default.Unregister(this); }
        }
    }

    /// <summary>
    /// An HTTP server on a free loopback port answering every request with the given status and
    /// body; it stops when disposed, or by itself after a minute.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Timer _stop;
        public readonly string Url;

        public LoopbackServer(Func<HttpListenerRequest, Tuple<int, byte[]>> answer)
        {
            // Port 0 lets the system choose a free loopback port. The probe is stopped so the
            // HttpListener can use that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // After 60 seconds the listener is closed even if the test never disposes the server.
            // That makes GetContext throw and ends the serving thread.
            _stop = new Timer(_ => _listener.Close(), null, 60000, Timeout.Infinite);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Requests are answered one at a time, in the order they are taken, on
                        // this one background thread.
                        var context = _listener.GetContext();
                        var response = answer(context.Request);
                        context.Response.StatusCode = response.Item1;
                        context.Response.OutputStream.Write(response.Item2, 0, response.Item2.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // Closed.
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // The timer is disposed first so it can't close the listener again later.
            _stop.Dispose();
            _listener.Close();
        }
    }
}
