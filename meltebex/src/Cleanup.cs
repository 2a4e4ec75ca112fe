/*
 * Prepares the machine before installation. It looks for an already registered add-in with a fixed
 * friendly name, offers to uninstall it, and then clears the ClickOnce online application cache.
 * TryPreInstallCleanup runs these two steps in that order and reports only the uninstall outcome;
 * the cache clean logs its own failures and does not change the result.
 * TryRecoverFromUnsuccessfulInstall instead deletes matching folders under the per-user ClickOnce
 * store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using NLog;
using meltebex.Properties;
using meltebex.Vsto;

namespace meltebex
{
    internal static class Cleanup
    {
        /// <summary>
        /// Matched exactly against each entry's FriendlyName value by Uninstaller.GetAddinInfos.
        /// </summary>
        private const string AddinToUninstall = "ElviliaOutlook";

        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public static bool TryPreInstallCleanup()
        {
            bool uninstalled = TryUninstallOldVersion();
            CleanOnlineAppCache();
            return uninstalled;
        }

        public static bool TryRecoverFromUnsuccessfulInstall()
        {
            return DeleteElviliaFolders();
        }

        /// <summary>
        /// Searches LocalApplicationData\Apps\2.0 recursively for directories matching the wildcard
        /// pattern and deletes each one with its contents. Folders that are already gone or raise
        /// argument errors are skipped. Any other failure returns false at once, leaving later
        /// folders in place. The enumeration sits outside the try, so a missing Apps\2.0 folder
        /// throws to the caller.
        /// </summary>
        private static bool DeleteElviliaFolders()
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appsFolder = Path.Combine(localAppData, "Apps\\2.0");
            IEnumerable<string> folders = Directory.EnumerateDirectories(appsFolder, "mireza..look*", SearchOption.AllDirectories);

            foreach (string folder in folders)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (DirectoryNotFoundException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        private static void CleanOnlineAppCache()
        {
            Logger.Info("Cleaning the app cache");

            // Calls the CleanOnlineAppCache entry point of dfshim.dll through rundll32, which
            // clears the ClickOnce online application cache.
            var startInfo = new ProcessStartInfo
            {
                FileName = "rundll32",
                CreateNoWindow = true,
                Arguments = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "system32\\dfshim.dll") + " CleanOnlineAppCache",
                UseShellExecute = true
            };

            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        // Blocks until the clean finishes, so the install that follows starts on a
                        // cleared cache. Process.Start can return null when shell execute reuses a
                        // process, hence the check.
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while cleaning app cache", ex);
            }
        }

        /// <summary>
        /// Returns true when no add-in is found, when the user declines, or when every uninstall
        /// succeeds. It returns false only when the lookup or an uninstall throws, after the
        /// message has been shown to the user. For an UninstallException that message holds the
        /// installer's exit code and the resource text.
        /// </summary>
        private static bool TryUninstallOldVersion()
        {
            try
            {
                var uninstaller = new Uninstaller();
                List<AddinInfo> addinInfos = uninstaller.GetAddinInfos(AddinToUninstall);

                if (addinInfos.Any())
                {
                    Logger.Info("Uninstalling old version");

                    MessageBoxResult result = MessageBox.Show(Resources.UninstallationPrompt, "Uninstall old version?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes);
                    if (result == MessageBoxResult.Yes)
                    {
                        uninstaller.Uninstall(addinInfos);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while uninstalling old version", ex);
                MessageBox.Show(ex.Message, "Error Uninstalling");
                return false;
            }

            return true;
        }
    }
}
