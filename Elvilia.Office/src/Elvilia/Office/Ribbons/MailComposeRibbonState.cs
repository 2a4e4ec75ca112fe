using Elvilia.Data.Models;
using Elvilia.Data.Settings;

namespace Elvilia.Office.Ribbons
{
    /// <summary>
    /// The tracking and log-to-Salesforce toggles of one message being composed, in a compose
    /// window or as an inline reply. Each toggle starts from the local preferences and then holds
    /// what the user chose for this message only.
    /// </summary>
    public class MailComposeRibbonState
    {
        private bool? _isTrackingChecked;
        private bool? _isLogToSalesforceChecked;

        /// <summary>
        /// Read each time a toggle has not been set yet, so a change to the preferences reaches a
        /// message whose toggles the user has not touched.
        /// </summary>
        public LocalPreferences Preferences { get; set; }

        /// <summary>
        /// Starts on when tracking is enabled in the preferences, or when sticky tracking keeps
        /// it on for every new message.
        /// </summary>
        public bool IsTrackingChecked
        {
            get
            {
                return _isTrackingChecked ??
                       (Preferences != null && (Preferences.StickyTracking || Preferences.IsEmailTrackingEnabled));
            }
            set { _isTrackingChecked = value; }
        }

        public bool IsLogToSalesforceChecked
        {
            get { return _isLogToSalesforceChecked ?? (Preferences != null && Preferences.IsLogEmailToSalesforceEnabled); }
            set { _isLogToSalesforceChecked = value; }
        }

        /// <summary>
        /// Writes the toggles into the message's feature flags: tracking makes it a tracked mail
        /// with open tracking, log to Salesforce has the backend update the CRM. A toggle the
        /// user's plan hides counts as off. The other flags (links, attachments, templates) are
        /// left as the contexts that set them left them.
        /// </summary>
        public void ApplyTo(FeatureFlags featureFlags, SettingsManager settingsManager)
        {
            var isTracked = IsTrackingChecked && settingsManager.IsEmailTrackingEnabled;
            featureFlags.IsTrackingActive = isTracked;
            featureFlags.IsOpenTrackingActive = isTracked;

            featureFlags.IsAutoUpdateCrmActive = IsLogToSalesforceChecked
                                                 && settingsManager.IsSalesforceActivated
                                                 && settingsManager.HasCrmIntegrationEnabledPolicy;
        }
    }
}
