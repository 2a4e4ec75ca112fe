/*
 * Uploads logs when the server settings enable the "outlook_upload_logs" availability, always
 * including Windows event logs. Extra history covers the whole days since the last successful
 * upload, capped at five, or five when no upload was recorded. A success stores the current time
 * in the saved preferences, and a failure throws.
 */
using Ninject;
using NLog;
using System;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Office.Helpers;

namespace Elvilia.Office.Contexts
{
    public class LogUploadMonitorContext : ContextBase
    {
        [Inject]
        public SettingsManager SettingsManager { get; set; }

        [Inject]
        public UploadLogsContext UploadLogsContext { get; set; }

        public override void Execute()
        {
            if (SettingsManager.HasThisAvailability("outlook_upload_logs"))
            {
                Logger.Info("Server-triggered log upload started");

                UploadLogsContext.IncludeWindowsEventLogs = true;

                if (SettingsManager.Preferences.LastLogUpload != null)
                {
                    // Days counts whole days only: 3.7 days ago gives 3 and 10 days gives 5 after
                    // the cap, while an upload less than a day ago adds no extra days.
                    var daysSinceUpload = DateTime.Now.Subtract(SettingsManager.Preferences.LastLogUpload.Value).Days;
                    UploadLogsContext.AdditionalHistoryDays = Math.Min(daysSinceUpload, 5);
                }
                else
                {
                    // Add a max of the last 5 days of history (most likely previous installation could have had
                    // this setting disabled).
                    UploadLogsContext.AdditionalHistoryDays = 5;
                }
                
                UploadLogsContext.Execute();

                // The timestamp moves only on success, so after a failure the next run counts
                // again from the last successful upload.
                if (UploadLogsContext.Success)
                {
                    Logger.Info("Server-triggered log upload succeeded");
                    SettingsManager.Preferences.LastLogUpload = DateTime.Now;
                    SettingsManager.Preferences.Save();
                }
                else
                {
                    throw new Exception("Log upload failed");
                }
            }
        }
    }
}
