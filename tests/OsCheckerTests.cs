using InstallHelper.Helper;
using Microsoft.Win32;
using Xunit;

namespace InstallHelper.Tests
{
    /// <summary>
    /// Tests of <see cref="OsChecker"/> against the registry that MONO_REGISTRY_PATH points at.
    /// </summary>
    public class OsCheckerTests
    {
        /// <summary>
        /// Only a 32-bit Outlook 14.0 or 15.0 counts as a 32-bit Office.
        /// </summary>
        [Fact]
        public void Is32BitOfficeInstalledReadsOutlookBitness()
        {
            Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\Office", false);
            Assert.False(OsChecker.Is32BitOfficeInstalled());

            using (var key = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Office\\14.0\\Outlook"))
            {
                key.SetValue("Bitness", "x64");
            }

            Assert.False(OsChecker.Is32BitOfficeInstalled());

            using (var key = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Office\\15.0\\Outlook"))
            {
                key.SetValue("Bitness", "x86");
            }

            Assert.True(OsChecker.Is32BitOfficeInstalled());
            Registry.LocalMachine.DeleteSubKeyTree("Software\\Microsoft\\Office", false);
        }
    }
}
