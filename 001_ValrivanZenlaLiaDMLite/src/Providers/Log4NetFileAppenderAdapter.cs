using log4net.Appender;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace Valrivan.ZenlaLia.DM_Lite.Providers
{
    /// <summary>
    /// Reads back the tail of the file that a log4net FileAppender writes to.
    /// </summary>
    public class Log4netFileAppenderAdapter
    {
        private readonly FileAppender _fileAppender;

        public Log4netFileAppenderAdapter(FileAppender fileAppender)
        {
            _fileAppender = fileAppender;
        }

        /// <summary>
        /// Returns the last maxRecentLogsLineCount lines of the log joined with the platform
        /// newline. Example: with 100 lines and a maximum of 20, it skips 80 and takes 20. A
        /// maximum of 0 gives an empty string. It returns empty if there is no appender, no file
        /// name or no file on disk.
        /// </summary>
        public string GetRecentLogs(int maxRecentLogsLineCount)
        {
            if (_fileAppender != null && !string.IsNullOrWhiteSpace(_fileAppender.File)
                && File.Exists(_fileAppender.File))
            {
                IList<string> lines = this.ReadAllLines(_fileAppender.File);

                var totalLogsLineCount = lines.Count;
                string recentLogs = string.Empty;
                if (totalLogsLineCount > maxRecentLogsLineCount)
                {
                    var range = lines.Skip(totalLogsLineCount - maxRecentLogsLineCount).Take(maxRecentLogsLineCount);
                    recentLogs = string.Join(System.Environment.NewLine, range);
                }
                else
                {
                    recentLogs = string.Join(System.Environment.NewLine, lines);
                }
                // Whitespace-only lines are removed after the tail is taken, so fewer than the
                // requested number of lines can come back.
                return Regex.Replace(recentLogs, @"^\s+$[\r\n]*", "", RegexOptions.Multiline);
            }
            return string.Empty;
        }

        private IList<string> ReadAllLines(string logName)
        {
            // FileShare.ReadWrite allows the read while the appender still holds the file open for
            // writing.
            using (var fs = new FileStream(logName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var streamReader = new StreamReader(fs, Encoding.UTF8))
            {
                List<string> list = new List<string>();
                while (!streamReader.EndOfStream)
                {
                    list.Add(streamReader.ReadLine());
                }
                return list;
            }
        }

    }
}
