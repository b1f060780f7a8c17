/*
 * Listens on a local named pipe for one JSON IPCMessage per connection and acts on it. The actions
 * are an update prompt, a forced update, a restart or a shutdown. Initialize starts a single
 * long-running loop once. The loop creates a pipe server, waits for a client, reads until the
 * client closes, hands the text to a new task, then creates a fresh server. Parsing runs off the
 * UI thread, and every action is marshalled to the UI thread through DispatcherHelper.
 */
using Valrivan.ZenlaLia.DM_Lite.Models.IPC;
using Valrivan.ZenlaLia.DM_Lite.Providers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace Valrivan.ZenlaLia.DM_Lite.Services
{
    public class PipeService
    {
        #region singleton
        private static readonly PipeService _instance = new PipeService();
        private PipeService() { }
        public static PipeService Instance
        {
            get { return _instance; }
        }
        #endregion

        /// <summary>
        /// Clients must connect to this name on the local machine.
        /// </summary>
        public const string PipeName = "dmlite";

        private readonly LoggerAdapter _logger = new LoggerAdapter(log4net.LogManager.GetLogger(typeof(PipeService)));
        private readonly HttpService _httpService = HttpService.Instance;
        private readonly AppService _appService = AppService.Instance;
        private readonly MemoryCacheService _memoryCacheService = MemoryCacheService.Instance;
        private bool _isInitialized = false;
        private readonly object _syncInit = new object();

        public void Initialize()
        {
            if (_isInitialized) return;

            lock (_syncInit)
            {
                if (_isInitialized) return;
                InitInternal();
            }
        }

        private void InitInternal()
        {
            _logger.LogMethodEnter();
            // LongRunning gives the endless blocking loop its own thread instead of holding a pool
            // thread.
            Task.Factory.StartNew(() => this.Listen(PipeName), TaskCreationOptions.LongRunning);
            _isInitialized = true;
            _logger.LogMethodExit();
        }

        private void Listen(string pipeName)
        {
            _logger.LogMethodEnter();
            // Never exits. An error with one connection is logged and pushed, and the loop builds
            // a new server.
            while (true)
            {
                try
                {
                    // One server per connection, disposed afterwards, so only one client is served
                    // at a time.
                    using (var pipeServer = new NamedPipeServerStream(pipeName))
                    {
                        pipeServer.WaitForConnection();

                        using (var reader = new StreamReader(pipeServer))
                        {
                            // ReadToEnd blocks until the client closes its end. A client that
                            // writes but stays connected holds the listener and blocks all other
                            // clients.
                            var message = reader.ReadToEnd();
                            _logger.Log.InfoFormat("receive message: {0}", message);
                            // Handling runs on its own task so the loop returns to accepting
                            // connections at once.
                            Task.Factory.StartNew(() => this.ResolveIPCMessage(message));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogMethodException(ex);
                    _httpService.PushError(ex, "PipeService.Listen", true);
                }
            }
        }

        private void ResolveIPCMessage(string message)
        {
            try
            {
                _logger.LogMethodEnter();
                // Malformed JSON throws and lands in the catch below, which logs the raw text.
                var ipcMessage = JsonConvert.DeserializeObject<IPCMessage>(message);
                // A client that wrote nothing (an empty or "null" message) asks for nothing.
                if (ipcMessage == null)
                {
                    return;
                }
                // Runs at once if already on the UI thread, otherwise queues the action. An
                // exception inside a queued action is not caught by this try. DispatcherHelper
                // must already be initialised on the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    switch (ipcMessage.MessageType)
                    {
                        case IPCMessageType.None:
                            break;
                        case IPCMessageType.NeedUpdate:
                            {
                                // Once the user turns the update down, later NeedUpdate
                                // messages are ignored until this cache entry is removed.
                                if (true.Equals(_memoryCacheService.ReadSetting(MemoryCacheService.IgnoreUpdateKey))) return;
                                // Yes restarts now. No stores true under IgnoreUpdateKey, which
                                // the check above compares with true.Equals, so only a boxed true
                                // counts.
                                if (MessageBoxResult.Yes == MessageBox.Show(Application.Current.MainWindow, "检查到有新版本，您想现在应用更新么？", "检查更新", MessageBoxButton.YesNo, MessageBoxImage.Question))
                                {
                                    _appService.RestartApp();
                                }
                                else
                                {
                                    _memoryCacheService.AddUpdateSetting(MemoryCacheService.IgnoreUpdateKey, true);
                                }
                                break;
                            }
                        case IPCMessageType.RestartApp:
                            _appService.RestartApp();
                            break;
                        case IPCMessageType.ForceUpdate:
                            {
                                // An OK-only box returns OK even when closed with its close
                                // button, so any dismissal restarts the app.
                                if (MessageBoxResult.OK == MessageBox.Show(Application.Current.MainWindow, "检查到您版本过低，请更新。", "检查更新", MessageBoxButton.OK, MessageBoxImage.Warning))
                                {
                                    _appService.RestartApp();
                                }
                                break;
                            }
                        case IPCMessageType.CloseApp:
                            {
                                _appService.ShutdownApp();
                                break;
                            }
                        // Unknown message types are ignored.
                        default:
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Log.ErrorFormat("cannot resolve message: {0}", message);
                _logger.LogMethodException(ex);
                _httpService.PushError(ex, "PipeService.ResolveMessage", true);
            }
            finally
            {
                _logger.LogMethodExit();
            }
        }
    }
}
