using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Valrivan.ZenlaLia.DM_Lite;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Models.DTO;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Valrivan.ZenlaLia.DM_Lite.Views;
using Xunit;

// The services are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DMLite.Tests
{
    /// <summary>
    /// Starts the app once for every test class in the "app" collection, as EntryPoint does before
    /// its splash: log4net, the app settings cached by LogAppInfo, then SplashService with a
    /// recording splash. AppData (XDG_CONFIG_HOME under Mono) and the home of the launcher's
    /// registry (HOME, for Mono's ~/.mono/registry) are a fresh folder, so a run touches no user's
    /// files and starts from an empty store, database and Run key.
    /// </summary>
    public class AppFixture : ISplashWindow, IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public readonly SplashResult Result = new SplashResult();
        public int Progress, Completions, LocalPort;
        public string UserAgent;
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "dmlite-tests-" + Guid.NewGuid().ToString("N"));

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
            Environment.SetEnvironmentVariable("HOME", _appData);
            XmlConfigurator.Configure();
            typeof(EntryPoint).GetMethod("LogAppInfo", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            using (var done = new ManualResetEvent(false))
            {
                SplashService.Instance.Initialize(done, this, Result);
                done.WaitOne(TimeSpan.FromSeconds(60));
            }
            // Kept from the start: a later UserSettingsService.Initialize picks a new port.
            LocalPort = UserSettingsService.Instance.UserSettings.LocalPort;
            UserAgent = UserSettingsService.Instance.UserSettings.UserAgent;
        }

        public void Dispose() { Directory.Delete(_appData, true); }

        public void AddMessage(string message) { lock (Messages) Messages.Add(message); }
        public void ReportProgress() { Interlocked.Increment(ref Progress); }
        public void LoadComplete() { Interlocked.Increment(ref Completions); }
        public void DoCustomAction(Action action) { action(); }

        /// <summary>
        /// Posts an action to the local web host as the page does: a base64 JSON HttpLocalRequest
        /// whose data is the JSON of <paramref name="data"/>; returns the HttpLocalResponse.
        /// </summary>
        public JObject Post(string action, object data, string userAgent = null)
        {
            var request = JsonConvert.SerializeObject(new HttpLocalRequest { Action = action, Data = JsonConvert.SerializeObject(data) });
            using (var client = new WebClient { Proxy = null, Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.UserAgent] = userAgent ?? UserAgent;
                var body = Convert.ToBase64String(Encoding.UTF8.GetBytes(request));
                return JObject.Parse(client.UploadString(string.Format("http://localhost:{0}/", LocalPort), body));
            }
        }

        /// <summary>
        /// Runs the action on a UI thread running a Dispatcher for DispatcherHelper, as App has one,
        /// and waits for it. Mono's Dispatcher.Invoke does not return and it lacks the
        /// BeginInvoke(Delegate, object[]) that DispatcherHelper uses from other threads; BeginInvoke
        /// with a priority works, and on the UI thread DispatcherHelper runs its work at once.
        /// </summary>
        public static void OnUi(Action action)
        {
            if (DispatcherHelper.UIDispatcher == null)
            {
                using (var ready = new ManualResetEventSlim())
                {
                    new Thread(() => { DispatcherHelper.Initialize(); ready.Set(); Dispatcher.Run(); }) { IsBackground = true, Name = "UI" }.Start();
                    ready.Wait();
                }
            }
            Exception error = null;
            // Not disposed: an action that overruns still sets it later on the UI thread.
            var done = new ManualResetEventSlim();
            DispatcherHelper.UIDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }));
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the UI thread did not run the action");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
