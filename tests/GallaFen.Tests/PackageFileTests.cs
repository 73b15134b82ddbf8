/*
 * Checks how Utility reports bad MSI package paths. A missing file makes both GetVersion and
 * GetProductName return "file not found:" plus the path, while an unreadable file makes GetVersion
 * return "0.0.0" and raise ErrorEvent.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace GallaFen
{
    public class PackageFileTests
    {
        [Fact]
        public void MissingPackageIsReportedByPath()
        {
            string msi = Path.Combine(Path.GetTempPath(), "GallaFenTestMissing.msi");

            Assert.Equal("file not found: " + msi, Utility.GetVersion(msi));
            Assert.Equal("file not found: " + msi, Utility.GetProductName(msi));
        }

        [Fact]
        public void UnreadablePackageRaisesTheErrorEvent()
        {
            // GetTempFileName creates an empty file, which exists but is not a valid package.
            string msi = Path.GetTempFileName();
            List<string> errors = new List<string>();
            Utility.ErrorEventHandler handler = message => errors.Add(message);
            Utility.ErrorEvent += handler;
            try
            {
                Assert.Equal("0.0.0", Utility.GetVersion(msi));
            }
            finally
            {
                // Unsubscribing in finally stops the static event from collecting messages for
                // other tests, even when the assertion fails.
                Utility.ErrorEvent -= handler;
                File.Delete(msi);
            }
            Assert.Contains(errors, message => message.StartsWith("Error 300 GetVersion():"));
        }
    }
}
