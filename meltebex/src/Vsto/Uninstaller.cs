/*
 * Finds registered Office add-ins with a given friendly name and removes them with the VSTO
 * installer. GetAddinInfos looks in four Outlook Addins locations: the current-user and
 * local-machine hives, each in the normal and Wow6432Node views. It keeps at most one match per
 * location. Uninstall locates VSTOInstaller.exe, first from the VSTO runtime registry entry and
 * then from Common Files under Program Files. It runs the installer with /U for each manifest in
 * turn and stops at the first non-zero exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using meltebex.Extensions;
using meltebex.Properties;

namespace meltebex.Vsto
{
    public class Uninstaller
    {
        public void Uninstall(IEnumerable<AddinInfo> addinInfos)
        {
            // Throws before any add-in is touched when no installer path can be found.
            string installerPath = GetVstoInstallerPath();
            if (installerPath == null)
            {
                throw new InvalidOperationException("Cannot find VSTO Installer");
            }

            foreach (AddinInfo addinInfo in addinInfos)
            {
                // For a manifest path C:\Addin\x.vsto this yields the arguments /U
                // "C:\Addin\x.vsto"; the quotes keep paths with spaces intact.
                string arguments = string.Format(" /U \"{0}\"", addinInfo.ManifestFilePath);
                var startInfo = new ProcessStartInfo(installerPath, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = false
                };
                using (var process = new Process { StartInfo = startInfo })
                {
                    process.Start();
                    // Waiting makes the uninstalls run one at a time and lets the exit code be
                    // read.
                    process.WaitForExit();

                    if (process.ExitCode != 0)
                    {
                        // The message joins the exit code, two line breaks and the
                        // UninstallationErrorMessage resource; Cleanup shows it in an error box.
                        throw new UninstallException(string.Format("VSTOInstaller exited with error code: {0}\r\n\r\n", process.ExitCode) + Resources.UninstallationErrorMessage);
                    }
                }
            }
        }

        public List<AddinInfo> GetAddinInfos(string addinName)
        {
            var addinInfos = new List<AddinInfo>();
            // Each lookup returns null when the key or a matching entry is absent, so the list
            // holds zero to four entries, possibly the same add-in seen through different registry
            // views.
            addinInfos.AddIfNotNull(GetAddinInfo(Registry.CurrentUser, "Software\\Microsoft\\Office\\Outlook\\Addins", addinName));
            addinInfos.AddIfNotNull(GetAddinInfo(Registry.CurrentUser, "Software\\Wow6432Node\\Microsoft\\Office\\Outlook\\Addins", addinName));
            addinInfos.AddIfNotNull(GetAddinInfo(Registry.LocalMachine, "SOFTWARE\\Microsoft\\Office\\Outlook\\Addins", addinName));
            addinInfos.AddIfNotNull(GetAddinInfo(Registry.LocalMachine, "SOFTWARE\\Wow6432Node\\Microsoft\\Office\\Outlook\\Addins", addinName));
            return addinInfos;
        }

        /// <summary>
        /// Scans the subkeys of the Addins key and returns the first whose FriendlyName equals the
        /// name exactly, case-sensitively, and that also has a Manifest value. Subkeys lacking
        /// either are closed and skipped.
        /// </summary>
        private AddinInfo GetAddinInfo(RegistryKey rootKey, string path, string addinName)
        {
            using (RegistryKey existingKey = rootKey.OpenSubKey(path))
            {
                if (existingKey == null)
                {
                    return null;
                }
            }

            RegistryKey addinsKey = rootKey.OpenSubKey(path);
            if (addinsKey == null)
            {
                return null;
            }

            foreach (string subKeyName in addinsKey.GetSubKeyNames())
            {
                RegistryKey addinKey = addinsKey.OpenSubKey(subKeyName);
                if (addinKey == null)
                {
                    continue;
                }

                object friendlyName = addinKey.GetValue("FriendlyName");
                if (friendlyName == null || friendlyName.ToString() != addinName)
                {
                    addinKey.Close();
                    continue;
                }

                object manifest = addinKey.GetValue("Manifest");
                if (manifest == null)
                {
                    addinKey.Close();
                    continue;
                }

                string manifestPath = manifest.ToString().Replace("|vstolocal", string.Empty).Replace("file:///", string.Empty);
                addinsKey.Close();
                return new AddinInfo { ManifestFilePath = manifestPath, RegistryKey = addinKey };
            }

            addinsKey.Close();
            return null;
        }

        /// <summary>
        /// Prefers the path from the registry. Otherwise it searches Program Files (x86), falling
        /// back to Program Files only when the x86 folder path is empty or missing. It returns null
        /// when no VSTO folder is found.
        /// </summary>
        private static string GetVstoInstallerPath()
        {
            string installerPath = string.Empty;

            if (!GetVstoInstallerPathFromRegistry(ref installerPath))
            {
                string programFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (!string.IsNullOrEmpty(programFolder) && Directory.Exists(programFolder))
                {
                    if (!CheckSubfoldersForVstoInstaller(programFolder, ref installerPath))
                    {
                        return null;
                    }
                }
                else
                {
                    programFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    if (!CheckSubfoldersForVstoInstaller(programFolder, ref installerPath))
                    {
                        return null;
                    }
                }
            }

            return installerPath;
        }

        /// <summary>
        /// Tries the 9.0 folder before 8.0 and points at VSTOInstaller.exe in the first folder that
        /// exists; only the folder's existence is checked.
        /// </summary>
        private static bool CheckSubfoldersForVstoInstaller(string programFolder, ref string installerPath)
        {
            if (Directory.Exists(Path.Combine(programFolder, "Common Files\\microsoft shared\\VSTO\\9.0")))
            {
                installerPath = Path.Combine(programFolder, "Common Files\\microsoft shared\\VSTO\\9.0\\VSTOInstaller.exe");
            }
            else if (Directory.Exists(Path.Combine(programFolder, "Common Files\\microsoft shared\\VSTO\\8.0")))
            {
                installerPath = Path.Combine(programFolder, "Common Files\\microsoft shared\\VSTO\\8.0\\VSTOInstaller.exe");
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads InstallerPath from the VSTO Runtime Setup v4 key, trying the native view first and
        /// then Wow6432Node. When the key or the value is missing, it returns false and leaves
        /// installerPath unchanged.
        /// </summary>
        private static bool GetVstoInstallerPathFromRegistry(ref string installerPath)
        {
            RegistryKey setupKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\VSTO Runtime Setup\\v4")
                ?? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\VSTO Runtime Setup\\v4");
            if (setupKey == null)
            {
                return false;
            }

            object value = setupKey.GetValue("InstallerPath");
            setupKey.Close();
            if (value == null)
            {
                return false;
            }

            installerPath = value.ToString();
            return true;
        }
    }
}
