/*
 * Round-trips user settings and a local storage entry through the settings file, using the shared
 * service singletons. The values are set and saved, the saved text is captured, and both services
 * are initialized again so that the checks read reloaded values. The proxy password is written
 * into memory but must be absent from the file and empty after the reload.
 */
using System.IO;
using System.Security;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Valrivan.ZenlaLia.DM_Lite.Services;
using Xunit;

namespace DMLite.Tests
{
    [Collection("app")]
    public class SettingsTests
    {
        private readonly AppFixture _app;
        public SettingsTests(AppFixture app) { _app = app; }

        [Fact]
        public void SettingsAndStorageSurviveSaveAndFreshLoadWithoutProxyPassword()
        {
            var settings = UserSettingsService.Instance.UserSettings;
            var password = new SecureString();
            // A distinctive password text lets DoesNotContain detect it anywhere in the saved
            // file.
            foreach (var c in "s3cret-pw") password.AppendChar(c);
            try
            {
                settings.ThemeType = 1;
                settings.ZoomLevel = 1.5;
                settings.ProxyInfo = new ProxyInfo { ProxyType = ProxyType.Socks5, Address = "127.0.0.2", Port = 1080, UserName = "bob", Password = password };
                LocalStorageService.Instance.AddUpdateSetting("menuSettings", "[\"home\"]");
                UserSettingsService.Instance.SaveSetttings();
                // The file is read straight after saving, before any reload, so it holds exactly
                // what SaveSetttings wrote.
                var file = File.ReadAllText(LocalStorageService.Instance.SettingFilePath);

                // What is in memory goes, so the values below can only come from the file.
                settings.ThemeType = 0;
                settings.ZoomLevel = 0;
                settings.ProxyInfo = new ProxyInfo();
                LocalStorageService.Instance.Initialize();
                UserSettingsService.Instance.Initialize();

                Assert.DoesNotContain("s3cret-pw", file);
                Assert.Equal(1, settings.ThemeType);
                Assert.Equal(1.5, settings.ZoomLevel);
                Assert.Equal("Socks5 127.0.0.2:1080 bob", string.Format("{0} {1}:{2} {3}", settings.ProxyInfo.ProxyType, settings.ProxyInfo.Address, settings.ProxyInfo.Port, settings.ProxyInfo.UserName));
                // After the reload the password may be either null or empty; both mean it was not
                // restored.
                Assert.True(settings.ProxyInfo.Password == null || settings.ProxyInfo.Password.Length == 0);
                Assert.Equal("[\"home\"]", LocalStorageService.Instance.ReadSetting("menuSettings"));
            }
            finally
            {
                // Later tests get the started app's proxy and port back (Initialize picks a new port).
                settings.ProxyInfo = new ProxyInfo();
                settings.LocalPort = _app.LocalPort;
            }
        }
    }
}
