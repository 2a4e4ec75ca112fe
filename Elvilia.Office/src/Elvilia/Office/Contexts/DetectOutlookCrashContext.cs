/*
 * Searches the Windows event log for Outlook crash records newer than the last crash time stored
 * in a "crashcheck" file, and logs and reports each one. If any crash is found, it starts a log
 * upload that includes the event logs and saves the newest handled time. Execute checks its
 * dependency and then catches and logs every error raised by the search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using Ninject;
using Ninject.Extensions.Logging;
using Elvilia.BigBrotherClient;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Office.Helpers;

namespace Elvilia.Office.Contexts
{
    public class DetectOutlookCrashContext : ContextBase
    {
        [Inject]
        public ILogger Logger { get; set; }
        [Inject]
        public UploadLogsContext UploadLogsContext { get; set; }
        [Inject]
        public BigBrother BigBrother { get; set; }
        public Stream LastCrashTimeStream { get; set; }

        public DateTime? StartTime { get; set; }

        public override void Execute()
        {
            // Checked outside the try, so a missing upload context throws to the caller instead of
            // being logged.
            UploadLogsContext.ThrowInvalidOperationIfNull("UploadLogsContext cannot be null");

            try
            {
                SearchEventLogForCrashes();
            }
            catch (System.Exception e)
            {
                Logger.ErrorException("Error searching windows events for outlook crashes", e);
            }
        }

        /// <summary>
        /// Kept apart from Execute, whose catch it runs in: where the event log types are absent
        /// (Mono), this call is what fails.
        /// </summary>
        private void SearchEventLogForCrashes()
        {
            // A stream set by the caller is used in place of the file and is disposed here too.
            // OpenOrCreate creates an empty file on the first run.
            using (var fileStream = LastCrashTimeStream ?? new FileStream(Path.Combine(SettingsManager.FolderPath, "crashcheck"), FileMode.OpenOrCreate))
            {
                var lastOperationTimeHelper = new LastOperationTimeHelper(fileStream);
                // The stored time is converted to local time before it is compared with each
                // record's TimeCreated.
                var lastCrashTime = lastOperationTimeHelper.CalculateLastOperationTime().ToLocalTime();
                using (var eventLogHelper = new EventLogHelper())
                {
                    var levels = new[] {
                        EventLogHelper.LogLevel.Error,
                        EventLogHelper.LogLevel.Critical,
                        EventLogHelper.LogLevel.Warning
                    }.ToList();
                    // Without StartTime the window is the last 24 hours. Records must also be
                    // newer than the stored crash time, so a crash already handled is not reported
                    // again on a later run.
                    var crashedEvents = eventLogHelper.QueryEventLog(StartTime ?? DateTime.UtcNow.AddHours(-24), DateTime.UtcNow, levels)
                        .Where(r => r.TimeCreated != null && r.TimeCreated.Value > lastCrashTime && IsOutlookCrash(r));

                    DateTime? lastFound = null;

                    foreach (var crashedEvent in crashedEvents)
                    {
                        Logger.Fatal("Past Outlook crash detected. Time: {0}. Description: {1}", crashedEvent.TimeCreated, crashedEvent.FormatDescription());
                        // This ends as the time of the last record enumerated, and that time is
                        // written back as the new stored time.
                        lastFound = crashedEvent.TimeCreated;

                        BigBrother.LogEvent(Event.PastOutlookCrashDetected,
                                new Dictionary<string, object> { { "TimeOfCrash", crashedEvent.TimeCreated } });
                    }

                    // The upload is started once per run, however many crashes were found, and
                    // only when at least one was found.
                    if (lastFound.HasValue)
                    {
                        UploadLogsContext.IncludeWindowsEventLogs = true;
                        UploadLogsContext.ExecuteAsync();
                        lastOperationTimeHelper.UpdateLastOperationTime(lastFound);
                    }
                }
            }
        }

        private static bool IsOutlookCrash(EventRecord eventRecord)
        {
            return eventRecord != null && (IsOutlookHang(eventRecord) || IsOutlookApplicationError(eventRecord) || IsOutlookUnhandledException(eventRecord));
        }

        /// <summary>
        /// Event 1002 is the Windows application-hang record, and here it must mention OUTLOOK.EXE.
        /// </summary>
        private static bool IsOutlookHang(EventRecord eventRecord)
        {
            return eventRecord.Id.Equals(1002) && PropertiesContains(eventRecord, "OUTLOOK.EXE");
        }

        private static bool IsOutlookApplicationError(EventRecord eventRecord)
        {
            return eventRecord.Id.Equals(1000) && PropertiesContains(eventRecord, "OUTLOOK.EXE");
        }

        /// <summary>
        /// Event 1026 counts only when it names OUTLOOK.EXE and also carries the
        /// unhandled-exception termination text.
        /// </summary>
        private static bool IsOutlookUnhandledException(EventRecord eventRecord)
        {
            return eventRecord.Id.Equals(1026) && PropertiesContains(eventRecord, "OUTLOOK.EXE") &&
                PropertiesContains(eventRecord, "The process was terminated due to an unhandled exception");
        }

        /// <summary>
        /// Matches substrings without regard to case, and only in properties whose values are
        /// strings. Other values are skipped.
        /// </summary>
        private static bool PropertiesContains(EventRecord eventRecord, string text)
        {
            return eventRecord.Properties.Any(p => (p.Value is string) && ((string)p.Value).ToLowerInvariant().Contains(text.ToLowerInvariant()));
        }
    }
}
