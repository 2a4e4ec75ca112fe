/*
 * Shows trial-status notifications in Outlook: a banner with the days left for users on a trial
 * plan, and a modal dialog once the trial has ended. Initialize shows both right away and
 * subscribes once to the settings manager's user-model updates, so each update re-evaluates them.
 * Two fields keep notifications from repeating: the last days-remaining count shown in the banner,
 * and a flag for the end-of-trial dialog. IsTest together with TestAction replaces the dialog, so
 * that path can be run without opening a window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Interop;
using System.Windows.Threading;
using NLog;
using Elvilia.BigBrotherClient;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Outlook.Addin.Presentation;
using Elvilia.Office.Helpers;
using Elvilia.Office.Presentation;
using Elvilia.Presentation;

namespace Elvilia.Office.Outlook.Addin.Managers
{
    public class TrialNotificationsManager
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// At or below this count the banner uses Mandatory priority, above it Info; for example, 3
        /// days gives Mandatory and 4 gives Info.
        /// </summary>
        public const int DaysRemainingWarningThreshold = 3;

        internal bool IsTest;
        internal Action TestAction;

        public ElviliaAddinModule ElviliaAddinModule { get; set; }

        public SettingsManager SettingsManager { get; set; }

        public Dispatcher Dispatcher { get; set; }

        private bool _initialized;
        /// <summary>
        /// Null means no banner has been shown since the last Initialize.
        /// </summary>
        private int? _lastDaysRemainingShown;
        private bool _endOfTrialNotificationShown;

        public TrialNotificationsManager(ElviliaAddinModule elviliaAddinModule,
            SettingsManager settingsManager, Dispatcher dispatcher)
        {
            ElviliaAddinModule = elviliaAddinModule;
            SettingsManager = settingsManager;
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Allow a new banner to show.
            _lastDaysRemainingShown = null;

            // Show notifications immediately.
            ShowTrialNotifications();

            // The handler is attached only on the first Initialize; later calls only reset the
            // banner state and show again, so updates never trigger it twice.
            if (!_initialized)
            {
                // Attach a handler to update when the user model changes.
                SettingsManager.UserModelUpdated += Safe.Wrap((EventHandler<UserModelUpdatedEventArgs>)
                    ((s, args) => ShowTrialNotifications()));
            }

            _initialized = true;
        }

        internal void ShowTrialNotifications()
        {
            ShowBanner();
            ShowEndOfTrialNotification();
        }

        internal void ShowBanner()
        {
            var trialModel = SettingsManager.TrialStatusModel;
            // The banner is skipped with no trial model, an ended trial, a user not on a trial
            // plan, or the same count as last shown. For example, after 5 is shown, an update
            // still reporting 5 shows nothing, while a drop to 4 shows a new banner.
            if (trialModel == null || trialModel.Ended ||
                _lastDaysRemainingShown == trialModel.DaysRemaining ||
                !SettingsManager.IsUserOnTrialPlan)
            {
                return;
            }

            // The count is recorded so the same count is not shown again until it changes or
            // Initialize resets it.
            _lastDaysRemainingShown = trialModel.DaysRemaining;

            ElviliaAddinModule.ShowNotification(string.Format(
                "You have {0} days left in your Elvilia trial. Click to upgrade now.",
                trialModel.DaysRemaining),
                trialModel.DaysRemaining > DaysRemainingWarningThreshold ? GeneralNotificationBar.Priority.Info : GeneralNotificationBar.Priority.Mandatory,
                ShowUpgradePage);
        }

        internal void ShowEndOfTrialNotification()
        {
            var trialModel = SettingsManager.TrialStatusModel;

            // Requires an ended trial and a lapsed user. The shown flag is never reset, including
            // by Initialize, so the dialog appears at most once per instance.
            if (trialModel == null || !trialModel.Ended ||
                !SettingsManager.IsUserTrialLapsed || _endOfTrialNotificationShown)
            {
                return;
            }

            // The flag is set before the dialog opens, so any call made while it is open returns
            // early.
            _endOfTrialNotificationShown = true;

            if (IsTest)
            {
                TestAction();

                return;
            }

            // The window is built on the Dispatcher's thread, and its owner is set to the handle
            // taken from the active explorer, so the dialog opens as modal over Outlook.
            Safe.Invoke(Dispatcher, () => {
                var notificationWindow = new EndOfTrialNotificationWindow();
                var interopHelper = new WindowInteropHelper(notificationWindow);
                interopHelper.Owner = new OutlookWin32Window(ElviliaAddinModule.OutlookApp.ActiveExplorer()).Handle;
                notificationWindow.ShowDialog();
            });
        }

        /// <summary>
        /// Shows the upgrade page.
        /// </summary>
        private void ShowUpgradePage()
        {
            try
            {
                // Runs from a notification click: the click is logged first, and any failure
                // below, such as a missing user or token, is logged instead of thrown.
                BigBrother.Instance.LogEvent(Event.TrialUpgradeClick);

                // The page URL is built through the gateway from the user's OAuth access token and
                // the upgrade URL.
                var url = UrlConfig.GatewayUrl(SettingsManager.User.OAuth.AccessToken, UrlConfig.UpgradeUrl);

                var window = new BrowserWindow
                {
                    Title = "Elvilia - Outlook - Choose Plan",
                    Width = 1070,
                };

                window.Navigate(url, null, null);

                window.Show();
            }
            catch (Exception ex)
            {
                Logger.Error("Error showing upgrade page", ex);
            }
        }
    }
}
