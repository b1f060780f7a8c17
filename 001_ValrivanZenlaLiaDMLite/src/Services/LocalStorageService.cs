using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Valrivan.ZenlaLia.DM_Lite.Providers;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    /// <summary>
    /// String key/value settings kept in memory and written as one JSON file under the roaming
    /// AppData folder; every access takes the same lock, so any thread may use it.
    /// </summary>
    public class LocalStorageService
    {
        #region singleton
        private static readonly LocalStorageService _instance = new LocalStorageService();
        private LocalStorageService() { }
        public static LocalStorageService Instance
        {
            get { return _instance; }
        }
        #endregion

        private static readonly string _fileDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DM-Lite");

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(LocalStorageService)));
        private readonly object _sync = new object();
        private Dictionary<string, string> _settings = new Dictionary<string, string>();

        public string SettingFilePath
        {
            get { return Path.Combine(_fileDir, "localStorage.json"); }
        }

        /// <summary>
        /// Loads the file; a missing or unreadable file starts an empty store.
        /// </summary>
        public void Initialize()
        {
            try
            {
                _logger.LogMethodEnter();
                lock (_sync)
                {
                    _settings = new Dictionary<string, string>();
                    if (File.Exists(SettingFilePath))
                    {
                        _settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingFilePath, Encoding.UTF8))
                            ?? new Dictionary<string, string>();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        /// <summary>
        /// Returns null for a key that was never set.
        /// </summary>
        public string ReadSetting(string key)
        {
            lock (_sync)
            {
                string value;
                return _settings.TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>
        /// Changes the store in memory only; SaveSettings writes it.
        /// </summary>
        public void AddUpdateSetting(string key, string value)
        {
            lock (_sync)
            {
                _settings[key] = value;
            }
        }

        public void SaveSettings()
        {
            try
            {
                _logger.LogMethodEnter();
                lock (_sync)
                {
                    Directory.CreateDirectory(_fileDir);
                    File.WriteAllText(SettingFilePath, JsonConvert.SerializeObject(_settings), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }
}
