namespace Elvilia.Office.Diagnostics.Tool.TestSuites.MemoryDump
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using Elvilia.Config;
    using Elvilia.Data.Settings;
    using Elvilia.Helpers;
    using Elvilia.Office.Diagnostics.Memory;
    using Elvilia.Office.Diagnostics.TestSuite;
    using Elvilia.Services;

    using Ionic.Zip;

    using NLog;

    /// <summary>
    /// Started by the add-in when Outlook's memory runs high: with the user's consent it dumps
    /// Outlook's memory, zips the dump and uploads it where the logs go. Run returns a Result.
    /// </summary>
    public class MemoryDumpTestSuite : ITestSuite
    {
        /// <summary>
        /// The tool's exit code as the add-in reads it; after NotImplemented or Failed the add-in
        /// asks for no further dump.
        /// </summary>
        public enum Result
        {
            Success = 0,
            Failed = 1,
            /// <summary>Outlook is not running, or the user declined.</summary>
            NotNecessary = 2,
            /// <summary>The tool's bitness differs from Outlook's, so no usable dump can be taken.</summary>
            NotImplemented = 3
        }

        private const string OutlookProcessName = "OUTLOOK";

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger("ElviliaDiagnostics.MemoryDump")); }
        }

        public MemoryDumpTestSuite()
        {
            AskConsent = ShowConsentForm;
        }

        /// <summary>
        /// Asks the user whether a dump of the given size in MB may be sent; the consent form by
        /// default.
        /// </summary>
        public Func<int, bool> AskConsent { get; set; }

        public int Run()
        {
            return (int)CollectDump();
        }

        private Result CollectDump()
        {
            var outlook = Process.GetProcessesByName(OutlookProcessName).FirstOrDefault();
            if (outlook == null)
            {
                Logger.Info("Outlook is not running; there is nothing to dump.");
                return Result.NotNecessary;
            }

            if (!MatchesOutlooksBitness(outlook))
            {
                Logger.Warn("The tool's bitness differs from Outlook's; no dump is taken.");
                return Result.NotImplemented;
            }

            // The dump holds Outlook's private memory, so that is the size the user is told; the
            // zip is usually smaller.
            if (!AskConsent((int)(outlook.PrivateMemorySize64 >> 20)))
            {
                Logger.Info("The user declined to send a memory dump.");
                return Result.NotNecessary;
            }

            var folder = PathHelper.GetUniqueTempFolder();
            try
            {
                var name = string.Format("{0:yyyy-MM-dd_HH-mm-ss}_outlook", DateTime.Now);
                var dumpTest = new MemoryDumpTest { TargetProcess = outlook, OutputPath = Path.Combine(folder, name + ".dmp") };
                dumpTest.StatusChanged += LogStatus;
                dumpTest.Run();
                if (dumpTest.Result != TestResult.Pass)
                {
                    return Result.Failed;
                }

                var zipFile = new FileInfo(Path.Combine(folder, name + ".zip"));
                using (var zip = new ZipFile())
                {
                    zip.AddFile(dumpTest.OutputPath, "");
                    zip.Save(zipFile.FullName);
                }

                if (!Upload(zipFile))
                {
                    return Result.Failed;
                }

                // The add-in spaces dumps out by this time; nothing else writes it.
                var preferences = SettingsManager.Instance.Preferences;
                preferences.LastDumpCollection = DateTime.UtcNow;
                preferences.Save().Wait();
                return Result.Success;
            }
            finally
            {
                DeleteFolder(folder);
            }
        }

        /// <summary>
        /// The zip goes the way of the logs: upload parameters from Lumberjack, then a post to the
        /// logging bucket.
        /// </summary>
        private static bool Upload(FileInfo zipFile)
        {
            var uploadService = new UploadService
            {
                Preferences = SettingsManager.Instance.Preferences,
                User = SettingsManager.Instance.User
            };

            // Both calls log their own errors and give null on failure.
            var parameters = uploadService.CreateUploadParameters(zipFile, UploadService.UploadType.Logging).Result;
            if (parameters == null)
            {
                return false;
            }

            using (var response = uploadService.PostUpload(UrlConfig.S3LoggingEndpoint, parameters, zipFile).Result)
            {
                if (response == null || !response.IsSuccessStatusCode)
                {
                    Logger.Error("Uploading the memory dump failed. Status: {0}", response?.StatusCode);
                    return false;
                }
            }

            Logger.Info("Uploaded the memory dump {0} ({1} bytes)", zipFile.Name, zipFile.Length);
            return true;
        }

        /// <summary>
        /// A 32-bit tool needs a 32-bit Outlook, which runs under WOW64 on a 64-bit Windows; a
        /// 64-bit tool needs a 64-bit Outlook. Off Windows the dump itself decides.
        /// </summary>
        private static bool MatchesOutlooksBitness(Process outlook)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !Environment.Is64BitOperatingSystem)
            {
                return true;
            }

            bool isWow64;
            return !IsWow64Process(outlook.Handle, out isWow64) || isWow64 != Environment.Is64BitProcess;
        }

        private static bool ShowConsentForm(int uploadSizeMB)
        {
            Application.EnableVisualStyles();
            using (var form = new ConsentForm(uploadSizeMB))
            {
                form.ShowDialog();
                return form.SelectedYes;
            }
        }

        private static void LogStatus(object sender, StatusChangedEventArgs e)
        {
            Logger.Log(e.NewStatus.Level == TestResult.Fail ? LogLevel.Error : LogLevel.Info, e.NewStatus.Message);
        }

        private static void DeleteFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Could not delete the temporary folder {0}", folder), ex);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);
    }
}
