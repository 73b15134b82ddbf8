/*
 * Exercises Utility's registry-driven checks by writing fake entries and asserting on
 * CompareVersion, ReadInstalledVersionAndName and the requirement checks. Write records each path
 * before creating it, so that Dispose can delete it afterwards. RegisterProduct places DisplayName
 * and DisplayVersion in an InstallProperties subkey under the Products path. Each test first
 * asserts the answer given with nothing written, then writes keys and asserts again, so the order
 * of steps inside a test matters.
 */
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
        /// <summary>
        /// These are the roots the tests write under, and the assertions show Utility reading from
        /// each of them.
        /// </summary>
        private const string Products = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string VisualCpp14 = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";

        /// <summary>
        /// xUnit creates a new instance for each test, so this list holds only the current test's
        /// keys.
        /// </summary>
        private readonly List<string> _written = new List<string>();

        public void Dispose()
        {
            // Passing false means a key that is already gone causes no exception. Deleting the
            // product's key tree also removes its InstallProperties child.
            foreach (string key in _written)
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }

        private RegistryKey Write(string key)
        {
            // The path is recorded before CreateSubKey runs, so cleanup is still attempted if
            // creation throws.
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
            // With no product registered, the answer is NotInstalled. Once 20.1.5 is registered,
            // 20.2.0 gives after, 20.1.5 gives equal and 20.1.4 gives before.
            Assert.Equal(Utility.VersionCompareEnum.NotInstalled, Utility.CompareVersion("20.1.5"));

            RegisterProduct("GallaFenTestProduct", "LORVEMEX Arches and Vaults", "20.1.5");

            Assert.Equal(Utility.VersionCompareEnum.after, Utility.CompareVersion("20.2.0"));
            Assert.Equal(Utility.VersionCompareEnum.equal, Utility.CompareVersion("20.1.5"));
            Assert.Equal(Utility.VersionCompareEnum.before, Utility.CompareVersion("20.1.4"));
        }

        [Fact]
        public void ReadInstalledVersionAndNameAnswersTheHighestVersionOfTheMainPackage()
        {
            // With no match, the expected pair is "0.0.0" and "NoName".
            Assert.Equal(new[] { "0.0.0", "NoName" }, Utility.ReadInstalledVersionAndName("LORVEMEX Arches and Vaults"));

            RegisterProduct("GallaFenTestOldest", "LORVEMEX Arches and Vaults 19.20", "19.20.0");
            RegisterProduct("GallaFenTestOlder", "LORVEMEX Arches and Vaults 20.9", "20.9.0");
            RegisterProduct("GallaFenTestNewer", "LORVEMEX Arches and Vaults 20.10", "20.10.0");
            RegisterProduct("GallaFenTestNewest", "LORVEMEX Arches and Vaults 20.10.2", "20.10.2");
            RegisterProduct("GallaFenTestSolverX64", "LORVEMEX Arches and Vaults Solver x64", "20.11.0");

            // Versions must compare by number: 20.10.0 beats 20.9.0 even though text order would
            // rank it lower, and 20.10.2 beats 20.10.0. The Solver x64 entry at 20.11.0 is higher
            // still but is not picked, so it must be excluded from the main package.
            Assert.Equal(new[] { "20.10.2", "LORVEMEX Arches and Vaults 20.10.2" }, Utility.ReadInstalledVersionAndName("LORVEMEX Arches and Vaults"));
        }

        [Fact]
        public void RequirementChecksFollowTheirKeys()
        {
            Assert.False(Utility.IsLorvemexInstalled("20.1.0"));
            Assert.False(Utility.IsLorvemexSolverX64Installed());
            Assert.False(Utility.IsVisualCpp14Installed());

            // The display name is written in lower case, so IsLorvemexInstalled is expected to
            // match it regardless of case.
            using (RegistryKey key = Write(Uninstall + @"\GallaFenTestUninstall"))
                key.SetValue("DisplayName", "lorvemex arches and vaults 20.1.0");
            RegisterProduct("GallaFenTestSolver", "LORVEMEX Arches and Vaults Solver x64", "20.1.0");
            // No values are written, so IsVisualCpp14Installed depends only on the key existing.
            Write(VisualCpp14).Close();

            Assert.True(Utility.IsLorvemexInstalled("20.1.0"));
            Assert.True(Utility.IsLorvemexSolverX64Installed());
            Assert.True(Utility.IsVisualCpp14Installed());
        }
    }
}
