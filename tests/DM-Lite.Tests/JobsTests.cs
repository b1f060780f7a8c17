/*
 * Drives the app's services and view models directly, with real child processes, sockets, a named
 * pipe and log4net appenders, and watches what they produce. Most of the work runs asynchronously,
 * so each test polls with WaitFor under a time limit. LogCapture attaches an in-memory appender to
 * the root logger for the pipe test. Secure and SendToPipe build the inputs. Every test undoes
 * what it sets up (processes, listeners, messenger registrations, temporary files) in finally or
 * using blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Models.Messages;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.ViewModels;
using Xunit;

namespace DMLite.Tests
{
    /// <summary>
    /// The app's remaining jobs through its own classes: error reporting to the stand-in error-log
    /// server, autorun through the stand-in launcher, the updater pipe, the proxy test, the theme,
    /// packaging the logs and the tray's pending messages. Their windows need WPF, which Mono can't
    /// load, so they are not run here.
    /// </summary>
    [Collection("app")]
    public class JobsTests
    {
        [Fact]
        public void PushErrorIsPublishedToTheErrorLogServer()
        {
            // HttpService reads the tests' App.config apiBaseUrl, http://127.0.0.1:5080.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "DM-Lite.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            // Takes the most recently written ErrorLogServer.exe from any build folder under bin,
            // so a stale build in another configuration is not picked.
            var exe = Directory.GetFiles(Path.Combine(dir, "stubs", "ErrorLogServer", "bin"), "ErrorLogServer.exe", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
            var output = Path.GetTempFileName();
            // Kept as a lambda so the same server can be started again on port 5080 after being
            // killed. Its standard output is redirected so the test can read the readiness line.
            Func<Process> start = () => Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" 5080 \"{1}\"", exe, output)) { UseShellExecute = false, RedirectStandardOutput = true });
            var server = start();
            try
            {
                // Blocks until the server prints its first line, so the error is not sent before
                // the server listens.
                Assert.StartsWith("listening", server.StandardOutput.ReadLine());
                // Logs in with what the start cached from the hidden settings (EntryPoint.CachePcInfo).
                var message = "jobs test error " + Guid.NewGuid();
                HttpService.Instance.PushError(new InvalidOperationException(message), "jobs test description", true);
                // The 10 s error timer logs in and publishes.
                ErrorLogDTO dto = null;
                // Re-reads the output file every 100 ms for up to 25 s, parsing each line as an
                // ErrorLogDTO. It matches on the GUID-bearing message so that entries left by
                // other runs cannot satisfy it.
                Assert.True(WaitFor(() => (dto = File.ReadAllLines(output).Select(x => JsonConvert.DeserializeObject<ErrorLogDTO>(x)).FirstOrDefault(x => x.ExceptionMsg == message)) != null, 25), "the error did not reach the server");
                Assert.Equal("DM-Lite_test", dto.ProductName);
                Assert.Equal("jobs test description", dto.Description);
                Assert.Equal(typeof(InvalidOperationException).FullName, dto.ExceptionType);
                // A restarted server knows no token: the refused error is not taken as published.
                server.Kill();
                server.WaitForExit();
                server = start();
                Assert.StartsWith("listening", server.StandardOutput.ReadLine());
                // PublishErrorLog is called directly with the DTO that was accepted before, so the
                // only difference from the earlier run is the restarted server.
                Assert.ThrowsAny<Exception>(() => HttpService.Instance.PublishErrorLog(dto));
            }
            finally
            {
                // This kills whichever server instance is current, the first one or the restarted
                // one.
                server.Kill();
                File.Delete(output);
            }
        }

        [Fact]
        public void AutorunIsSetCheckedAndDeletedThroughTheLauncher()
        {
            // The launcher (rootLauncher) records the Run key's entry where BasicSettingsWindow reads it.
            var autoRunFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DM-Lite", "autoRun.txt");
            AppService.Instance.SetMeAutoStart(true, true);
            Assert.True(bool.Parse(File.ReadAllText(autoRunFile)));
            // Deleting the file forces CheckAutoRun to write it again, so the next check proves
            // the entry was read back rather than left over.
            File.Delete(autoRunFile);
            AppService.Instance.CheckAutoRun();
            // The check finishes asynchronously, so the file is polled for up to 15 s until it
            // exists with the text "True".
            Assert.True(WaitFor(() => File.Exists(autoRunFile) && File.ReadAllText(autoRunFile) == "True", 15), "the check did not find the entry");
            AppService.Instance.SetMeAutoStart(false, true);
            Assert.False(bool.Parse(File.ReadAllText(autoRunFile)));
        }

        [Fact]
        public void UpdaterPipeLogsAndReportsAMalformedMessageAndServesTheNext()
        {
            using (var log = new LogCapture())
            {
                // Counts the PipeService exit lines for ResolveIPCMessage, one for each message
                // handled. The first two messages bring it to 2 and the empty one brings it to 3.
                Func<int> resolved = () => log.Events().Count(e => e.LoggerName == typeof(PipeService).FullName && e.RenderedMessage.EndsWith("PipeService.ResolveIPCMessage") && e.RenderedMessage.StartsWith("Exiting"));
                SendToPipe("not json");
                Assert.True(WaitFor(() => log.Has("receive message: not json"), 15));
                SendToPipe("{\"messagetype\":0}");
                Assert.True(WaitFor(() => resolved() == 2, 15));
                var events = log.Events();
                // The malformed message: logged with its Json exception, then reported, on its thread.
                var bad = events.FindIndex(e => e.RenderedMessage == "cannot resolve message: not json");
                Assert.True(bad >= 0);
                var thread = events[bad].ThreadName;
                var after = events.Skip(bad + 1).Where(e => e.ThreadName == thread).ToList();
                Assert.Contains("Newtonsoft.Json.JsonReaderException", after.First(e => e.RenderedMessage.StartsWith("Exception ")).RenderedMessage);
                Assert.Contains(after, e => e.RenderedMessage == "Entering Valrivan.ZenlaLia.DM_Lite.Services.HttpService.PushError");
                // The next one is read and its JSON parses: the only Json exception is the first one's.
                Assert.Contains(events, e => e.RenderedMessage == "receive message: {\"messagetype\":0}");
                // Exactly one PipeService event mentions a Newtonsoft.Json type, which shows that
                // the second message parsed without an exception.
                Assert.Single(events, e => e.LoggerName == typeof(PipeService).FullName && e.RenderedMessage.Contains("Newtonsoft.Json."));
                // A client that writes nothing asks for nothing: no message is acted on, no error.
                SendToPipe("");
                Assert.True(WaitFor(() => resolved() == 3, 15));
                // Reaching 3 shows the empty message was handled, and the missing empty-text error
                // line shows it was not treated as malformed.
                Assert.DoesNotContain(log.Events(), e => e.RenderedMessage == "cannot resolve message: ");
            }
        }

        [Fact]
        public void ProxyTestGoesThroughTheProxyAndReportsARefusedOne()
        {
            // Cleared so that neither spelling of the variable can exempt the loopback address
            // from the proxy.
            foreach (var name in new[] { "no_proxy", "NO_PROXY" }) Environment.SetEnvironmentVariable(name, null);
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint when
            // the proxy settings are built.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var head = new List<string>();
            var proxy = new Thread(() =>
            {
                // A one-request HTTP proxy: records the request head and answers 200 itself.
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // Reads request header lines until the blank line that ends the head, or until
                    // the stream ends.
                    for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine()) head.Add(line);
                    // Content-Length 2 matches the two-byte body "ok", and Connection: close lets
                    // the client finish once the socket closes.
                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
                    stream.Write(answer, 0, answer.Length);
                }
            }) { IsBackground = true };
            proxy.Start();
            var vm = new ProxySettingsViewModel();
            try
            {
                vm.ProxyInfo = new ProxyInfo { ProxyType = ProxyType.Http, Address = "127.0.0.1", Port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port, UserName = "user", Password = Secure("pw") };
                vm.TestCommand.Execute(null);
                // TestCommand completes asynchronously, so the test waits until a result is set
                // and the view model is no longer busy.
                Assert.True(WaitFor(() => vm.TestResult != null && !vm.IsBusy, 15));
                Assert.Equal("链接成功", vm.TestResult);
                // Joining the thread guarantees it has finished adding to head before head is
                // read.
                Assert.True(proxy.Join(1000));
                // The request line carries the absolute URL, which is the form a client sends to
                // an HTTP proxy.
                Assert.Equal("GET http://www.baidu.com/ HTTP/1.1", head[0]);
                // Compares against the exact Basic header string the test expects for the
                // credentials set above.
                Assert.Contains("Proxy-Authorization: Basic dXNlcjpwdw==", head);
            }
            finally
            {
                // Stopping the listener frees the port, so the second test finds nothing listening
                // there.
                listener.Stop();
            }
            // The same port, now closed: the proxy refuses the connection.
            vm.ProxyInfo = new ProxyInfo { ProxyType = ProxyType.Http, Address = "127.0.0.1", Port = vm.ProxyInfo.Port };
            vm.TestCommand.Execute(null);
            // TestResult still holds the earlier success text, so waiting for a non-null result
            // would pass at once. The wait instead lasts until the text changes.
            Assert.True(WaitFor(() => vm.TestResult != "链接成功" && !vm.IsBusy, 15));
            Assert.Equal("链接失败", vm.TestResult);
        }

        [Fact]
        public void ThemeChangeReachesTheAppAndThePages()
        {
            var vm = new BasicSettingsViewModel();
            // A private recipient lets Unregister remove exactly these two registrations and
            // nothing else on Messenger.Default.
            var recipient = new object();
            var themes = new List<ThemeChangedMessage>();
            var scripts = new List<ExecBrowserJsMessage>();
            Messenger.Default.Register<ThemeChangedMessage>(recipient, themes.Add);
            Messenger.Default.Register<ExecBrowserJsMessage>(recipient, scripts.Add);
            try
            {
                vm.ThemeChangedCommand.Execute(1);
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
            // The lists are checked after Unregister, so this relies on Execute sending both
            // messages before it returns.
            Assert.Equal(1, Assert.Single(themes).ThemeType);
            // The theme number is passed Base64-encoded from its UTF-8 text. For example, "1"
            // encodes to "MQ==", so the expected call is Shell_ThemeChanged('MQ==') for browser
            // "all".
            Assert.Equal("Shell_ThemeChanged('" + Convert.ToBase64String(Encoding.UTF8.GetBytes("1")) + "')", Assert.Single(scripts, m => m.BrowserId == "all").ExecJsFunc);
        }

        [Fact]
        public void PackageLogZipsTheLogFileAndTheSettingsFile()
        {
            // Writing a line first ensures the log file exists and is non-empty, which the
            // entry-length check below needs.
            LogManager.GetLogger(typeof(JobsTests)).Info("before packaging the logs");
            LocalStorageService.Instance.SaveSettings();
            var appenderName = (string)MemoryCacheService.Instance.ReadSetting(MemoryCacheService.Log4netAppenderKey);
            // Finds the root FileAppender whose name is cached in the settings. Single throws if
            // there is none or more than one.
            var logFile = ((Hierarchy)LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().Single(x => x.Name == appenderName).File;
            var settingsFile = LocalStorageService.Instance.SettingFilePath;
            Assert.True(File.Exists(logFile) && File.Exists(settingsFile));
            var zip = Path.Combine(Path.GetTempPath(), "dmlite-logs-" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                PackageLogService.Instance.PackageLog(zip);
                using (var archive = new ZipArchive(File.OpenRead(zip)))
                {
                    // Archive entries carry a prefix ending in "_" before the original file name,
                    // so entries are matched by that suffix.
                    Assert.Contains(archive.Entries, e => e.FullName.EndsWith("_" + Path.GetFileName(logFile)) && e.Length > 0);
                    var settings = archive.Entries.Single(e => e.FullName.EndsWith("_" + Path.GetFileName(settingsFile)));
                    using (var reader = new StreamReader(settings.Open()))
                    {
                        // The archived settings must equal the file's current text, which
                        // SaveSettings has just written.
                        Assert.Equal(File.ReadAllText(settingsFile), reader.ReadToEnd());
                    }
                }
            }
            finally
            {
                File.Delete(zip);
            }
        }

        [Fact]
        public void TrayMessagesOfOneGroupMergeAndRemoveClearsThem()
        {
            var vm = new NotifyIconViewModel();
            try
            {
                // Sent on the UI thread, as the app's messages reach the tray there (Mono's
                // Dispatcher lacks the BeginInvoke overload DispatcherHelper uses from other threads).
                AppFixture.OnUi(() =>
                {
                    // Two messages with the same browser "main" and group "g1" merge into one
                    // group whose id is "main_g1" and whose count is 2.
                    Messenger.Default.Send(new AddTrayMessageMessage("main", "r1", "g1", "group", "first", null, null));
                    Messenger.Default.Send(new AddTrayMessageMessage("main", "r2", "g1", "group", "second", null, null));
                    var group = vm.PendingTrayMessageGroups.Single();
                    Assert.Equal("main_g1", group.BrowserGroupId);
                    Assert.Equal(2, group.StatCount);
                    Messenger.Default.Send(new RemoveTrayMessageMessage("main", "g1"));
                    Assert.Empty(vm.PendingTrayMessageGroups);
                });
            }
            finally
            {
                // Cleanup runs even when an assertion inside OnUi fails.
                vm.Cleanup();
            }
        }

        private static SecureString Secure(string text)
        {
            var result = new SecureString();
            foreach (var c in text) result.AppendChar(c);
            // Made read-only before it is handed to ProxyInfo.
            result.MakeReadOnly();
            return result;
        }

        /// <summary>
        /// Polls every 100 ms and returns true as soon as the condition holds. The condition is
        /// checked before the time limit, so a limit of 15 allows roughly 150 checks.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private static void SendToPipe(string message)
        {
            // Write-only client for the app's pipe. Disposing it closes the connection, which is
            // the only end-of-message signal, so an empty message just connects and closes.
            using (var pipe = new NamedPipeClientStream(".", PipeService.PipeName, PipeDirection.Out))
            {
                // Waits up to 10000 ms for the server end of the pipe and throws if it is not
                // there.
                pipe.Connect(10000);
                var bytes = Encoding.UTF8.GetBytes(message);
                pipe.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Log events of every logger while it lives (a MemoryAppender on the root logger).
        /// </summary>
        private sealed class LogCapture : IDisposable
        {
            private readonly MemoryAppender _memory = new MemoryAppender();
            private readonly Logger _root = ((Hierarchy)LogManager.GetRepository()).Root;

            public LogCapture() { _root.AddAppender(_memory); }

            /// <summary>
            /// Returns a copy of the events, so callers can index and search it while logging
            /// continues.
            /// </summary>
            public List<LoggingEvent> Events() { return _memory.GetEvents().ToList(); }

            public bool Has(string message) { return Events().Any(e => e.RenderedMessage == message); }

            /// <summary>
            /// Detaching the appender keeps later tests from filling it.
            /// </summary>
            public void Dispose() { _root.RemoveAppender(_memory); }
        }
    }
}
