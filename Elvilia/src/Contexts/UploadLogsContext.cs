/*
 * Collects log files for upload and sends each one through UploadService. The files come from the
 * directories of the logger's file targets and the Chromium log file, from
 * PathHelper.GetAdxLogsDirectory, and optionally from a Windows event log export covering 24
 * hours. Execute takes a static lock, clears and recreates a scratch folder, and asks
 * GetLogFilesToUpload for the file set. Each file is copied into the scratch folder and then run
 * through a task chain: create the upload parameters, post the file, check the response status.
 * Execute waits for all the chains and deletes the folder. Success becomes true only when no chain
 * and no step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ninject;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Presentation.Chromium;
using Elvilia.Services;

namespace Elvilia.Contexts
{
    public class UploadLogsContext : ContextBase
    {
        /// <summary>
        /// Static, so it is shared by every instance: only one Execute runs its copy-and-upload
        /// work at a time in the process.
        /// </summary>
        private static readonly object UploadLock = new object();
        /// <summary>
        /// Caches the combined scratch path after its first use.
        /// </summary>
        private string _tempFolder;
        /// <summary>
        /// An optional fixed clock value; null means the Now property reads the system clock.
        /// </summary>
        private DateTime? _now;

        [Inject]
        public UploadService UploadService { get; set; }

        [Inject]
        public CopyEventLogsContext CopyEventLogsContext { get; set; }

        // When specified, the specified number of days of history will be included
        // in addition to the current day's logs.
        public int? AdditionalHistoryDays { get; set; }

        public bool IncludeWindowsEventLogs { get; set; }

        //This would be better off to use the User flow, but it's such a quick action that displaying a progress dialog
        //would just make it appear more complex than it is. Expose the success state for the time being.
        public virtual bool Success { get; private set; }

        internal string TempFolder
        {
            // The scratch folder is "logupload" under the application folder. Execute deletes it
            // recursively, so nothing else should be kept there.
            get { return _tempFolder ?? (_tempFolder = Path.Combine(PathHelper.GetApplicationFolder(), "logupload")); }
        }

        internal DateTime Now
        {
            // When no value has been set, each read returns the current clock time, so separate
            // reads within one run are not pinned to a single instant.
            get { return _now ?? DateTime.Now; }
            set { _now = value; }
        }

        public override void Execute()
        {
            // These checks run before the lock and outside the try, so a failure here reaches the
            // caller instead of being logged and swallowed.
            UploadService.ThrowInvalidOperationIfNull("UploadService cannot be null.");
            if (IncludeWindowsEventLogs)
            {
                CopyEventLogsContext.ThrowInvalidOperationIfNull("CopyEventLogsContext cannot be null if including Windows event logs.");
            }

            lock (UploadLock)
            {
                // Reset first so a true value left from an earlier run cannot outlive a failure in
                // this one.
                Success = false;
                try
                {
                    // Removes files left by an earlier failed run. FileInfo.CopyTo without
                    // overwrite throws when the destination already exists, so stale copies would
                    // otherwise make new copies fail.
                    CleanupTempFolder();
                    Directory.CreateDirectory(TempFolder);
                    var filesToUpload = GetLogFilesToUpload();
                    // ToArray forces the lazy chain: each file is copied on this thread and its
                    // upload task starts right away. Failed copies come back as null and are
                    // dropped without affecting Success. WaitAll rethrows any faulted upload as an
                    // AggregateException, which the catch below handles. With no files, the array
                    // is empty and WaitAll returns at once.
                    Task.WaitAll(
                        filesToUpload.Select(CopyFileToTempDir)
                                     .Where(f => f != null)
                                     .Select(UploadLogFile)
                                     .ToArray());
                    // Reached only on success. After a failure the folder stays until the cleanup
                    // at the start of the next Execute.
                    CleanupTempFolder();
                    // Success is only set when every step finished, every file included; any
                    // exception leaves it false and is logged, not rethrown.
                    Success = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to upload logs", ex);
                }
            }
        }

        /// <summary>
        /// Builds the set of files to send, keyed by full path. It searches each target directory
        /// once per selected day, adds every .log file from the ADX directory, and may run the
        /// event log export. Errors from one directory or from the export are logged, and the
        /// remaining sources are still searched.
        /// </summary>
        public IEnumerable<FileInfo> GetLogFilesToUpload()
        {
            // Keyed by full path, so a file matched by several day patterns or sources is listed
            // once; the indexer writes below overwrite instead of throwing.
            var foundFiles = new Dictionary<string, FileInfo>();

            var fileTargetNames = new[]
            {
                "file",
                "ywceffile",
                "perf",
                "diag",
                "install",
                "postinstall",
                "postuninstall",
                "preinstall",
                "ywinstaller"
            };

            // Targets that report no path are dropped before any directory lookup.
            var logFileTargetFilePaths = fileTargetNames.Select(n => Logger.GetFileTargetPath(n))
                                                        .Where(n => n != null)
                                                        .ToList();
            logFileTargetFilePaths.Add(ChromiumController.LogFile);

            // Only a path whose file exists yields its parent directory. This query is deferred,
            // so it runs again, and checks existence again, each time it is enumerated below.
            IEnumerable<DirectoryInfo> logFileDirectories = logFileTargetFilePaths.Select(path =>
            {
                var logFileInfo = new FileInfo(path);
                return logFileInfo.Exists ? logFileInfo.Directory : null;
            })
                                                                                  .Where(d => d != null && d.Exists)
                                                                                  .Distinct();

            // Every .log file in this directory is taken, whatever its date.
            DirectoryInfo[] adxLogDirectories = { PathHelper.GetAdxLogsDirectory() };

            // The event log export is written into the first found log directory, or into the
            // scratch folder when no directory was found.
            DirectoryInfo primaryLogDirectory = logFileDirectories.FirstOrDefault() ??
                                                new DirectoryInfo(TempFolder);

            var logDays = new List<string> { Now.ToString("yyyy-MM-dd") };

            // Null or a value of zero or less keeps only today. For example, 2 gives three day
            // strings: today, yesterday and the day before.
            if (AdditionalHistoryDays != null && AdditionalHistoryDays > 0)
            {
                for (var i = 1; i <= AdditionalHistoryDays.Value; i++)
                {
                    logDays.Add(Now.AddDays(i * -1).ToString("yyyy-MM-dd"));
                }
            }

            foreach (var day in logDays)
            {
                foreach (var directory in logFileDirectories)
                {
                    try
                    {
                        // The pattern matches any .log name that contains the date string
                        // anywhere, such as a prefix or a suffix.
                        var files = directory.GetFiles("*" + day + "*.log");

                        foreach (var file in files)
                        {
                            foundFiles[file.FullName] = file;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error and continues with the remaining directories and days.
                        Logger.Error(String.Format("Error fetching log files from {0} for {1}", directory.Name, day), ex);
                    }
                }
            }

            foreach (var directory in adxLogDirectories)
            {
                try
                {
                    var files = directory.GetFiles("*.log");

                    foreach (var file in files)
                    {
                        foundFiles[file.FullName] = file;
                    }
                }
                catch (Exception ex)
                {
                    // Logs the error and skips this directory.
                    Logger.Error(String.Format("Error fetching log files from {0}", directory.Name), ex);
                }
            }

            if (IncludeWindowsEventLogs)
            {
                try
                {
                    // The .xml extension keeps this export out of the *.log searches above.
                    var eventLogFilePath = Path.Combine(primaryLogDirectory.FullName, Now.ToString("yyyy-MM-dd") + "_eventlog.xml");

                    // Both properties must be set before Execute. They change the shared injected
                    // context, which then exports 24 hours of events to this path.
                    CopyEventLogsContext.LogFilePath = eventLogFilePath;
                    CopyEventLogsContext.NumHours = 24;

                    CopyEventLogsContext.Execute();

                    var eventLogInfo = new FileInfo(eventLogFilePath);

                    if (eventLogInfo.Exists)
                    {
                        // Add throws on a duplicate key, unlike the indexer; such an exception
                        // would be caught and logged below like any other export failure.
                        foundFiles.Add(eventLogInfo.FullName, eventLogInfo);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error querying or copying Windows event logs", ex);
                }
            }

            // Returns the dictionary's value collection directly, not a copy.
            return foundFiles.Values;
        }

        /// <summary>
        /// Copies under the original file name. If two source files share a name, the second copy
        /// finds the destination taken and fails. Any failure is logged as a warning and returns
        /// null, so Execute skips that file.
        /// </summary>
        private FileInfo CopyFileToTempDir(FileInfo file)
        {
            try
            {
                return file.CopyTo(Path.Combine(TempFolder, file.Name));
            }
            catch
            {
                Logger.Warn("Could not copy {0} to temp directory", file.FullName);
                return null;
            }
        }

        /// <summary>
        /// The returned continuation task faults whenever CreateUploadParametersCallback throws,
        /// which is how a failure for one file reaches WaitAll in Execute.
        /// </summary>
        private Task UploadLogFile(FileInfo logFile)
        {
            return UploadService.CreateUploadParameters(logFile, UploadService.UploadType.Logging)
                .ContinueWith(task => CreateUploadParametersCallback(task, logFile));
        }

        private void CreateUploadParametersCallback(Task<Dictionary<string, string>> task, FileInfo logFile)
        {
            // Reading Result rethrows any fault from creating the parameters, and a failed upload
            // is rethrown; both surface in Task.WaitAll in Execute.
            if (task != null && task.Result != null)
            {
                try
                {
                    var uploadParameters = task.Result;
                    // Posts the file together with the generated parameters to the configured
                    // logging endpoint.
                    var uploadTask = UploadService.PostUpload(UrlConfig.S3LoggingEndpoint, uploadParameters, logFile);
                    // Reading Result blocks until the response arrives. The "key" entry must exist
                    // in the parameters, or the lookup throws and the exception is logged and
                    // rethrown below.
                    Logger.Info("Upload file '{0}' to bucket '{1}' key '{2}' response status: '{3}'"
                                , logFile.Name, UrlConfig.S3LoggingEndpoint, uploadParameters["key"], uploadTask.Result.StatusCode);
                    // Wait rethrows an exception from UploadCallback, so a non-success status
                    // fails this file's task.
                    uploadTask.ContinueWith(UploadCallback).Wait();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
            else
            {
                // Null parameters also fail the file, so Success stays false.
                Logger.Error("Failed to create upload parameters");
                throw new InvalidOperationException("Failed to create upload parameters");
            }
        }

        private void UploadCallback(Task<System.Net.Http.HttpResponseMessage> task)
        {
            // A non-success status is logged and fails the upload, so Success stays false.
            if (!task.Result.IsSuccessStatusCode)
            {
                Logger.Error("Upload to S3 returned status code {0}", task.Result.StatusCode);
                throw new InvalidOperationException("Upload to S3 returned status code " + task.Result.StatusCode);
            }
        }

        /// <summary>
        /// Deletes the scratch folder recursively. Errors are only logged, so Execute carries on;
        /// CreateDirectory on a folder that still exists does nothing, and leftover files can then
        /// make copies fail.
        /// </summary>
        private void CleanupTempFolder()
        {
            try
            {
                if (TempFolder != null && Directory.Exists(TempFolder))
                {
                    Directory.Delete(TempFolder, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Error cleaning up temp folder at " + TempFolder, ex);
            }
        }
    }
}
