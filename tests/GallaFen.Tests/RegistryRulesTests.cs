using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;

namespace GallaFen
{
    /// <summary>
    /// Utility's registry rules, against Mono's registry: every key a test writes is deleted after.
    /// </summary>
    public class RegistryRulesTests : IDisposable
    {
        private const string Products = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

        private readonly List<string> _written = new List<string>();

        public void Dispose()
        {
            foreach (string key in _written)
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        private RegistryKey Write(string key)
        {
            _written.Add(key);
            return Registry.LocalMachine.CreateSubKey(key);
        }

        private void RegisterProduct(string keyName, string displayName, string displayVersion)
        {
            using (RegistryKey properties = Write(Products + @"\" + keyName).CreateSubKey("InstallProperties"))
            {
                properties.SetValue("DisplayName", displayName);
                properties.SetValue("DisplayVersion", displayVersion);
            }
        }

        [Fact]
        public void CompareVersionDecidesInstallUpdateOrReinstall()
        {
            Assert.Equal(Utility.VersionCompareEnum.NotInstalled, Utility.CompareVersion("20.1.5"));

            RegisterProduct("GallaFenTestProduct", "LORVEMEX Arches and Vaults", "20.1.5");

            Assert.Equal(Utility.VersionCompareEnum.after, Utility.CompareVersion("20.2.0"));
            Assert.Equal(Utility.VersionCompareEnum.equal, Utility.CompareVersion("20.1.5"));
            Assert.Equal(Utility.VersionCompareEnum.before, Utility.CompareVersion("20.1.4"));
        }
    }
}
