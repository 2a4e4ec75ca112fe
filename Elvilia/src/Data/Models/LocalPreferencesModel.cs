using System;
using Newtonsoft.Json;
using Elvilia.Data.Models.Tutorials;
using Elvilia.StateMachine;

namespace Elvilia.Data.Models
{
    public class LocalPreferencesModel
    {
        /// <summary>
        /// These defaults apply to a fresh file and to any key absent from stored JSON, since
        /// deserialization only overwrites keys that are present.
        /// </summary>
        public LocalPreferencesModel()
        {
            IsEventsPaneVisible = true;
            IsSalesforcePaneVisible = true;
            ReplySyncingDisabled = false;
            TemplateLoadingDisabled = false;
            AreNotificationsEnabled = true;
            ShouldWarnEmailingOffline = true;
            TrackTemplateLinks = false;
            IsEmailTrackingEnabled = true;
            StickyTracking = false;
            LocalTutorialState = new LocalTutorialState();
            LastDumpCollection = null;
			// Starting in States.Default means a missing "elvilia_state" key does not leave the
			// state at the enum's zero value.
			State = States.Default;
        }

		/// <summary>
		/// Current state of the application
		/// </summary>
		[JsonProperty("elvilia_state")]
		public virtual States State { get; set; }

		/// <summary>
		/// The windows installer JWT token.
		/// </summary>
		[JsonProperty("install_token")]
        public virtual string InstallToken { get; set; }

        /// <summary>
        /// The email address used to validate the user.
        /// </summary>
        [JsonProperty("validation_email")]
        public virtual string ValidationEmail { get; set; }

        /// <summary>
        /// The last time the logs were uploaded.
        /// </summary>
        [JsonProperty("last_log_upload")]
        public virtual DateTime? LastLogUpload { get; set; }

        /// <summary>
        /// The local equivalent of the log_email_to_salesforce field on the Preference object
        /// </summary>
        [JsonProperty("log_email_to_salesforce_enabled")]
        public virtual bool IsLogEmailToSalesforceEnabled { get; set; }

        /// <summary>
        /// Local Events Pane state
        /// </summary>
        [JsonProperty("events_pane_visible")]
        public virtual bool IsEventsPaneVisible { get; set; }

        /// <summary>
        /// Local Salesforce Pane state
        /// </summary>
        [JsonProperty("salesforce_pane_visible")]
        public virtual bool IsSalesforcePaneVisible { get; set; }

        /// <summary>
        /// Local setting used to prevent & enable Big Brother (gmail cert manager) updates.
        /// </summary>
        [JsonProperty("reply_syncing_disabled")]
        public virtual bool ReplySyncingDisabled { get; set; }

        /// <summary>
        /// Local setting used to prevent & enable Big Brother (gmail cert manager) updates.
        /// </summary>
        [JsonProperty("big_brother_disabled")]
        public virtual bool BigBrotherDisabled { get; set; }

        /// <summary>
        /// When true, templates will slowly fetch only the subject and preview html only on startup
        /// </summary>
        [JsonProperty("template_loading_disabled")]
        public virtual bool TemplateLoadingDisabled { get; set; }

        /// <summary>
        /// When true, upadated events and emails will cause balloon notications to appear in the lower right corner.
        /// </summary>
        [JsonProperty("notifications_enabled")]
        public virtual bool AreNotificationsEnabled { get; set; }

        /// <summary>
        /// No longer used in favour of per event NotificationsModel
        /// </summary>
        [JsonProperty("notifications_flag_deprecated")]
        public virtual bool LocalNotificationFlagIsDeprecated { get; set; }

        /// <summary>
        /// Defaults to true in the constructor.
        /// </summary>
        [JsonProperty("warn_emailing_offline")]
        public virtual bool ShouldWarnEmailingOffline { get; set; }

        [JsonProperty("track_template_links")]
        public virtual bool TrackTemplateLinks { get; set; }

        [JsonProperty("email_tracking_enabled")]
        public virtual bool IsEmailTrackingEnabled { get; set; }

        [JsonProperty("sticky_tracking")]
        public virtual bool StickyTracking { get; set; }

        /// <summary>
        /// Created in the constructor so it is not null unless the stored JSON holds null for it.
        /// </summary>
        [JsonProperty("local_tutorial_state")]
        public virtual LocalTutorialState LocalTutorialState { get; set; }

        /// <summary>
        /// This value is no longer used for driving when we show the new user tutorials. Users
        /// that have yet to download attachments, calendar events, or notes have the draft icon hint
        /// and settings tutorial forced on them in SettingsModel.UpdateTutorialStatus().
        /// </summary>
        [JsonProperty("install_time")]
        public virtual DateTime? InstallTime { get; set; }

        /// <summary>
        /// Null means no collection has been recorded yet.
        /// </summary>
        [JsonProperty("last_dump_collection")]
        public virtual DateTime? LastDumpCollection { get; set; }
    }
}
