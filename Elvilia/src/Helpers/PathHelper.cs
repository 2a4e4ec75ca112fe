/*
 * Creates uniquely named files and folders under the user's temp directory, copies directory
 * trees, and builds paths for the application folder and diagnostic logs. Names come from fresh
 * GUIDs, and the temp-file methods also create the empty file so the name is taken on disk before
 * it is returned.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using Elvilia.Data.Settings;

namespace Elvilia.Helpers
{
    public class PathHelper
    {
        public static string GetTempFileName()
        {
            return GetTempFileNameWithExtension(".tmp");
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty extension as well as null. A missing leading
        /// dot is added, so "txt" and ".txt" give the same result.
        /// </summary>
        public static string GetTempFileNameWithExtension(string extension)
        {
            if (String.IsNullOrEmpty(extension))
                throw new ArgumentNullException("extension");

            string path = "";

            if (!extension.StartsWith("."))
                extension = "." + extension;

            // Picks a new GUID while a file of that name exists, so the returned name was free
            // when it was chosen.
            do
            {
                var name = Guid.NewGuid() + extension;
                path = Path.Combine(Path.GetTempPath(), name);
            } while (File.Exists(path));

            // Create followed by Dispose leaves an empty file on disk without holding a handle, so
            // the caller can open it.
            File.Create(path).Dispose();
            return path;
        }



        public static string GetUniqueTempFolder()
        {
            // No existence check is made here; CreateDirectory also succeeds if the folder is
            // already there.
            string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempPath);
            return tempPath;
        }

        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            
            // Subdirectories are listed before the destination is created, so a destination inside
            // the source does not show up as a source subfolder.
            DirectoryInfo[] subDirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string destFilePath = Path.Combine(destDirName, file.Name);
                // Existing destination files are overwritten; files present only in the
                // destination are left alone.
                file.CopyTo(destFilePath, true);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in subDirs)
                {
                    string destSubDirPath = Path.Combine(destDirName, subdir.Name);
                    // Recursion always passes true, so once enabled the whole tree is copied.
                    CopyDirectory(subdir.FullName, destSubDirPath, true);
                }
            }
        }

        /// <summary>
        /// Gets the ADX internal diagnostic directory.
        /// </summary>
        /// <returns>Path of log data directory</returns>
        public static DirectoryInfo GetAdxLogsDirectory()
        {
            // Only builds the DirectoryInfo; the folder is neither created nor checked.
            return new DirectoryInfo(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "Add-in Express"));                
        }

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <returns>filename of log file</returns>
        public static string GetAdxDiagnosticLogFilePath()
        {
            // The local date in yyyy-MM-dd form gives each day its own log file name.
            return Path.Combine(SettingsManager.FolderPath,
                                 string.Format("{0}_adx.log",DateTime.Now.ToString("yyyy-MM-dd")));
        }

        public static string GetApplicationFolder()
        {
            // The folder name comes from the ApplicationFolderName app setting and sits under the
            // roaming application data folder; CreateDirectory runs on every call so the folder
            // always exists on return.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                      ConfigurationManager.AppSettings["ApplicationFolderName"]);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
