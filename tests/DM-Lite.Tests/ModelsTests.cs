/*
 * Tests model behaviour with no running app: that a cloned ProxyInfo keeps a usable password of
 * its own, and that UserSettings raises change events only for real changes.
 */
using System.Collections.Generic;
using System.Security;
using Valrivan.ZenlaLia.DM_Lite.Models;
using Xunit;

namespace DMLite.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void ProxyInfoCloneKeepsItsOwnPassword()
        {
            var password = new SecureString();
            password.AppendChar('p');
            var proxy = new ProxyInfo { ProxyType = ProxyType.Http, Address = "127.0.0.1", Port = 8080, Password = password };

            var clone = proxy.Clone();
            // A disposed SecureString throws when its Length is read, so the next assert passes
            // only if the clone's password is separate from the original.
            password.Dispose();

            Assert.Equal(1, clone.Password.Length);
            Assert.Equal("127.0.0.1", clone.Address);
        }

        [Fact]
        public void SettingsRaiseOncePerRealChangeWithTheBareName()
        {
            var settings = new UserSettings();
            var names = new List<string>();
            settings.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            settings.ThemeType = 1;
            settings.ThemeType = 1;
            settings.ProxyInfo.Port = 1;

            // The repeated equal value and the change inside the nested ProxyInfo must both stay
            // silent.
            Assert.Equal(new[] { "ThemeType" }, names);
        }
    }
}
