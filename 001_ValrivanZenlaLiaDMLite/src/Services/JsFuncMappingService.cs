/*
 * Bridges page JavaScript to the CEF host: each public method takes CefV8Value arguments, disposes
 * them on exit, and returns a V8 string. Most read strings, numbers and bools through
 * CefV8ValueHelper, reject blank required fields, place the values at fixed argument indexes of a
 * named CefProcessMessage, and send it from the calling browser to the browser process; 'success'
 * then only means the send was accepted. A few answer locally: app info as JSON, the process id,
 * the theme type and launching an http or https URL. Exceptions inside each method body come back
 * as text starting with '[exception] '.
 */
using Valrivan.ZenlaLia.Utils.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using Xilium.CefGlue;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using SqliteUtils.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    /// <summary>
    /// Holds no instance fields, so every call works only from its arguments and the V8 context
    /// current at that moment. Nothing read or sent in one call is kept for the next, and the
    /// request ids the page supplies are forwarded, never stored or matched here.
    /// </summary>
    public class JsFuncMappingService
    {
        /// <summary>
        /// Initialised by the static field initializer before first use, so Instance never returns
        /// null and all callers share this one object; sharing is harmless because the object
        /// carries no state.
        /// </summary>
        private static readonly JsFuncMappingService _instance = new JsFuncMappingService();
        public static JsFuncMappingService Instance { get { return _instance; } }

        /// <summary>
        /// Private, so code outside the class reaches these functions only through Instance.
        /// </summary>
        private JsFuncMappingService()
        {
        }

        /// <summary>
        /// Collects four values in the renderer process and returns them as one JSON string;
        /// nothing is sent to the browser process. Any failure, for instance from the MAC lookup or
        /// the version query, is caught and returned as '[exception] ' text, so the page must check
        /// that prefix before parsing the result as JSON.
        /// </summary>
        public CefV8Value GetAppInfo()
        {
            try
            {
                // The appSettings entry 'productName' is published under the name customerName;
                // ConfigurationManager returns null for a key that is absent.
                var customerName = ConfigurationManager.AppSettings["productName"];
                var environment = ConfigurationManager.AppSettings["environment"];
                var machineCode = AppValidationHelper.TryGetMac();
                var version = AppService.Instance.GetAppVersion();

                // The property names of this anonymous object become the JSON keys customerName,
                // environment, machineCode and version, so renaming a local here changes what the
                // page reads.
                var obj = new
                {
                    customerName,
                    environment,
                    machineCode,
                    version,
                };

                var responseStr = JsonConvert.SerializeObject(obj);

                return CefV8Value.CreateString(responseStr);
            }
            catch (Exception ex)
            {
                // Formatting ex with {0} calls its ToString, so the page receives the exception
                // type, message and stack trace, not only the message; every catch in this class
                // uses the same form.
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        /// <summary>
        /// Returns the id of the process running this code, the renderer hosting the page, as a
        /// decimal string such as '4812'; the page gets a string, not a number, and must convert it
        /// itself.
        /// </summary>
        public CefV8Value GetCurrentProcessId()
        {
            try
            {
                var currProcessId = Process.GetCurrentProcess().Id;

                return CefV8Value.CreateString(currProcessId.ToString());
            }
            catch (Exception ex)
            {
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        public CefV8Value GetThemeType()
        {
            try
            {
                var themeTypeStr = SharedDataService.Instance.Get(SharedDataService.ThemeTypeKey, 500);

                // A null, empty or whitespace-only value is reported as '0', so on the success
                // path the page always receives a non-blank string; any other stored text is
                // returned as is, without checking that it is a number.
                var result = string.IsNullOrWhiteSpace(themeTypeStr) ? "0" : themeTypeStr;

                return CefV8Value.CreateString(result);
            }
            catch (Exception ex)
            {
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        /// <summary>
        /// Launches the URL from the renderer process itself instead of messaging the browser
        /// process. Uri.TryCreate must accept the text as absolute and the scheme must be http or
        /// https; relative paths, file or mailto URIs and plain words all return '[exception] url
        /// must be http or https.'. Uri reports schemes in lower case, so an upper-case 'HTTPS:'
        /// prefix still passes.
        /// </summary>
        public CefV8Value ProcessStartUrl(CefV8Value urlV8)
        {
            // The using block releases this method's reference to the V8 argument on every return
            // path, success or error; the methods below follow the same pattern for each of their
            // arguments.
            using (urlV8)
            {
                try
                {
                    // GetStringValue is read directly rather than through CefV8ValueHelper, so
                    // there is no empty-string fallback; a null result makes TryCreate return
                    // false and takes the scheme error path.
                    var url = urlV8.GetStringValue();
                    Uri uri;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                        || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    {
                        // The rejection is returned, not thrown, so it reaches the page as this
                        // short fixed text rather than as a stack trace from the catch below.
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "url must be http or https."));
                    }

                    // AbsoluteUri is the parsed, normalised form of the input, so the launched
                    // string is the one whose scheme was just checked rather than the raw text.
                    Process.Start(uri.AbsoluteUri);

                    // 'success' here means Process.Start returned without throwing; whether a
                    // handler actually opened the URL is not checked.
                    return CefV8Value.CreateString("success");
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Sends one log line under 'BrowserLog': the page-supplied browser id at index 0 and the
        /// text at index 1. The id is not compared with the calling browser's own id, so a page can
        /// log under any id it names.
        /// </summary>
        public CefV8Value Log(CefV8Value currBrowserIdV8, CefV8Value logV8)
        {
            using (currBrowserIdV8)
            using (logV8)
            {
                try
                {
                    // The browser is resolved before any argument is read, so a call made without
                    // an entered V8 context fails here with the context error even if its
                    // arguments are also invalid; all methods below share this order.
                    var browser = GetCurrentBrowser();
                    // A null from the helper becomes an empty string, so the single
                    // IsNullOrWhiteSpace check below covers null, empty and blank input alike and
                    // no null reaches SetString.
                    var currBrowserId = CefV8ValueHelper.GetStringFromV8Value(currBrowserIdV8) ?? string.Empty;
                    var log = CefV8ValueHelper.GetStringFromV8Value(logV8) ?? string.Empty;
                    // The id check comes first, so when both values are blank the page sees only
                    // the browserId error.
                    if (string.IsNullOrWhiteSpace(currBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty."));
                    }

                    if (string.IsNullOrWhiteSpace(log))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "log can't be empty."));
                    }

                    // CefProcessMessage.Create names the message; that name and the argument
                    // indexes are all the receiver has to interpret it. The using disposes this
                    // process's handle once the send call returns.
                    using (var msg = CefProcessMessage.Create("BrowserLog"))
                    {
                        msg.Arguments.SetString(0, currBrowserId);
                        msg.Arguments.SetString(1, log);

                        // The bool reports only whether CEF accepted the message for sending;
                        // process messages are delivered asynchronously, so the browser-side
                        // handling has not necessarily run, or succeeded, when 'success' is
                        // returned.
                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Same shape as Log, with the text at index 1 taken from errorMsgV8 and sent under
        /// 'BrowserPushError'; the distinct message name is the only thing that separates errors
        /// from log lines at the receiver.
        /// </summary>
        public CefV8Value PushError(CefV8Value currBrowserIdV8, CefV8Value errorMsgV8)
        {
            using (currBrowserIdV8)
            using (errorMsgV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var currBrowserId = CefV8ValueHelper.GetStringFromV8Value(currBrowserIdV8) ?? string.Empty;
                    var errorMsg = CefV8ValueHelper.GetStringFromV8Value(errorMsgV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(currBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty."));
                    }

                    if (string.IsNullOrWhiteSpace(errorMsg))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "log can't be empty."));
                    }

                    using (var msg = CefProcessMessage.Create("BrowserPushError"))
                    {
                        msg.Arguments.SetString(0, currBrowserId);
                        msg.Arguments.SetString(1, errorMsg);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Requests a new window. The message holds seven arguments at fixed indexes: 0 target id,
        /// 1 title, 2 url, 3 target, 4 width, 5 height, 6 cacheWindowStatus. Id, title and url must
        /// be non-blank; the url is not parsed, and target may be empty.
        /// </summary>
        public CefV8Value OpenBrowser(
            CefV8Value targetBrowserIdV8, CefV8Value titleV8, CefV8Value urlV8, CefV8Value targetV8,
            CefV8Value widthV8, CefV8Value heightV8, CefV8Value cacheWindowStatusV8)
        {
            using (targetBrowserIdV8)
            using (titleV8)
            using (urlV8)
            using (targetV8)
            using (widthV8)
            using (heightV8)
            using (cacheWindowStatusV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    var title = CefV8ValueHelper.GetStringFromV8Value(titleV8) ?? string.Empty;
                    var url = CefV8ValueHelper.GetStringFromV8Value(urlV8) ?? string.Empty;
                    var target = CefV8ValueHelper.GetStringFromV8Value(targetV8) ?? string.Empty;

                    // Numeric arguments arrive through GetDoubleFromV8Value; a null result becomes
                    // 0 here, and the checks below turn 0 into a default size.
                    var width = CefV8ValueHelper.GetDoubleFromV8Value(widthV8) ?? 0;
                    var height = CefV8ValueHelper.GetDoubleFromV8Value(heightV8) ?? 0;
                    // A null from the bool helper means false, so omitting the flag is the same as
                    // passing false.
                    var cacheWindowStatus = CefV8ValueHelper.GetBoolFromV8Value(cacheWindowStatusV8) ?? false;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty."));
                    }

                    if (string.IsNullOrWhiteSpace(title))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "title can't be empty."));
                    }

                    if (string.IsNullOrWhiteSpace(url))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "url can't be empty."));
                    }

                    // Only an exact 0 is replaced, each side on its own: width 0 with height 450
                    // sends 800 by 450, and omitting both sends 800 by 600. Negative or fractional
                    // sizes pass through unchanged.
                    if (width == 0)
                    {
                        width = 800;
                    }
                    if (height == 0)
                    {
                        height = 600;
                    }

                    // Width and height go out with SetDouble and the flag with SetBool, so the
                    // receiver must read indexes 4, 5 and 6 with the matching typed getters.
                    using (var msg = CefProcessMessage.Create("OpenBrowser"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, title);
                        msg.Arguments.SetString(2, url);
                        msg.Arguments.SetString(3, target);
                        msg.Arguments.SetDouble(4, width);
                        msg.Arguments.SetDouble(5, height);
                        msg.Arguments.SetBool(6, cacheWindowStatus);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Opens a tab rather than a window: three required strings sent under 'OpenTab' at indexes
        /// 0 to 2, without the size, target or cache settings OpenBrowser adds.
        /// </summary>
        public CefV8Value OpenTab(CefV8Value targetBrowserIdV8, CefV8Value titleV8, CefV8Value urlV8)
        {
            using (targetBrowserIdV8)
            using (titleV8)
            using (urlV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    var title = CefV8ValueHelper.GetStringFromV8Value(titleV8) ?? string.Empty;
                    var url = CefV8ValueHelper.GetStringFromV8Value(urlV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty."));
                    }

                    if (string.IsNullOrWhiteSpace(title))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "title can't be empty."));
                    }

                    if (string.IsNullOrWhiteSpace(url))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "url can't be empty."));
                    }

                    using (var msg = CefProcessMessage.Create("OpenTab"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, title);
                        msg.Arguments.SetString(2, url);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Asks another browser to run a named function. Index 0 holds the target id and index 1
        /// the function name, both required; up to ten further arguments follow from index 2, each
        /// passed through GetStringFromV8Value and sent with SetString, so numbers and bools reach
        /// the receiver as strings.
        /// </summary>
        public CefV8Value ExecBrowserFunc(
            CefV8Value targetBrowserIdV8,
            CefV8Value funcNameV8,
            CefV8Value arg1V8,
            CefV8Value arg2V8,
            CefV8Value arg3V8,
            CefV8Value arg4V8,
            CefV8Value arg5V8,
            CefV8Value arg6V8,
            CefV8Value arg7V8,
            CefV8Value arg8V8,
            CefV8Value arg9V8,
            CefV8Value arg10V8
            )
        {
            using (targetBrowserIdV8)
            using (funcNameV8)
            using (arg1V8)
            using (arg2V8)
            using (arg3V8)
            using (arg4V8)
            using (arg5V8)
            using (arg6V8)
            using (arg7V8)
            using (arg8V8)
            using (arg9V8)
            using (arg10V8)
            {
                try
                {
                    // The id and the name are each checked right after being read, so a blank id
                    // returns before the name is even converted.
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    // The function name is only checked for blankness; it is not checked against
                    // any list here.
                    var funcName = CefV8ValueHelper.GetStringFromV8Value(funcNameV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(funcName))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "func name can't be empty"));
                    }

                    using (var msg = CefProcessMessage.Create("ExecBrowserFunc"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, funcName);

                        // The list refers to the same handles the using blocks own; it only orders
                        // them for trimming and does not outlive the call, so the handles are
                        // disposed after their strings have been taken.
                        var argsV8 = new List<CefV8Value>()
                        {
                            arg1V8, arg2V8, arg3V8, arg4V8, arg5V8,
                            arg6V8, arg7V8, arg8V8, arg9V8, arg10V8
                        };

                        // Trailing undefined arguments are dropped first, so the message length
                        // varies: a call passing only arg1 and arg2 yields four entries (id, name,
                        // two args). An undefined value before a defined one is kept and converted
                        // in place, so argument positions never shift.
                        var args = GetValidExecBrowserFuncArgs(argsV8).Select(x => CefV8ValueHelper.GetStringFromV8Value(x)).ToArray();
                        // Entry index is 2 + i: arg1 lands at 2, arg5 at 6 and arg10 at 11.
                        for (int i = 0; i < args.Length; i++)
                        {
                            var arg = args[i];
                            msg.Arguments.SetString(2 + i, arg);
                        }

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Resizes a window by id. Only the id is checked; width and height get no default, so a
        /// missing number is sent as 0 instead of the 800 by 600 OpenBrowser substitutes.
        /// </summary>
        public CefV8Value ResizeBrowserWindow(
            CefV8Value targetBrowserIdV8,
            CefV8Value widthV8,
            CefV8Value heightV8
            )
        {
            using (targetBrowserIdV8)
            using (widthV8)
            using (heightV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    var width = CefV8ValueHelper.GetDoubleFromV8Value(widthV8) ?? 0;
                    var height = CefV8ValueHelper.GetDoubleFromV8Value(heightV8) ?? 0;

                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty."));
                    }

                    using (var msg = CefProcessMessage.Create("ResizeBrowserWindow"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetDouble(1, width);
                        msg.Arguments.SetDouble(2, height);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }
        /// <summary>
        /// Returns the arguments up to and including the last one that is not undefined. Example:
        /// with defined values in slots 0 and 3 only, the backward loop stops at i = 3, count is 3
        /// and Take(4) returns slots 0 to 3, including the undefined slots 1 and 2. When all ten
        /// are undefined, count stays -1 and Take(0) yields an empty array, so the message carries
        /// only id and name.
        /// </summary>
        private CefV8Value[] GetValidExecBrowserFuncArgs(IList<CefV8Value> args)
        {
            // count holds the index of the last defined argument (-1 when none is), not a length,
            // which is why the return adds one.
            var count = -1;
            // Walking from the end lets the first defined value found end the search, and that
            // value is exactly the last defined one.
            for (int i = args.Count - 1; i >= 0; i--)
            {
                if (!args[i].IsUndefined)
                {
                    count = i;
                    break;
                }
            }

            return args.Take(count + 1).ToArray();
        }

        /// <summary>
        /// Starts or stops flashing a window. Unlike the optional flags elsewhere, isFlash is
        /// required: a null from the bool helper returns 'isFlash must be bool.' instead of
        /// defaulting to false, so both true and false are explicit requests.
        /// </summary>
        public CefV8Value FlashWindow(CefV8Value targetBrowserIdV8, CefV8Value isFlashV8)
        {
            using (targetBrowserIdV8)
            using (isFlashV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var isFlash = CefV8ValueHelper.GetBoolFromV8Value(isFlashV8);
                    if (isFlash == null)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "isFlash must be bool."));
                    }

                    using (var msg = CefProcessMessage.Create("FlashWindow"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        // isFlash.Value can be read here only because the null case has already
                        // returned.
                        msg.Arguments.SetBool(1, isFlash.Value);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Sends a target id and a request id under 'GetWindowActiveRequest'. The request id is
        /// forwarded unchanged and is not checked for uniqueness; this method returns only the send
        /// result, so any answer must arrive some other way.
        /// </summary>
        public CefV8Value GetWindowActiveRequest(CefV8Value targetBrowserIdV8, CefV8Value requestIdV8)
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    using (var msg = CefProcessMessage.Create("GetWindowActiveRequest"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Adds a tray entry. Target id, request id, group id, group name and display text are
        /// required and checked in that order, so the first blank one names the error; iconUrl and
        /// data are optional.
        /// </summary>
        public CefV8Value AddTrayMessageRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value groupIdV8,
            CefV8Value groupNameV8,
            CefV8Value displayTextV8,
            CefV8Value iconUrlV8,
            CefV8Value dataV8)
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (groupIdV8)
            using (groupNameV8)
            using (displayTextV8)
            using (iconUrlV8)
            using (dataV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    // Here and for the next two fields there is no ?? fallback, but
                    // IsNullOrWhiteSpace treats null as blank, so a null still returns the error.
                    var groupId = CefV8ValueHelper.GetStringFromV8Value(groupIdV8);
                    if (string.IsNullOrWhiteSpace(groupId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "groupId can't be empty"));
                    }

                    var groupName = CefV8ValueHelper.GetStringFromV8Value(groupNameV8);
                    if (string.IsNullOrWhiteSpace(groupName))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "groupName can't be empty"));
                    }

                    var displayText = CefV8ValueHelper.GetStringFromV8Value(displayTextV8);
                    if (string.IsNullOrWhiteSpace(displayText))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "displayText can't be empty"));
                    }

                    // iconUrl and data are neither validated nor parsed; they are forwarded as the
                    // helper returns them.
                    var iconUrl = CefV8ValueHelper.GetStringFromV8Value(iconUrlV8);
                    var data = CefV8ValueHelper.GetStringFromV8Value(dataV8);

                    // Seven entries in the order the fields were read: 0 target id, 1 request id,
                    // 2 group id, 3 group name, 4 display text, 5 icon url, 6 data.
                    using (var msg = CefProcessMessage.Create("AddTrayMessageRequest"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, groupId);
                        msg.Arguments.SetString(3, groupName);
                        msg.Arguments.SetString(4, displayText);
                        msg.Arguments.SetString(5, iconUrl);
                        msg.Arguments.SetString(6, data);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Removal is addressed by target id and group id only, at indexes 0 and 1; no request id
        /// or display fields are sent, unlike AddTrayMessageRequest.
        /// </summary>
        public CefV8Value RemoveTrayMessage(
            CefV8Value targetBrowserIdV8,
            CefV8Value groupIdV8)
        {
            using (targetBrowserIdV8)
            using (groupIdV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var groupId = CefV8ValueHelper.GetStringFromV8Value(groupIdV8);
                    if (string.IsNullOrWhiteSpace(groupId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "groupId can't be empty"));
                    }

                    using (var msg = CefProcessMessage.Create("RemoveTrayMessage"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, groupId);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Single-argument command: the required target id alone is sent at index 0 under
        /// 'ActiveWindow'.
        /// </summary>
        public CefV8Value ActiveWindow(CefV8Value targetBrowserIdV8)
        {
            using (targetBrowserIdV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    using (var msg = CefProcessMessage.Create("ActiveWindow"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Closes the window whose id the page names, which may differ from the calling browser;
        /// CloseCurrentBrowser is the variant that targets the caller without an id argument.
        /// </summary>
        public CefV8Value CloseWindow(CefV8Value targetBrowserIdV8)
        {
            using (targetBrowserIdV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    using (var msg = CefProcessMessage.Create("CloseWindow"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Takes no arguments: the id comes from the browser that owns the current V8 context and
        /// is sent as an int with SetInt, while every other method sends page-supplied ids as
        /// strings. A receiver must read index 0 of this message as an int.
        /// </summary>
        public CefV8Value CloseCurrentBrowser()
        {
            try
            {
                var browser = GetCurrentBrowser();
                // Identifier is CEF's integer browser id, not the string id the page passes to the
                // other methods.
                var targetBrowserIdInt = browser.Identifier;

                using (var msg = CefProcessMessage.Create("CloseCurrentBrowser"))
                {
                    msg.Arguments.SetInt(0, targetBrowserIdInt);

                    var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                    if (success)
                    {
                        return CefV8Value.CreateString("success");
                    }

                    return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                }
            }
            catch (Exception ex)
            {
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        /// <summary>
        /// Reloads a browser by id. The message is named 'RefreshBrowser', not after the method,
        /// and that name is what the receiver sees, so renaming one side alone breaks the pairing.
        /// </summary>
        public CefV8Value ReloadBrowser(CefV8Value targetBrowserIdV8, CefV8Value isIgnoreCacheV8)
        {
            using (targetBrowserIdV8)
            using (isIgnoreCacheV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    // A null bool means a normal reload: isIgnoreCache becomes false.
                    var isIgnoreCache = CefV8ValueHelper.GetBoolFromV8Value(isIgnoreCacheV8) ?? false;

                    using (var msg = CefProcessMessage.Create("RefreshBrowser"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetBool(1, isIgnoreCache);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Passes the description of an HTTP request under 'LocalHttpRequest'; no network call
        /// happens in this method. Target id, request id, method and url are required and checked
        /// in that order; body and headers are optional, default to empty strings, and are sent
        /// unparsed, so their format is not checked here.
        /// </summary>
        public CefV8Value LocalHttpRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value requestUrlV8,
            CefV8Value requestMethodV8,
            CefV8Value requestBodyV8,
            CefV8Value requestHeadersV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (requestUrlV8)
            using (requestMethodV8)
            using (requestBodyV8)
            using (requestHeadersV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var requestMethod = CefV8ValueHelper.GetStringFromV8Value(requestMethodV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestMethod))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestMethod can't be empty"));
                    }

                    // The url is only checked for blankness, not parsed as ProcessStartUrl does,
                    // so any scheme is forwarded.
                    var requestUrl = CefV8ValueHelper.GetStringFromV8Value(requestUrlV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestUrl))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestUrl can't be empty"));
                    }

                    var requestBody = CefV8ValueHelper.GetStringFromV8Value(requestBodyV8) ?? string.Empty;

                    var requestHeaders = CefV8ValueHelper.GetStringFromV8Value(requestHeadersV8) ?? string.Empty;

                    using (var msg = CefProcessMessage.Create("LocalHttpRequest"))
                    {
                        // The message order differs from the check order: url goes to index 2 and
                        // method to index 3.
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, requestUrl);
                        msg.Arguments.SetString(3, requestMethod);
                        msg.Arguments.SetString(4, requestBody);
                        msg.Arguments.SetString(5, requestHeaders);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Requests a screen capture by id and request id. The hide flag and thumbnail flag default
        /// to false; the thumbnail bounds default to 100 each only when the helper yields null, so
        /// an explicit 0 is sent as 0, unlike OpenBrowser's size handling. The bounds are sent even
        /// when hasThumb is false.
        /// </summary>
        public CefV8Value ScreenCaptureRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value isHideCurrentBrowserV8,
            CefV8Value hasThumbV8,
            CefV8Value thumbMaxWidthV8,
            CefV8Value thumbMaxHeightV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (isHideCurrentBrowserV8)
            using (hasThumbV8)
            using (thumbMaxWidthV8)
            using (thumbMaxHeightV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var isHideCurrentBrowser = CefV8ValueHelper.GetBoolFromV8Value(isHideCurrentBrowserV8) ?? false;
                    var hasThumb = CefV8ValueHelper.GetBoolFromV8Value(hasThumbV8) ?? false;
                    var thumbMaxWidth = CefV8ValueHelper.GetDoubleFromV8Value(thumbMaxWidthV8) ?? 100;
                    var thumbMaxHeight = CefV8ValueHelper.GetDoubleFromV8Value(thumbMaxHeightV8) ?? 100;

                    using (var msg = CefProcessMessage.Create("ScreenCaptureRequest"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetBool(2, isHideCurrentBrowser);
                        msg.Arguments.SetBool(3, hasThumb);
                        msg.Arguments.SetDouble(4, thumbMaxWidth);
                        msg.Arguments.SetDouble(5, thumbMaxHeight);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// The only browser-process command here without a target id and without checks: html, text
        /// and base64 image are sent at indexes 0 to 2 exactly as the helper returns them, so a
        /// call with all three missing still sends and returns 'success'.
        /// </summary>
        public CefV8Value CopyToClipboard(CefV8Value htmlFormatV8, CefV8Value textForamtV8, CefV8Value base64ImageV8)
        {
            using (htmlFormatV8)
            using (textForamtV8)
            using (base64ImageV8)
            {
                try
                {
                    // The browser is needed only as the sender of the message; its id is not part
                    // of the payload.
                    var browser = GetCurrentBrowser();
                    var htmlFormat = CefV8ValueHelper.GetStringFromV8Value(htmlFormatV8);
                    var textFormat = CefV8ValueHelper.GetStringFromV8Value(textForamtV8);
                    var base64Image = CefV8ValueHelper.GetStringFromV8Value(base64ImageV8);

                    using (var msg = CefProcessMessage.Create("CopyToClipboard"))
                    {
                        msg.Arguments.SetString(0, htmlFormat);
                        msg.Arguments.SetString(1, textFormat);
                        msg.Arguments.SetString(2, base64Image);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Shows a balloon. Target id, request id, title and html content must be non-blank;
        /// duration must be a number; buttons must parse as a JSON list of BalloonRequestButton;
        /// data is optional. Checks run in this order and the first failure is returned.
        /// </summary>
        public CefV8Value BalloonRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value titleV8,
            CefV8Value htmlContentV8,
            CefV8Value durationV8,
            CefV8Value buttonsV8,
            CefV8Value dataV8)
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (titleV8)
            using (htmlContentV8)
            using (durationV8)
            using (buttonsV8)
            using (dataV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var title = CefV8ValueHelper.GetStringFromV8Value(titleV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "title can't be empty"));
                    }

                    var htmlContent = CefV8ValueHelper.GetStringFromV8Value(htmlContentV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(htmlContent))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "htmlContent can't be empty"));
                    }

                    // No default here: a null from the numeric helper returns the duration error,
                    // while any number, 0 or negative included, passes.
                    var duration = CefV8ValueHelper.GetDoubleFromV8Value(durationV8);
                    if (duration == null)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "duration can't be empty"));
                    }

                    // Only parseability is tested: the list is deserialized and thrown away, and
                    // the original text goes out at index 5, so spacing and any extra properties
                    // reach the receiver as the page wrote them.
                    var buttonsStr = CefV8ValueHelper.GetStringFromV8Value(buttonsV8);
                    // This inner catch reports parse failures with a short fixed message; without
                    // it the outer catch would return the full exception text instead.
                    try
                    {
                        JsonConvert.DeserializeObject<List<BalloonRequestButton>>(buttonsStr);
                    }
                    catch
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "buttons can't be converted"));
                    }

                    // data is free text; it is not parsed and an absent value is sent as an empty
                    // string.
                    var dataStr = CefV8ValueHelper.GetStringFromV8Value(dataV8) ?? string.Empty;

                    using (var msg = CefProcessMessage.Create("BalloonRequest"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, title);
                        msg.Arguments.SetString(3, htmlContent);
                        // duration.Value is read after the null check above has returned, and is
                        // sent as a double even when the page passed a whole number.
                        msg.Arguments.SetDouble(4, duration.Value);
                        msg.Arguments.SetString(5, buttonsStr);
                        msg.Arguments.SetString(6, dataStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Requests the browser list for a target id, tagged with a request id; both are required
        /// and they are the only two entries sent.
        /// </summary>
        public CefV8Value GetBrowserListRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8)
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    using (var msg = CefProcessMessage.Create("GetBrowserListRequest"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Sends the app's initial configuration under 'InitAppContent', with no target id.
        /// CheckInitConfigValid must pass first; an invalid config is reported by throwing, so the
        /// reply comes from the outer catch and reads '[exception] System.Exception: error convert
        /// init config: ' followed by the raw config and stack trace.
        /// </summary>
        public CefV8Value InitAppContent(CefV8Value initConfig)
        {
            using (initConfig)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    // A missing value becomes an empty string, which CheckInitConfigValid rejects
                    // as blank.
                    var initConfigStr = CefV8ValueHelper.GetStringFromV8Value(initConfig) ?? string.Empty;
                    var isValid = CheckInitConfigValid(initConfigStr);
                    if (!isValid)
                    {
                        throw new Exception(string.Format("error convert init config: {0}", initConfigStr));
                    }

                    using (var msg = CefProcessMessage.Create("InitAppContent"))
                    {
                        // The original string is forwarded, not the InitConfig object built during
                        // validation, so fields InitConfig does not declare still reach the
                        // receiver.
                        msg.Arguments.SetString(0, initConfigStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Sends one url string under 'InitAppSingleContent'. Nothing is checked: a missing value
        /// is sent as an empty string and text that is not a URL is forwarded as is.
        /// </summary>
        public CefV8Value InitAppSingleContent(CefV8Value urlV8)
        {
            using (urlV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var urlStr = CefV8ValueHelper.GetStringFromV8Value(urlV8) ?? string.Empty;

                    using (var msg = CefProcessMessage.Create("InitAppSingleContent"))
                    {
                        msg.Arguments.SetString(0, urlStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Sends a message with no arguments; its name alone carries the request. 'success' means
        /// only that the message was handed to CEF, so the restart itself happens later, if at all,
        /// in the browser process.
        /// </summary>
        public CefV8Value RestartApp()
        {
            try
            {
                var browser = GetCurrentBrowser();

                using (var msg = CefProcessMessage.Create("RestartApp"))
                {
                    var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                    if (success)
                    {
                        return CefV8Value.CreateString("success");
                    }

                    return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                }
            }
            catch (Exception ex)
            {
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        /// <summary>
        /// Same argument-less pattern as RestartApp, differing only in the message name
        /// 'ShutdownApp'.
        /// </summary>
        public CefV8Value ShutdownApp()
        {
            try
            {
                var browser = GetCurrentBrowser();

                using (var msg = CefProcessMessage.Create("ShutdownApp"))
                {
                    var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                    if (success)
                    {
                        return CefV8Value.CreateString("success");
                    }

                    return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                }
            }
            catch (Exception ex)
            {
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        /// <summary>
        /// Same argument-less pattern again, under 'LogoutApp'; the message carries no id of any
        /// window.
        /// </summary>
        public CefV8Value LogoutApp()
        {
            try
            {
                var browser = GetCurrentBrowser();

                using (var msg = CefProcessMessage.Create("LogoutApp"))
                {
                    var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                    if (success)
                    {
                        return CefV8Value.CreateString("success");
                    }

                    return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                }
            }
            catch (Exception ex)
            {
                return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
            }
        }

        /// <summary>
        /// Runs a batch of query templates: the payload must parse as an array of SqlTemplate and
        /// is sent under 'DatabaseQueryJsons'. The parsed array is discarded and the original text
        /// goes out at index 2; DatabaseQueryJsonRequest is the single-template counterpart.
        /// </summary>
        public CefV8Value DatabaseQueryJsonsRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value sqlTemplateArrayStrV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (sqlTemplateArrayStrV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var sqlTemplateArrayStr = CefV8ValueHelper.GetStringFromV8Value(sqlTemplateArrayStrV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(sqlTemplateArrayStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be empty"));
                    }

                    // Parsing is the only check: the JSON literal null deserializes to null
                    // without throwing and passes, while a single object where an array is
                    // expected throws and returns the conversion error.
                    try
                    {
                        JsonConvert.DeserializeObject<SqlTemplate[]>(sqlTemplateArrayStr);
                    }
                    catch
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateArrayStrV8 can't be converted"));
                    }

                    // The message name ends in Jsons while the single-template method sends
                    // DatabaseQueryJson; one character separates the two at the receiver.
                    using (var msg = CefProcessMessage.Create("DatabaseQueryJsons"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, sqlTemplateArrayStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Single-template form: the payload must parse as one SqlTemplate object, so an array that
        /// DatabaseQueryJsonsRequest accepts fails here. It is sent under 'DatabaseQueryJson'.
        /// </summary>
        public CefV8Value DatabaseQueryJsonRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value sqlTemplateStrV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (sqlTemplateStrV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var sqlTemplateStr = CefV8ValueHelper.GetStringFromV8Value(sqlTemplateStrV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(sqlTemplateStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<SqlTemplate>(sqlTemplateStr);
                    }
                    catch
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be converted"));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseQueryJson"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, sqlTemplateStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Same checks and layout as DatabaseQueryJsonRequest, a single SqlTemplate at index 2,
        /// sent under 'DatabaseExecuteNonQuery'; the message name is the only difference the
        /// receiver sees.
        /// </summary>
        public CefV8Value DatabaseExecuteNonQueryRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value sqlTemplateStrV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (sqlTemplateStrV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var sqlTemplateStr = CefV8ValueHelper.GetStringFromV8Value(sqlTemplateStrV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(sqlTemplateStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<SqlTemplate>(sqlTemplateStr);
                    }
                    catch
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be converted"));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseExecuteNonQuery"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, sqlTemplateStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Third single-template variant, identical in checks and argument layout to the two before
        /// it, sent under 'DatabaseExecuteScalar'.
        /// </summary>
        public CefV8Value DatabaseExecuteScalarRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value sqlTemplateStrV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (sqlTemplateStrV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var sqlTemplateStr = CefV8ValueHelper.GetStringFromV8Value(sqlTemplateStrV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(sqlTemplateStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<SqlTemplate>(sqlTemplateStr);
                    }
                    catch
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be converted"));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseExecuteScalar"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, sqlTemplateStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Array form like DatabaseQueryJsonsRequest: several SqlTemplate entries go in one message
        /// under 'DatabaseExecuteDML', so they arrive together rather than as separate requests.
        /// </summary>
        public CefV8Value DatabaseExecuteDMLRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value sqlTemplateArrayStrV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (sqlTemplateArrayStrV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var sqlTemplateArrayStr = CefV8ValueHelper.GetStringFromV8Value(sqlTemplateArrayStrV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(sqlTemplateArrayStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<SqlTemplate[]>(sqlTemplateArrayStr);
                    }
                    catch
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be converted"));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseExecuteDML"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, sqlTemplateArrayStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Payload must parse as a CreateTableTemplate rather than a SqlTemplate. It is sent under
        /// 'DatabaseCreateTableIfNotExists', a name unlike the method's, so the receiver is found
        /// by that name.
        /// </summary>
        public CefV8Value DatabaseCreateTableTemplateRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value createTableTemplateStrV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (createTableTemplateStrV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var sqlTemplateStr = CefV8ValueHelper.GetStringFromV8Value(createTableTemplateStrV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(sqlTemplateStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<CreateTableTemplate>(sqlTemplateStr);
                    }
                    catch (Exception ex)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "sqlTemplateStr can't be converted", ex.Message));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseCreateTableIfNotExists"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, sqlTemplateStr);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Sends table info and a JSON data payload under 'DatabaseFillTableWithJson'. Only the
        /// table info is parsed, as TableInfo; jsonArray is checked for blankness alone, so
        /// malformed data is not caught here. Blank checks test jsonArray before the table info,
        /// but the message puts table info at index 2 and jsonArray at index 3.
        /// </summary>
        public CefV8Value DatabaseFillWithJsonRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value tableInfoV8,
            CefV8Value jsonArrayV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (tableInfoV8)
            using (jsonArrayV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var jsonArray = CefV8ValueHelper.GetStringFromV8Value(jsonArrayV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(jsonArray))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "jsonArray can't be empty"));
                    }

                    var tableInfoStr = CefV8ValueHelper.GetStringFromV8Value(tableInfoV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(tableInfoStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be empty"));
                    }

                    try
                    {
                        // TableInfo is parsed only to prove it converts; the object is discarded
                        // and tableInfoStr itself is forwarded.
                        JsonConvert.DeserializeObject<TableInfo>(tableInfoStr);
                    }
                    catch (Exception ex)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be converted", ex.Message));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseFillTableWithJson"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, tableInfoStr);
                        msg.Arguments.SetString(3, jsonArray);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Same checks and layout as DatabaseFillWithJsonRequest, but index 3 carries a URL string
        /// for the data instead of the data. The URL is checked for blankness only, not parsed as
        /// ProcessStartUrl does.
        /// </summary>
        public CefV8Value DatabaseFillWithJsonUrlRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value tableInfoV8,
            CefV8Value jsonGzipUrlV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (tableInfoV8)
            using (jsonGzipUrlV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var jsonGzipUrl = CefV8ValueHelper.GetStringFromV8Value(jsonGzipUrlV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(jsonGzipUrl))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "jsonGzipUrl can't be empty"));
                    }

                    var tableInfoStr = CefV8ValueHelper.GetStringFromV8Value(tableInfoV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(tableInfoStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<TableInfo>(tableInfoStr);
                    }
                    catch (Exception ex)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be converted", ex.Message));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseFillTableWithJsonUrl"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, tableInfoStr);
                        msg.Arguments.SetString(3, jsonGzipUrl);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Identical checks and argument layout to DatabaseFillWithJsonUrlRequest; only the message
        /// name 'DatabaseFillTableWithJsonUrlEncrypt' differs, so any difference in handling lies
        /// in the receiver.
        /// </summary>
        public CefV8Value DatabaseFillWithJsonUrlEncryptRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value tableInfoV8,
            CefV8Value jsonGzipUrlV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (tableInfoV8)
            using (jsonGzipUrlV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var jsonGzipUrl = CefV8ValueHelper.GetStringFromV8Value(jsonGzipUrlV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(jsonGzipUrl))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "jsonGzipUrl can't be empty"));
                    }

                    var tableInfoStr = CefV8ValueHelper.GetStringFromV8Value(tableInfoV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(tableInfoStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<TableInfo>(tableInfoStr);
                    }
                    catch (Exception ex)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be converted", ex.Message));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseFillTableWithJsonUrlEncrypt"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, tableInfoStr);
                        msg.Arguments.SetString(3, jsonGzipUrl);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Batch form: jsonGzipUrls must parse as a JSON array of strings and is forwarded as the
        /// original text at index 3. An empty array '[]' passes both the blank check and the parse,
        /// so a request with no URLs is still sent.
        /// </summary>
        public CefV8Value DatabaseFillWithBatchJsonUrlEncryptRequest(
            CefV8Value targetBrowserIdV8,
            CefV8Value requestIdV8,
            CefV8Value tableInfoV8,
            CefV8Value jsonGzipUrlsV8
            )
        {
            using (targetBrowserIdV8)
            using (requestIdV8)
            using (tableInfoV8)
            using (jsonGzipUrlsV8)
            {
                try
                {
                    var browser = GetCurrentBrowser();
                    var targetBrowserId = CefV8ValueHelper.GetStringFromV8Value(targetBrowserIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(targetBrowserId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "browserId can't be empty"));
                    }

                    var requestId = CefV8ValueHelper.GetStringFromV8Value(requestIdV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(requestId))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "requestId can't be empty"));
                    }

                    var jsonGzipUrls = CefV8ValueHelper.GetStringFromV8Value(jsonGzipUrlsV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(jsonGzipUrls))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "jsonGzipUrls can't be empty"));
                    }

                    var tableInfoStr = CefV8ValueHelper.GetStringFromV8Value(tableInfoV8) ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(tableInfoStr))
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be empty"));
                    }

                    try
                    {
                        JsonConvert.DeserializeObject<TableInfo>(tableInfoStr);
                    }
                    catch (Exception ex)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "tableInfoStr can't be converted", ex.Message));
                    }

                    // This parse runs after the table info parse, so when both payloads are
                    // malformed the table info error is the one returned.
                    try
                    {
                        JsonConvert.DeserializeObject<string[]>(jsonGzipUrls);
                    }
                    catch (Exception ex)
                    {
                        return CefV8Value.CreateString(string.Format("[exception] {0}", "jsonGzipUrlsV8 can't be converted", ex.Message));
                    }

                    using (var msg = CefProcessMessage.Create("DatabaseFillTableWithBatchJsonUrlEncrypt"))
                    {
                        msg.Arguments.SetString(0, targetBrowserId);
                        msg.Arguments.SetString(1, requestId);
                        msg.Arguments.SetString(2, tableInfoStr);
                        msg.Arguments.SetString(3, jsonGzipUrls);

                        var success = browser.SendProcessMessage(CefProcessId.Browser, msg);
                        if (success)
                        {
                            return CefV8Value.CreateString("success");
                        }

                        return CefV8Value.CreateString(string.Format("[exception] {0}", "send message failed"));
                    }
                }
                catch (Exception ex)
                {
                    return CefV8Value.CreateString(string.Format("[exception] {0}", ex));
                }
            }
        }

        /// <summary>
        /// Resolves the browser behind the V8 context entered on the current thread. Each public
        /// method calls it first inside its try, so both failures below surface to the page as
        /// '[exception] System.Exception: ...' text with the stack trace.
        /// </summary>
        private CefBrowser GetCurrentBrowser()
        {
            var context = CefV8Context.GetCurrentContext();
            // GetCurrentContext yields null when no context is entered, as when the method is
            // called outside a V8 callback.
            if (context == null)
            {
                throw new Exception("Can't get CefV8Context");
            }

            var browser = context.GetBrowser();
            // A context whose browser cannot be obtained gets its own message, so the two failures
            // can be told apart in the returned text.
            if (browser == null)
            {
                throw new Exception("Can't get browser");
            }
            return browser;
        }

        /// <summary>
        /// True only when the string is non-blank, parses as InitConfig, has a non-null UserInfo
        /// and at least one MenuSettings entry. Example: UserInfo present with MenuSettings as an
        /// empty array gives Length 0, so false. The JSON literal null parses to a null InitConfig;
        /// reading UserInfo then throws NullReferenceException, which the catch turns into false,
        /// so this method never throws.
        /// </summary>
        private bool CheckInitConfigValid(string initConfigStr)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(initConfigStr))
                {
                    return false;
                }

                var initConfig = JsonConvert.DeserializeObject<InitConfig>(initConfigStr);

                var isUserValid = initConfig.UserInfo != null;
                var isMenuSettingValid = initConfig.MenuSettings != null && initConfig.MenuSettings.Length > 0;

                return isUserValid && isMenuSettingValid;
            }
            catch
            {
                // Every parse or access failure collapses to false and its detail is dropped, so
                // InitAppContent can report only the raw config, not what was wrong with it.
                return false;
            }
        }
    }
}
