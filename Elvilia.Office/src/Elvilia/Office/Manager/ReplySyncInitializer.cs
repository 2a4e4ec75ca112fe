using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Ninject;
using NLog;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Office.Contexts.ReplySync;
using Elvilia.Office.Helpers;

namespace Elvilia.Office.Manager
{
    /// <summary>
    /// Runs reply sync in the background: once when started, then again each interval after the
    /// previous run ends, until stopped. The time of the last complete scan is kept in the
    /// "replysync" file of the settings folder, so a restart picks up where the last run stopped.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ReplySyncInitializer
    {
        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private readonly TimeSpan _interval;
        private LoopedActionContext _replySyncLoop;

        [Inject]
        public ReplySyncContext ReplySyncContext { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        public ReplySyncInitializer(TimeSpan interval)
        {
            _interval = interval;
        }

        /// <summary>
        /// Calling it again restarts the loop, so there is never more than one.
        /// </summary>
        public void Initialize()
        {
            Stop();

            // The file stays open for the life of the process; the helper rewrites it after each
            // successful scan.
            if (ReplySyncContext.LastSyncTimeHelper == null)
            {
                var stream = new FileStream(Path.Combine(SettingsManager.FolderPath, "replysync"), FileMode.OpenOrCreate);
                ReplySyncContext.LastSyncTimeHelper = new LastOperationTimeHelper(stream);
            }

            Logger.Info("Starting reply sync every {0}", _interval);
            _replySyncLoop = new LoopedActionContext(SyncReplies, _interval, "ReplySyncLoop");
            _replySyncLoop.ExecuteAsync();
        }

        public void Stop()
        {
            if (_replySyncLoop != null)
            {
                _replySyncLoop.Stop();
                _replySyncLoop = null;
            }
        }

        /// <summary>
        /// The user's "Reply sync" preference is read on every run, so turning it off or on takes
        /// effect at the next run.
        /// </summary>
        private void SyncReplies()
        {
            if (SettingsManager.Preferences.ReplySyncingDisabled)
            {
                Logger.Info("Reply sync is turned off in the preferences; not syncing replies");
                return;
            }

            ReplySyncContext.Execute();
        }
    }
}
