using Microsoft.Win32;
using System;

namespace InstallHelper.Helper
{
    /// <summary>
    /// OS Checker
    /// </summary>
    public static class OsChecker
    {
        /// <summary>
        /// Determines whether [is64 bit os].
        /// </summary>
        /// <returns>
        /// true if 64 bit windows is running
        /// </returns>
        public static bool Is64BitOs()
        {
            // Reads the machine-level variable rather than the process one, so a 32-bit process on
            // 64-bit Windows still sees the machine's real architecture.
            var osConfig = GetOsConfig();
            // A missing or blank variable counts as not 64-bit.
            if (string.IsNullOrWhiteSpace(osConfig))
            {
                return false;
            }

            // Ordinal, case-sensitive match; any other value, such as "x86", returns false.
            if (osConfig.Equals("IA64") || osConfig.Equals("AMD64"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is german os].
        /// </summary>
        /// <returns>
        /// true if the culture has german language information
        /// </returns>
        public static bool IsGermanOs()
        {
            try
            {
                // InstalledUICulture is the language the OS was installed with, not the current
                // user's display language.
                var currentUiCulture = System.Globalization.CultureInfo.InstalledUICulture.Name;

                if (string.IsNullOrWhiteSpace(currentUiCulture))
                {
                    return false;
                }

                // Any culture with a "de" prefix matches, for example "de-DE", "de-AT" or "de-CH".
                if (currentUiCulture.ToLower().StartsWith("de"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is32 bit office installed].
        /// </summary>
        /// <returns>
        /// true if 32 bit office installed
        /// </returns>
        public static bool Is32BitOfficeInstalled()
        {
            // Either key reporting x86 is enough; with neither key present, no 32-bit Office is
            // assumed.
            if (CheckOffice32Bitness("Software\\Microsoft\\Office\\14.0\\Outlook") || CheckOffice32Bitness("Software\\Microsoft\\Office\\15.0\\Outlook"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the office bitness.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        /// <returns>true if 32 bit version is installed</returns>
        private static bool CheckOffice32Bitness(string regKey)
        {
            try
            {
                // Read-only. The registry view that is read follows the bitness of this process.
                var hklmKey = Registry.LocalMachine.OpenSubKey(regKey, false);
                if (hklmKey != null)
                {
                    // A non-string Bitness value makes the cast throw, and the catch below turns
                    // that into false.
                    var result = (string)hklmKey.GetValue("Bitness");
                    hklmKey.Close();

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        return false;
                    }

                    // Exact, case-sensitive match; "x64" or any other value returns false.
                    if (result.Equals("x86"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Gets the os config.
        /// </summary>
        /// <returns>Environment variable</returns>
        private static string GetOsConfig()
        {
            return Environment.GetEnvironmentVariable(
              "PROCESSOR_ARCHITECTURE",
              EnvironmentVariableTarget.Machine);
        }
    }
}
