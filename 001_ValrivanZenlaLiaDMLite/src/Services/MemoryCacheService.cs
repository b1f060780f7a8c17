/*
 * Holds process-wide settings in one thread-safe dictionary behind a singleton, shared by the
 * other services. The constants are the agreed key names. For example, the event log reads the
 * product name, environment, mac and platform, and the pipe service stores the ignore-update flag.
 * Values are untyped, so readers cast or ToString them and supply their own default when a key is
 * absent.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class MemoryCacheService
    {
        private MemoryCacheService() { }

        private static MemoryCacheService _instance = new MemoryCacheService();

        public static MemoryCacheService Instance
        {
            get
            {
                return _instance;
            }
        }

        private readonly Providers.LoggerAdapter _logger = new Providers.LoggerAdapter(log4net.LogManager.GetLogger(typeof(MemoryCacheService)));
        /// <summary>
        /// Keys use the default string comparer and so are case-sensitive: "mac" and "Mac" are
        /// different entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _settings = new ConcurrentDictionary<string, object>();

        public const string ProductNameKey = "productName";
        public const string RootUpdaterKey = "rootUpdater";
        public const string RootLauncherKey = "rootLauncher";
        public const string HideUpdateKey = "hideUpdate";
        public const string CheckUpateInterval = "checkUpateInterval";
        public const string EnviromentKey = "environment";
        public const string MacKey = "mac";
        public const string VersionKey = "version";
        public const string PlatformKey = "platform";
        public const string ErrorUserKey = "errorUser";
        public const string ErrorPwdKey = "errorPwd";
        public const string SecureStringHelperKey = "secureStringHelper";
        public const string Log4netAppenderKey = "Log4netAppenderKey";
        public const string IndexUrlKey = "indexUrl";
        public const string HelpUrlKey = "helpUrl";
        public const string FeedbackUrlKey = "feedbackUrl";
        public const string AboutUsUrlKey = "aboutUsUrl";
        public const string IgnoreUpdateKey = "ignoreUpdate";
        public const string UpdaterProcessKey = "updaterProcess";

        /// <summary>
        /// Returns the live dictionary, not a copy. Enumerating it while others write does not
        /// throw, but may or may not show those writes.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> ReadAllSettings()
        {
            return _settings;
        }

        /// <summary>
        /// A missing key and a key stored with a null value both return null, so callers cannot
        /// tell them apart.
        /// </summary>
        public object ReadSetting(string key)
        {
            // One step, so a remove on another thread can't come between a check and the read.
            object value;
            if(!_settings.TryGetValue(key, out value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Last write wins: the update delegate ignores the old value and stores the new one.
        /// </summary>
        public void AddUpdateSetting(string key, object value)
        {
            _settings.AddOrUpdate(key, value, (k, ov) =>
            {
                return value;
            });
        }

        /// <summary>
        /// Each pair is stored separately, so other threads may see some of the batch before the
        /// rest.
        /// </summary>
        public void AddUpdateSettings(IEnumerable<KeyValuePair<string, object>> settings)
        {
            foreach (var kv in settings)
            {
                AddUpdateSetting(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Returns false when the key was not present.
        /// </summary>
        public bool RemoveSetting(string key)
        {
            object result; 
            return _settings.TryRemove(key, out result);
        }

        public void ClearSettings()
        {
            _settings.Clear();
        }
    }
}
