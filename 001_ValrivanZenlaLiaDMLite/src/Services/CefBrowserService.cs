/*
 * Initialize fills a table from process-message name to handler, and OnProcessMessageReceived
 * looks up each incoming name there and runs the match. Handlers take one of three routes: forward
 * the arguments as a Messenger message for the views, answer the page at once through
 * JsFuncGeneratorService and SendJs, or do HTTP or database work on a Task.Run thread and answer
 * when it finishes. Work that touches WPF objects is queued to the UI thread with
 * DispatcherHelper. _openedBrowsers is shared by the UI-thread open and close code and by the list
 * request, which can run on another thread. Initialize must run before messages arrive; until then
 * every name is logged as unknown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeasideResearch.LibCurlNet;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Valrivan.ZenlaLia.DM_Lite.Views;
using Valrivan.ZenlaLia.Utils.CefGlue;
using Valrivan.ZenlaLia.Utils.Helpers;
using Xilium.CefGlue;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    /// <summary>
    /// Browser-process end of the page bridge: handles the process messages JsFuncMappingService
    /// sends, by message name, and opens and keeps the pop-up browser windows. Replies to the page
    /// go out as ExecBrowserJsMessage, which the EnhancedCefBrowser with that id runs.
    /// </summary>
    public class CefBrowserService
    {
        /// <summary>
        /// Created eagerly with the type; the private constructor does no work, so the handler
        /// table stays empty until Initialize.
        /// </summary>
        private static readonly CefBrowserService _instance = new CefBrowserService();

        public static CefBrowserService Instance
        {
            get { return _instance; }
        }

        private readonly LoggerAdapter _logger = new LoggerAdapter(LogManager.GetLogger(typeof(CefBrowserService)));
        /// <summary>
        /// The other services are singletons taken once when this instance is built; HttpService
        /// both reports errors and performs the curl requests.
        /// </summary>
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly AppService _appService = AppService.Instance;
        private readonly LocalWebHostService _localWebHostService = LocalWebHostService.Instance;
        private readonly JsFuncGeneratorService _jsFuncGeneratorService = JsFuncGeneratorService.Instance;

        /// <summary>
        /// Only read by OnProcessMessageReceived; Initialize swaps in a complete new table rather
        /// than filling this one.
        /// </summary>
        private IDictionary<string, Action<CefListValue>> _messageHandleDict = new Dictionary<string, Action<CefListValue>>();

        /// <summary>
        /// Open browser windows by browser id. The window is kept as object so this service loads
        /// without WPF; only the methods that run on the UI thread cast it.
        /// </summary>
        private readonly ConcurrentDictionary<string, OpenedBrowser> _openedBrowsers = new ConcurrentDictionary<string, OpenedBrowser>();

        /// <summary>
        /// Target is the window.open target name the window was opened with; OpenBrowserOnUI
        /// matches it so a second open with the same name reuses the window.
        /// </summary>
        private class OpenedBrowser
        {
            public string Target;
            public object Window;
        }

        private CefBrowserService()
        {
        }

        /// <summary>
        /// Has no catch, so an exception reaches the caller; the table only goes live at the final
        /// assignment, so a failure leaves the earlier table in place.
        /// </summary>
        public void Initialize()
        {
            try
            {
                _logger.LogMethodEnter();

                // Argument slots are the ones JsFuncMappingService fills for each message name.
                var dict = new Dictionary<string, Action<CefListValue>>
                {
                    { CefProcessMessageNames.BrowserLog, args => _logger.Log.InfoFormat("[{0}] {1}", args.GetString(0), args.GetString(1)) },
                    { CefProcessMessageNames.BrowserPushError, args => _httpService.PushError(new Exception(args.GetString(1)), string.Format("BrowserPushError: {0}", args.GetString(0)), true) },
                    { CefProcessMessageNames.OpenBrowser, args => OpenBrowser(args.GetString(0), args.GetString(1), args.GetString(2), args.GetString(3), args.GetDouble(4), args.GetDouble(5), args.GetBool(6)) },
                    { CefProcessMessageNames.OpenTab, args => Send(new OpenTabMessage(args.GetString(0), args.GetString(1), args.GetString(2))) },
                    { CefProcessMessageNames.ExecBrowserFunc, HandleExecBrowserFunc },
                    { CefProcessMessageNames.ResizeBrowserWindow, args => Send(new ResizeBrowserWindowMessage(args.GetString(0), args.GetDouble(1), args.GetDouble(2))) },
                    { CefProcessMessageNames.FlashWindow, args => Send(new FlashWindowMessage(args.GetString(0), args.GetBool(1))) },
                    { CefProcessMessageNames.ActiveWindow, args => Send(new ActiveWindowMessage(args.GetString(0))) },
                    { CefProcessMessageNames.CloseWindow, args => Send(new CloseWindowMessage(args.GetString(0))) },
                    { CefProcessMessageNames.CloseCurrentBrowser, args => Send(new CloseCefBrowserMessage(args.GetInt(0))) },
                    { CefProcessMessageNames.RefreshBrowser, args => Send(new RefreshBrowserMessage(args.GetString(0), args.GetBool(1))) },
                    { CefProcessMessageNames.AddTrayMessageRequest, args => Send(new AddTrayMessageMessage(args.GetString(0), args.GetString(1), args.GetString(2), args.GetString(3), args.GetString(4), args.GetString(5), args.GetString(6))) },
                    { CefProcessMessageNames.RemoveTrayMessage, args => Send(new RemoveTrayMessageMessage(args.GetString(0), args.GetString(1))) },
                    { CefProcessMessageNames.LocalHttpRequest, HandleLocalHttpRequest },
                    { CefProcessMessageNames.ScreenCaptureRequest, args => Send(new ScreenCaptureRequestMessage(args.GetString(0), args.GetString(1), args.GetBool(2), args.GetBool(3), args.GetDouble(4), args.GetDouble(5))) },
                    { CefProcessMessageNames.CopyToClipboard, HandleCopyToClipboard },
                    { CefProcessMessageNames.BalloonRequest, HandleBalloonRequest },
                    { CefProcessMessageNames.GetBrowserListRequest, HandleGetBrowserListRequest },
                    { CefProcessMessageNames.GetWindowActiveRequest, HandleGetWindowActiveRequest },
                    { CefProcessMessageNames.InitAppContent, HandleInitAppContent },
                    { CefProcessMessageNames.InitAppSingleContent, HandleInitAppSingleContent },
                    { CefProcessMessageNames.RestartApp, args => _appService.RestartApp() },
                    { CefProcessMessageNames.ShutdownApp, args => _appService.ShutdownApp() },
                    { CefProcessMessageNames.LogoutApp, args => Send(new LogoutMessage()) },
                };

                // The database names are the local web host's actions, so both paths run the same
                // handlers.
                foreach (var name in new[]
                {
                    CefProcessMessageNames.DatabaseQueryJson, CefProcessMessageNames.DatabaseQueryJsons,
                    CefProcessMessageNames.DatabaseExecuteNonQuery, CefProcessMessageNames.DatabaseExecuteScalar,
                    CefProcessMessageNames.DatabaseExecuteDML, CefProcessMessageNames.DatabaseCreateTableIfNotExists,
                    CefProcessMessageNames.DatabaseFillTableWithJson, CefProcessMessageNames.DatabaseFillTableWithJsonUrl,
                    CefProcessMessageNames.DatabaseFillTableWithJsonUrlEncrypt, CefProcessMessageNames.DatabaseFillTableWithBatchJsonUrlEncrypt
                })
                {
                    // Each handler captures its own copy of the name and passes it as the action
                    // HandleDatabaseRequest looks up in the fill keys and the web host's table;
                    // dict.Add throws on a name already added, so each name may appear once.
                    var action = name;
                    dict.Add(action, args => HandleDatabaseRequest(action, args));
                }

                _messageHandleDict = dict;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Handler of EnhancedWinformCefBrowser.OnProcessMessageReceived. The message is read here,
        /// while it is valid; slow work (HTTP, database) then runs on a worker thread.
        /// </summary>
        public void OnProcessMessageReceived(object sender, ProcessMessageReceivedEventArgs e)
        {
            // Read before the try so the catch can put the name into the error report.
            var name = e.Message.Name;
            try
            {
                Action<CefListValue> handler;
                if (_messageHandleDict.TryGetValue(name, out handler))
                {
                    // The handler runs on the thread that raised the event; handlers that need WPF
                    // dispatch to the UI thread themselves.
                    handler(e.Message.Arguments);
                }
                else
                {
                    _logger.Log.WarnFormat("OnProcessMessageReceived: unknown message {0}", name);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and pushed but not rethrown, so the CEF callback always
                // returns normally.
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, string.Format("OnProcessMessageReceived: {0}", name), true);
            }
        }

        /// <summary>
        /// Opens a browser window on the UI thread, or, when one with this id (or this non-blank
        /// target, as a page's window.open does) is already open, shows the url there and brings it
        /// to the front.
        /// </summary>
        public void OpenBrowser(string browserId, string title, string url, string target, double width, double height, bool cacheWindowStatus = false)
        {
            // Runs at once when already on the UI thread, otherwise queues and returns before the
            // window exists; errors are caught inside the lambda, as no caller is waiting for
            // them.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    _logger.LogMethodEnter();
                    _logger.Log.InfoFormat("OpenBrowser: {0}, {1}, {2}", browserId, target, url);
                    OpenBrowserOnUI(browserId, title, url, target, width, height, cacheWindowStatus);
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                    _httpService.PushError(ex, "OpenBrowser", true);
                }
                finally
                {
                    _logger.LogMethodExit();
                }
            });
        }

        #region private methods

        private void OpenBrowserOnUI(string browserId, string title, string url, string target, double width, double height, bool cacheWindowStatus)
        {
            // FirstOrDefault on the pairs yields a default pair whose Value is null when nothing
            // matches. Example: "a" opened with target "report"; a later request for id "b" with
            // target "report" navigates window "a", and "b" is never added. A blank or "_blank"
            // target only matches by id.
            var existing = _openedBrowsers.FirstOrDefault(x => x.Key == browserId ||
                (!string.IsNullOrWhiteSpace(target) && target != "_blank" && x.Value.Target == target)).Value;
            if (existing != null)
            {
                // The cast holds because the only store into the dictionary puts a BrowserWindow
                // there.
                var opened = (BrowserWindow)existing.Window;
                opened.NavigateTo(url);
                // Set in case the window was hidden, then restored from minimized so Activate
                // brings it forward.
                opened.Visibility = Visibility.Visible;
                if (opened.WindowState == WindowState.Minimized)
                {
                    opened.WindowState = WindowState.Normal;
                }
                opened.Activate();
                return;
            }

            // The size comes from the page's request; cacheWindowStatus is passed through to the
            // window.
            var window = new BrowserWindow(browserId, title, url, cacheWindowStatus) { Width = width, Height = height };
            // Reached only when no entry has this id, so the indexer adds rather than replaces.
            _openedBrowsers[browserId] = new OpenedBrowser { Target = target, Window = window };
            // Removing the entry on close lets a later request with the same id or target open a
            // fresh window instead of navigating a closed one.
            window.Closed += (s, e) =>
            {
                OpenedBrowser removed;
                _openedBrowsers.TryRemove(browserId, out removed);
            };
            window.Show();
        }

        private void Send<T>(T message)
        {
            Messenger.Default.Send(message);
        }

        private void SendJs(string browserId, string js)
        {
            Messenger.Default.Send(new ExecBrowserJsMessage(browserId, js));
        }

        /// <summary>
        /// Slots 2 to 11 hold up to ten string arguments, as many as the page passed.
        /// </summary>
        private void HandleExecBrowserFunc(CefListValue args)
        {
            // Example: a list of 5 slots gives Range(2, 3), so slots 2, 3 and 4 become the
            // arguments; fewer than 2 slots gives an empty list through Math.Max.
            var funcArgs = Enumerable.Range(2, Math.Max(0, args.Count - 2)).Select(i => args.GetString(i)).ToList();
            SendJs(args.GetString(0), _jsFuncGeneratorService.GetJsFunc(args.GetString(1), funcArgs));
        }

        private void HandleBalloonRequest(CefListValue args)
        {
            // Slot 5 is a JSON array of buttons; malformed JSON throws here and is reported by
            // OnProcessMessageReceived.
            var buttons = JsonConvert.DeserializeObject<List<BalloonRequestButton>>(args.GetString(5));
            Send(new BalloonRequestMessage(args.GetString(0), args.GetString(1), args.GetString(2), args.GetString(3), args.GetDouble(4), buttons, args.GetString(6)));
        }

        private void HandleInitAppContent(CefListValue args)
        {
            // Deserialized on the calling thread; only the send is queued, so the listeners run on
            // the UI thread.
            var initConfig = JsonConvert.DeserializeObject<InitConfig>(args.GetString(0));
            DispatcherHelper.CheckBeginInvokeOnUI(() => Send(new InitAppConfigMessage(initConfig)));
        }

        private void HandleInitAppSingleContent(CefListValue args)
        {
            var url = args.GetString(0);
            DispatcherHelper.CheckBeginInvokeOnUI(() => Send(new InitAppSingleContentMessage(url)));
        }

        /// <summary>
        /// Answers the ids of the open browser windows as a JSON array.
        /// </summary>
        private void HandleGetBrowserListRequest(CefListValue args)
        {
            // Keys only covers the pop-up windows opened through OpenBrowser, not the tabs or the
            // main window.
            var browserList = JsonConvert.SerializeObject(_openedBrowsers.Keys.ToList());
            SendJs(args.GetString(0), _jsFuncGeneratorService.GetBrowserListResponse(args.GetString(1), browserList));
        }

        /// <summary>
        /// The page always gets an answer; a window that can't be read counts as inactive.
        /// </summary>
        private void HandleGetWindowActiveRequest(CefListValue args)
        {
            // Copied to locals before queueing, because the argument list is read only during the
            // event.
            var browserId = args.GetString(0);
            var requestId = args.GetString(1);
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var isActive = false;
                try
                {
                    isActive = IsWindowActive(browserId);
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                }
                // Sent in every case, so a page awaiting requestId is not left waiting.
                SendJs(browserId, _jsFuncGeneratorService.GetWindowActiveResponse(requestId, isActive));
            });
        }

        /// <summary>
        /// A browser not in a browser window (the start page, the tabs) lives in the main window.
        /// </summary>
        private bool IsWindowActive(string browserId)
        {
            OpenedBrowser opened;
            // MainWindow can be null, for example while shutting down, which then counts as
            // inactive.
            var window = _openedBrowsers.TryGetValue(browserId, out opened) ? (Window)opened.Window : Application.Current.MainWindow;
            return window != null && window.IsActive;
        }

        /// <summary>
        /// Slots: 0 id, 1 requestId, 2 url, 3 method, 4 body, 5 headers (a JSON object of name and
        /// value). GET and POST go through HttpService's curl; the page gets the status and body,
        /// or the error.
        /// </summary>
        private void HandleLocalHttpRequest(CefListValue args)
        {
            // All slots are read on the event thread before Task.Run, for the same reason as the
            // window-active request.
            var browserId = args.GetString(0);
            var requestId = args.GetString(1);
            var url = args.GetString(2);
            var method = args.GetString(3);
            var body = args.GetString(4);
            var headers = args.GetString(5);
            // The request runs off the event thread so a slow server does not hold up later
            // messages.
            Task.Run(() =>
            {
                string js;
                try
                {
                    var response = SendHttpRequest(url, method, body, headers);
                    // An empty error text tells the page the call succeeded; on failure it gets
                    // status 0 and an empty body.
                    js = _jsFuncGeneratorService.LocalHttpResponse(requestId, string.Empty, response.ResponseCode, response.Result);
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                    js = _jsFuncGeneratorService.LocalHttpResponse(requestId, ex.Message, 0, string.Empty);
                }
                SendJs(browserId, js);
            });
        }

        private CurlHttpResponse SendHttpRequest(string url, string method, string body, string headers)
        {
            // Example: {"Accept":"text/html"} becomes the single line "Accept: text/html"; a blank
            // headers string sends no extra headers.
            var headerLines = string.IsNullOrWhiteSpace(headers)
                ? new List<string>()
                : JsonConvert.DeserializeObject<Dictionary<string, string>>(headers).Select(x => string.Format("{0}: {1}", x.Key, x.Value)).ToList();
            // The method is matched ignoring case, so "get" works; any method other than GET or
            // POST throws, and the page receives that message as the error.
            if ("GET".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                return _httpService.Curl.GetData(url, headerLines);
            }

            if ("POST".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                return _httpService.Curl.PostJson(url, headerLines, body);
            }

            throw new NotSupportedException(string.Format("method not supported: {0}", method));
        }

        /// <summary>
        /// Slots: 0 id, 1 requestId, 2 payload; the fill messages carry the table info in 2 and the
        /// rows, url or urls in 3, which become the request body the local web host reads.
        /// </summary>
        private void HandleDatabaseRequest(string action, CefListValue args)
        {
            var browserId = args.GetString(0);
            var requestId = args.GetString(1);
            var payload = args.GetString(2);
            string rowsKey;
            // Only the four fill actions carry slot 3; for the rest rowsKey stays null and the
            // payload is sent unchanged.
            var rows = _fillRowsKeys.TryGetValue(action, out rowsKey) ? args.GetString(3) : null;
            Task.Run(() =>
            {
                var databaseResponse = new DatabaseResponse();
                try
                {
                    // Example for the JSON-array fill: payload {"tableName":"t"} and rows
                    // [{"a":1}] give {"tableInfo":{"tableName":"t"},"jsonArray":[{"a":1}]}. A
                    // jsonUrl value is kept as a plain string because it is a URL, not JSON;
                    // jsonArray and jsonUrls are parsed.
                    var data = rowsKey == null ? payload : new JObject
                    {
                        { "tableInfo", JToken.Parse(payload) },
                        { rowsKey, rowsKey == "jsonUrl" ? new JValue(rows) : JToken.Parse(rows) }
                    }.ToString(Formatting.None);
                    // The web host's keys are lower case, so the action is lowered first; an
                    // action missing from that table throws and comes back to the page as the
                    // error text.
                    var response = _localWebHostService._requestHandleDict[action.ToLower()](data);
                    // A handler that already produced a DatabaseResponse is passed through; any
                    // other result is wrapped with its Data and Message.
                    databaseResponse = response.Data as DatabaseResponse ?? new DatabaseResponse { Data = response.Data, Exception = response.Message };
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                    databaseResponse.Exception = ex.Message;
                }
                // Sent on success and failure alike, with the error in Exception when something
                // threw.
                SendJs(browserId, _jsFuncGeneratorService.GetDatabaseResponse(requestId, databaseResponse));
            });
        }

        /// <summary>
        /// Maps each fill action to the body key its slot-3 value goes under; presence in this
        /// table is also what marks an action as carrying slot 3.
        /// </summary>
        private readonly Dictionary<string, string> _fillRowsKeys = new Dictionary<string, string>
        {
            { CefProcessMessageNames.DatabaseFillTableWithJson, "jsonArray" },
            { CefProcessMessageNames.DatabaseFillTableWithJsonUrl, "jsonUrl" },
            { CefProcessMessageNames.DatabaseFillTableWithJsonUrlEncrypt, "jsonUrl" },
            { CefProcessMessageNames.DatabaseFillTableWithBatchJsonUrlEncrypt, "jsonUrls" },
        };

        private void HandleCopyToClipboard(CefListValue args)
        {
            var html = args.GetString(0);
            var text = args.GetString(1);
            var base64Image = args.GetString(2);
            // The WPF clipboard needs the UI thread, so the strings are copied out and the copy is
            // queued there.
            DispatcherHelper.CheckBeginInvokeOnUI(() => CopyToClipboard(html, text, base64Image));
        }

        /// <summary>
        /// Every non-empty form goes into one clipboard object, so a paste takes the richest form
        /// its target accepts.
        /// </summary>
        private void CopyToClipboard(string html, string text, string base64Image)
        {
            try
            {
                // One DataObject can hold several formats at once; empty strings leave their
                // format out.
                var data = new DataObject();
                if (!string.IsNullOrEmpty(html))
                {
                    data.SetData(DataFormats.Html, ToClipboardHtml(html));
                }
                if (!string.IsNullOrEmpty(text))
                {
                    data.SetText(text, TextDataFormat.UnicodeText);
                }
                if (!string.IsNullOrEmpty(base64Image))
                {
                    data.SetImage(ImageHelper.Base64ToImage(base64Image));
                }
                // Passing true keeps the data on the clipboard after the app exits; clipboard
                // errors are logged and pushed rather than thrown.
                Clipboard.SetDataObject(data, true);
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "CopyToClipboard", true);
            }
        }

        /// <summary>
        /// The clipboard's HTML format: a header with the UTF-8 byte offsets of the document and of
        /// the fragment, then the fragment wrapped in a document.
        /// </summary>
        private static string ToClipboardHtml(string html)
        {
            const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
            const string start = "<html><body><!--StartFragment-->";
            const string end = "<!--EndFragment--></body></html>";
            // The header is formatted with zeros only to measure it: D10 pads each number to ten
            // digits, so its length, 105 characters of ASCII, equals the byte count of the final
            // header.
            var startHtml = string.Format(header, 0, 0, 0, 0).Length;
            // Example: the 32-byte start tag puts StartFragment at 137; a fragment "<b>é</b>" of 9
            // UTF-8 bytes ends it at 146, and the 32-byte end tag puts EndHTML at 178.
            var startFragment = startHtml + Encoding.UTF8.GetByteCount(start);
            var endFragment = startFragment + Encoding.UTF8.GetByteCount(html);
            var endHtml = endFragment + Encoding.UTF8.GetByteCount(end);
            return string.Format(header, startHtml, endHtml, startFragment, endFragment) + start + html + end;
        }

        #endregion
    }
}
