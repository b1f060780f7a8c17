/*
 * Builds JavaScript call expressions as strings, one method per "Shell_" function plus a generic
 * builder. Each argument is turned into text, UTF-8 encoded, Base64 encoded and wrapped in single
 * quotes. Since Base64 has no quote characters, argument content cannot break the quoting. Object
 * arguments are serialised to JSON first, so the receiving side must decode Base64 and then parse
 * JSON. The singleton holds no state.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class JsFuncGeneratorService
    {
        private static readonly JsFuncGeneratorService _instance = new JsFuncGeneratorService();

        private JsFuncGeneratorService() { }

        public static JsFuncGeneratorService Instance
        {
            get { return JsFuncGeneratorService._instance; }
        }
        
        /// <summary>
        /// The message list becomes a JSON array before encoding. An empty list gives "[]".
        /// </summary>
        public string FlashTrayResponse(string browserId, string groupId, IEnumerable<AddTrayMessageMessage> messages)
        {
            var browserIdBase64 = this.ToBase64String(browserId);
            var groupIdBase64 = this.ToBase64String(groupId);
            var messagesStr = JsonConvert.SerializeObject(messages);
            var messagesBase64 = this.ToBase64String(messagesStr);
            var jsFunc = string.Format("Shell_FlashTrayResponse('{0}', '{1}', '{2}')", browserIdBase64, groupIdBase64, messagesBase64);
            return jsFunc;
        }

        /// <summary>
        /// responseCode goes through the int overload, so 200 becomes "200" and then "MjAw".
        /// </summary>
        public string LocalHttpResponse(string requestId, string error, int responseCode, string result)
        {
            var requestIdBase64 = this.ToBase64String(requestId);
            var errorBase64 = this.ToBase64String(error);
            var responseCodeBase64 = this.ToBase64String(responseCode);
            var resultBase64 = this.ToBase64String(result);
            var jsFunc = string.Format("Shell_LocalHttpResponse('{0}', '{1}', '{2}', '{3}')", requestIdBase64, errorBase64, responseCodeBase64, resultBase64);
            return jsFunc;
        }

        /// <summary>
        /// Only requestId is encoded here. The image and thumbnail are placed as given, so they
        /// must already be quote-free text.
        /// </summary>
        public string ScreenCaptureResponse(string requestId, string base64Image, string base64Thumb)
        {
            var requestIdBase64 = this.ToBase64String(requestId);
            var jsFunc = string.Format("Shell_ScreenCaptureResponse('{0}','{1}', '{2}')", requestIdBase64, base64Image, base64Thumb);
            return jsFunc;
        }

        public string BalloonResponse(string requestId, string action, string data)
        {
            var requestIdBase64 = this.ToBase64String(requestId);
            var actionBase64 = this.ToBase64String(action);
            var dataBase64 = this.ToBase64String(data);
            var jsFunc = string.Format("Shell_BalloonResponse('{0}', '{1}', '{2}')", requestIdBase64, actionBase64, dataBase64);
            return jsFunc;
        }

        public string GetBrowserListResponse(string requestId, string browserListStr)
        {
            var requestIdBase64 = this.ToBase64String(requestId);
            var browserListBase64 = this.ToBase64String(browserListStr);
            var jsFunc = string.Format("Shell_GetBrowserListResponse('{0}', '{1}')", requestIdBase64, browserListBase64);
            return jsFunc;
        }

        /// <summary>
        /// bool.ToString gives "True" or "False" with a capital letter, which is what the page
        /// receives after decoding.
        /// </summary>
        public string GetWindowActiveResponse(string requestId, bool isActive)
        {
            var requestIdBase64 = this.ToBase64String(requestId);
            var isActiveBase64 = this.ToBase64String(isActive.ToString());
            var jsFunc = string.Format("Shell_GetWindowActiveResponse('{0}', '{1}')", requestIdBase64, isActiveBase64);
            return jsFunc;
        }

        /// <summary>
        /// The enum name is sent, for example "Maximized" or "Minimized".
        /// </summary>
        public string GetNotifyWindowState(string browserId, WindowState state)
        {
            var browserIdBase64 = this.ToBase64String(browserId);
            var stateBase64 = this.ToBase64String(state.ToString());
            var jsFunc = string.Format("Shell_NotifyWindowState('{0}', '{1}')", browserIdBase64, stateBase64);
            return jsFunc;
        }

        public string GetNotifyWindowActived(string browserId)
        {
            var browserIdBase64 = this.ToBase64String(browserId);
            var jsFunc = string.Format("Shell_NotifyWindowActived('{0}')", browserIdBase64);
            return jsFunc;
        }

        public string GetThemeChanged(int themeType)
        {
            var themeBase64 = this.ToBase64String(themeType);
            var jsFunc = string.Format("Shell_ThemeChanged('{0}')", themeBase64);
            return jsFunc;
        }

        public string GetBrowserActiveChanged(bool active)
        {
            var activeBase64 = this.ToBase64String(active.ToString());
            var jsFunc = string.Format("Shell_ActiveChanged('{0}')", activeBase64);
            return jsFunc;
        }

        /// <summary>
        /// The response object is sent as JSON inside Base64, the same scheme as FlashTrayResponse.
        /// </summary>
        public string GetDatabaseResponse(string requestId, DatabaseResponse databaseResponse)
        {
            var requestIdBase64 = this.ToBase64String(requestId);
            var databaseResponseStr = JsonConvert.SerializeObject(databaseResponse);
            var databaseResponseBase64 = this.ToBase64String(databaseResponseStr);
            var jsFunc = string.Format("Shell_DatabaseResponse('{0}','{1}')", requestIdBase64, databaseResponseBase64);
            return jsFunc;
        }

        public string GetSetTabActive(bool isActive)
        {
            var activeBase64 = this.ToBase64String(isActive.ToString());
            var jsFunc = string.Format("Shell_SetTabActive('{0}')", activeBase64);
            return jsFunc;
        }

        /// <summary>
        /// funcName is inserted as given. Null arguments become empty strings and so appear as ''.
        /// No arguments gives "f()", and ("f", ["a"]) gives "f('YQ==')".
        /// </summary>
        public string GetJsFunc(string funcName, IEnumerable<string> args)
        {
            var argsArray = args.Select(x => string.Format("'{0}'", ToBase64String(x ?? string.Empty)));
            var argsStr = string.Join(",", argsArray);
            var jsFunc = string.Format("{0}({1})", funcName, argsStr);
            return jsFunc;
        }

        #region private methods

        /// <summary>
        /// ToString uses the current culture. For int that only affects the minus sign, but the
        /// double overload below may write 1.5 as "1,5".
        /// </summary>
        private string ToBase64String(int data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data.ToString()));
        }

        private string ToBase64String(double data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data.ToString()));
        }

        /// <summary>
        /// Null is sent as an empty string, so the page cannot tell null from "".
        /// </summary>
        private string ToBase64String(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        #endregion
    }
}
