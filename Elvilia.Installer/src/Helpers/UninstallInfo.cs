using System;
using Microsoft.Win32;

namespace Elvilia.Helpers
{
    /// <summary>
    /// A program's entry in the current user's Add/Remove Programs list, where ClickOnce registers
    /// what it installs per user.
    /// </summary>
    public class UninstallInfo
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The entry's DisplayVersion, as written by the setup that made it; it may be null or not a version.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Returns the first entry whose DisplayName is exactly the given name, or null when there is none.
        /// </summary>
        public static UninstallInfo Find(string displayName)
        {
            using (var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                if (uninstallKey == null)
                {
                    return null;
                }
                foreach (var name in uninstallKey.GetSubKeyNames())
                {
                    using (var entry = uninstallKey.OpenSubKey(name))
                    {
                        if (entry != null && String.Equals(entry.GetValue("DisplayName") as string, displayName, StringComparison.Ordinal))
                        {
                            return new UninstallInfo { Version = entry.GetValue("DisplayVersion") as string };
                        }
                    }
                }
            }
            return null;
        }
    }
}
