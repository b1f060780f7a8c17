/*
 * Names for messages passed between the embedded browser's processes. Each constant equals its own
 * member name, so the text sent is the identifier read. The names fall into four groups: browser
 * and window control, tray and request handling, app lifecycle, and database calls.
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public class CefProcessMessageNames
    {
        /// <summary>
        /// Browser and window control: opening, resizing, tabs, logging, error push, script
        /// execution, flashing, activating, closing and refreshing.
        /// </summary>
        public const string OpenBrowser = "OpenBrowser";

        public const string ResizeBrowserWindow = "ResizeBrowserWindow";

        public const string OpenTab = "OpenTab";

        public const string BrowserLog = "BrowserLog";

        public const string BrowserPushError = "BrowserPushError";

        public const string ExecBrowserFunc = "ExecBrowserFunc";

        public const string FlashWindow = "FlashWindow";

        public const string ActiveWindow = "ActiveWindow";

        public const string CloseWindow = "CloseWindow";

        public const string CloseCurrentBrowser = "CloseCurrentBrowser";

        public const string RefreshBrowser = "RefreshBrowser";

        /// <summary>
        /// From here to CopyToClipboard: tray entries, local HTTP, screen capture, balloons,
        /// browser and window queries, and clipboard copy.
        /// </summary>
        public const string RemoveTrayMessage = "RemoveTrayMessage";

        public const string AddTrayMessageRequest = "AddTrayMessageRequest";

        public const string LocalHttpRequest = "LocalHttpRequest";

        public const string ScreenCaptureRequest = "ScreenCaptureRequest";

        public const string BalloonRequest = "BalloonRequest";

        public const string GetBrowserListRequest = "GetBrowserListRequest";

        public const string GetWindowActiveRequest = "GetWindowActiveRequest";

        public const string CopyToClipboard = "CopyToClipboard";

        /// <summary>
        /// App lifecycle: content setup, restart, shutdown and logout.
        /// </summary>
        public const string InitAppContent = "InitAppContent";

        public const string InitAppSingleContent = "InitAppSingleContent";

        public const string RestartApp = "RestartApp";

        public const string ShutdownApp = "ShutdownApp";

        public const string LogoutApp = "LogoutApp";

        /// <summary>
        /// The ten database names from here down have the same string values as the same-named
        /// constants in LocalHttpRequestActions, so a value from one class compares equal to its
        /// match in the other. A text change must be made in both classes to keep them equal.
        /// </summary>
        public const string DatabaseQueryJson = "DatabaseQueryJson";

        public const string DatabaseQueryJsons = "DatabaseQueryJsons";

        public const string DatabaseExecuteNonQuery = "DatabaseExecuteNonQuery";

        public const string DatabaseExecuteScalar = "DatabaseExecuteScalar";

        public const string DatabaseExecuteDML = "DatabaseExecuteDML";

        public const string DatabaseCreateTableIfNotExists = "DatabaseCreateTableIfNotExists";

        public const string DatabaseFillTableWithJson = "DatabaseFillTableWithJson";

        public const string DatabaseFillTableWithJsonUrl = "DatabaseFillTableWithJsonUrl";

        public const string DatabaseFillTableWithJsonUrlEncrypt = "DatabaseFillTableWithJsonUrlEncrypt";
        public const string DatabaseFillTableWithBatchJsonUrlEncrypt = "DatabaseFillTableWithBatchJsonUrlEncrypt";
    }
}
