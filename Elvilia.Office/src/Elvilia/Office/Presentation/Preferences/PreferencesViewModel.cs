/*
 * Backs a preferences dialog. The constructor copies account-level preferences from
 * SettingsManager.User.Preferences and machine-local ones from SettingsManager.Preferences into
 * editable properties. Equals and EqualsLocal compare those copies with each store, and HasChanged
 * and HasLocalChanges are built on them. SaveCommand runs UpdatePreferencesModel, which writes the
 * account values back, saves the settings and pushes them to the server through
 * UserPreferencesService, then writes and saves the local values. The window passed to the command
 * closes only when every step succeeds, and _serverUpdatePending carries an unfinished server
 * update over to the next save attempt.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Ninject;
using NLog;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Presentation.Command;
using Elvilia.Office.Properties;
using Elvilia.Services;
using System.Windows.Input;

namespace Elvilia.Office.Presentation.Preferences
{
    [ExcludeFromCodeCoverage]
    public class PreferencesViewModel
    {
        #region Properties

        static Logger Logger
        {
            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
            get
            {
                // The logger is created on first use and kept in a static field, so every instance
                // shares it.
                return _logger ?? (_logger = LogManager.GetCurrentClassLogger());
            }
        }

        #region Injected Properties

        [Inject]
        public UserPreferencesService UserPreferencesService { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        /// <summary>
        /// The constructor does not set this property, so injection must fill it before
        /// UpdatePreferencesModel saves any local change.
        /// </summary>
        [Inject]
        public LocalPreferences LocalPreferences { get; set; }

        #endregion

        #region User Preference Properties

        /// <summary>
        /// TrackTemplateLinks, StickyTracking and ReplySync map to local settings; the other
        /// properties map to the account preferences.
        /// </summary>
        public bool EventNotifications { get; set; }
        public bool TrackTemplateLinks { get; set; }
        public bool SenderEvents { get; set; }
        public bool ColleagueEvents { get; set; }
        public bool IncludeBcc { get; set; }
        /// <summary>
        /// ReplySync is the inverse of the stored ReplySyncingDisabled flag, and it is inverted
        /// again wherever it is read from, compared with or written to the store.
        /// </summary>
        public bool ReplySync { get; set; }
        public bool StickyTracking { get; set; }
        public string BccEmail { get; set; }
        #endregion

        public Visibility DebugPrefsVisibility
        {
            get
            {
                // Diagnostic mode shows the debug preferences; Collapsed also removes them from
                // the layout instead of leaving blank space.
                return SettingsManager.IsDiagnostic ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region Constructor(s)

        public PreferencesViewModel(SettingsManager settings, UserPreferencesService service)
        {
            SettingsManager = settings;
            UserPreferencesService = service;

            var pref = settings.User.Preferences;
            var local = settings.Preferences;

            EventNotifications = pref.EventNotifications;
            TrackTemplateLinks = local.TrackTemplateLinks;
            SenderEvents = pref.SenderEvents;
            ColleagueEvents = pref.ColleagueEvents;
            IncludeBcc = pref.IncludeBcc;
            ReplySync = !local.ReplySyncingDisabled;
            StickyTracking = local.StickyTracking;
            // A null stored address becomes an empty string, so the editable value is never null.
            BccEmail = pref.BccEmail ?? string.Empty;
        }

        #endregion

        #region Command(s)

        public bool HasChanged
        {
            get
            {
                // Only the five account fields compared by Equals count here; local settings are
                // covered by HasLocalChanges.
                return !Equals(SettingsManager.User.Preferences);
            }
        }

        public bool HasLocalChanges
        {
            get
            {
                return !EqualsLocal(SettingsManager.Preferences);
            }
        }

        /// <summary>
        /// BccEmail uses ordinal string equality, so a difference in letter case alone counts as a
        /// change.
        /// </summary>
        public bool Equals(ElviliaModel.PreferencesModel preferences)
        {
            return
                preferences.EventNotifications == EventNotifications &&
                preferences.IncludeBcc == IncludeBcc &&
                preferences.BccEmail == BccEmail &&
                preferences.SenderEvents == SenderEvents &&
                preferences.ColleagueEvents == ColleagueEvents;
        }

        public bool EqualsLocal(LocalPreferencesModel preferences)
        {
            return
                preferences.TrackTemplateLinks == TrackTemplateLinks &&
                preferences.StickyTracking == StickyTracking &&
                preferences.ReplySyncingDisabled == !ReplySync;
        }

        public ICommand SaveCommand
        {
            get
            {
                // The command is created once and cached. Its parameter is cast to Window, so it
                // must be the hosting window, and a failed save leaves that window open for
                // another try.
                return _saveCommand ?? (_saveCommand = new RelayCommand(
                    (arg) =>
                        {
                            if (UpdatePreferencesModel())
                            {
                                ((Window)arg).Close();    
                            }
                        }));
            }
        }

        public bool UpdatePreferencesModel()
        {
            // A server update that failed is owed until it succeeds, though the in-memory
            // preferences already hold the new values.
            if (HasChanged || _serverUpdatePending)
            {
                // This is set first, so any early return below leaves it on. For example, after a
                // network failure the edited values already match User.Preferences and HasChanged
                // is false, so only this flag makes the next save retry.
                _serverUpdatePending = true;
                var pref = SettingsManager.User.Preferences;

                pref.EventNotifications = EventNotifications;
                pref.SenderEvents = SenderEvents;
                pref.ColleagueEvents = ColleagueEvents;
                pref.IncludeBcc = IncludeBcc;
                pref.BccEmail = BccEmail;

                try
                {
                    // The settings are saved to disk before the server is contacted, so a disk
                    // failure stops the server update.
                    SettingsManager.Save();
                }
                catch(Exception e)
                {
                    Logger.Error("Could not save user preferences", e);
                    MessageBox.Show(Resources.GenericErrorMessage, "Elvilia");
                    return false;
                }

                // Reading Result blocks the UI thread until the server replies; a request that
                // cannot reach the server faults the task and counts as a failed update.
                if (!UserPreferencesService.Update(SettingsManager.User.Preferences).ContinueWith(t => !t.IsFaulted && t.Result).Result)
                {
                    Logger.Info("Network exception when saving preferences");
                    MessageBox.Show(Resources.NetworkErrorMessage, "Elvilia");
                    return false;
                }
                // The flag is cleared only after both the disk save and the server update have
                // succeeded.
                _serverUpdatePending = false;
            }

            // Checked after the server branch, which leaves the local preferences untouched.
            if (HasLocalChanges)
            {
                // All three local values are written together, even if only one of them differs.
                SettingsManager.Preferences.TrackTemplateLinks = TrackTemplateLinks;
                SettingsManager.Preferences.StickyTracking = StickyTracking;
                SettingsManager.Preferences.ReplySyncingDisabled = !ReplySync;

                try
                {
                    // Local values are persisted through the injected LocalPreferences and not
                    // through SettingsManager.Save.
                    LocalPreferences.Save();
                }
                catch (Exception e)
                {
                    Logger.Error("Could not save local preferences", e);
                    MessageBox.Show(Resources.GenericErrorMessage, "Elvilia");
                    return false;
                }
            }

            // The method also returns true when nothing changed, so saving an unedited dialog
            // still closes it.
            return true;
        }

        #endregion

        #region Non-Public Members

        #region Field(s)

        static Logger _logger;
        ICommand _saveCommand;
        bool _serverUpdatePending;

        #endregion

        #endregion
    }
}
