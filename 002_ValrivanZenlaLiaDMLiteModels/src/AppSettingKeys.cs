/*
 * String keys for reading application settings, each a camelCase text naming one setting for
 * updates, tray, logging, URLs or error reporting. The member Evironment maps to the text
 * "environment".
 */
namespace Valrivan.ZenlaLia.DM_Lite.Models
{
    public class AppSettingKeys
    {
        public const string ProductName = "productName";

        public const string RootUpdater = "rootUpdater";

        public const string RootLauncher = "rootLauncher";

        public const string CheckUpdateInterval = "checkUpdateInterval";

        public const string HideUpdate = "hideUpdate";

        public const string TrayMaxMessageCount = "trayMaxMessageCount";

        public const string Evironment = "environment";

        public const string LogFileAppender = "logFileAppender";

        /// <summary>
        /// The keys from IndexUrl to FeedbackUrl only name settings; the URLs live wherever the
        /// settings are stored.
        /// </summary>
        public const string IndexUrl = "indexUrl";

        public const string AboutUsUrl = "aboutUsUrl";

        public const string HelpUrl = "helpUrl";

        public const string ApiBaseUrl = "apiBaseUrl";

        public const string FeedbackUrl = "feedbackUrl";

        public const string ErrorReporter = "errorReporter";

        public const string ErrorToken = "errorToken";

        public const string Entropy = "entropy";
    }
}
