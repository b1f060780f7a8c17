/*
 * Zips the log4net log file and the local settings file into one archive at a given path. Both
 * paths are chosen once, when the singleton is created, and each is kept only if it exists at that
 * moment. The log file is found through the cached appender name, defaulting to
 * "RollingLogFileAppender". PackageLog copies the chosen files to the temp folder with a timestamp
 * prefix and zips the copies. It then deletes the copies whether or not zipping succeeded.
 */
using System;
using System.Collections.Generic;
using log4net.Appender;
using Valrivan.ZenlaLia.Utils.Helpers;
using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class PackageLogService
    {
        /// <summary>
        /// Field initializers run before this body, so the services and _packageFilePaths are
        /// already set. The appender name is read when the type is first used, so a value cached
        /// later has no effect.
        /// </summary>
        private PackageLogService() 
        {
            _logger.LogMethodEnter();
            var logAppender = (_memoryCacheService.ReadSetting(MemoryCacheService.Log4netAppenderKey) ?? "RollingLogFileAppender").ToString();
            // Only appenders on the root logger are searched, and names are compared ignoring
            // case.
            var fileAppender = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders
                .OfType<FileAppender>()
                .FirstOrDefault(x => logAppender.Equals(x.Name, StringComparison.OrdinalIgnoreCase));
            if (fileAppender != null && File.Exists(fileAppender.File))
            {
                _packageFilePaths.Add(fileAppender.File);
            }
            else
            {
                _logger.Log.Warn("can't find log file");
            }

            if (File.Exists(_localStorageService.SettingFilePath))
            {
                _packageFilePaths.Add(_localStorageService.SettingFilePath);
            }
            else
            {
                _logger.Log.Warn("can't find user setting file");
            }
            _logger.LogMethodExit();
        }

        private static PackageLogService _instance = new PackageLogService();

        public static PackageLogService Instance
        {
            get
            {
                return _instance;
            }
        }

        private readonly MemoryCacheService _memoryCacheService = MemoryCacheService.Instance;
        private readonly LocalStorageService _localStorageService = LocalStorageService.Instance;
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly Providers.LoggerAdapter _logger = new Providers.LoggerAdapter(log4net.LogManager.GetLogger(typeof(PackageLogService)));
        private readonly List<string> _packageFilePaths = new List<string>();

        public void PackageLog(string zipFilePath)
        {
            _logger.LogMethodEnter();
            // The copies, not the originals, go into the archive, and the finally block removes
            // them even if ZipFiles throws.
            var tmpFilePaths = this.CopyFilesToTmp(_packageFilePaths);
            try
            {
                IOHelper.ZipFiles(zipFilePath, CompressionOption.Normal, tmpFilePaths.ToArray());
            }
            finally
            {
                this.RemoveTmpFiles(tmpFilePaths);
            }
            _logger.LogMethodExit();
        }

        private IEnumerable<string> CopyFilesToTmp(IEnumerable<string> packageFilePaths)
        {
            try
            {
                _logger.LogMethodEnter();
                var tmpPath = Path.GetTempPath();
                _logger.Log.InfoFormat("tmpPath: {0}", tmpPath);
                var result = new List<string>();
                foreach (var path in _packageFilePaths)
                {
                    var fileName = Path.GetFileName(path);
                    // The prefix is to the second, so app.log becomes yyyyMMddHHmmss_app.log.
                    var tmpFileName = string.Format("{0}_{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), fileName);
                    var tmpFilePath = Path.Combine(tmpPath, tmpFileName);
                    // Copy without overwrite throws if a file of that name already exists in the
                    // temp folder.
                    File.Copy(path, tmpFilePath);
                    _logger.Log.InfoFormat("copy '{0}' to '{1}'", path, tmpFilePath);
                    result.Add(tmpFilePath);
                }
                return result;
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }

        private void RemoveTmpFiles(IEnumerable<string> tmpFilePaths)
        {
            try
            {
                _logger.LogMethodEnter();
                foreach (var tmpFilePath in tmpFilePaths)
                {
                    // Missing copies are skipped. A failed delete stops the loop and is logged and
                    // pushed, not rethrown, so an exception from zipping still reaches the caller.
                    if (File.Exists(tmpFilePath))
                    {
                        File.Delete(tmpFilePath);
                        _logger.Log.InfoFormat("remove '{0}' success", tmpFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "RemoveTmpFiles", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }
}
