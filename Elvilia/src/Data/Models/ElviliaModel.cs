/*
 * Describes the signed-in user as JSON gives it: identity, OAuth tokens, push channel settings,
 * preferences, policies, team and capability set. Snake_case keys map through JsonProperty, and
 * members without one bind by their own name, which Newtonsoft matches case-insensitively when
 * reading. Helper methods walk the nested capability and preference objects to answer yes/no
 * questions, such as whether Salesforce is active. TokenRefreshProcessor reads the OAuth part to
 * schedule token refreshes.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class ElviliaModel
    {
        public UserModel User { get; set; }

        public class UserModel
        {
            public int Id { get; set; }
            public string Email { get; set; }
            public string Domain
            {
                get
                {
                    if (Email != null)
                    {
                        var atIndex = Email.IndexOf('@');
                        if ((atIndex >= 0) && (atIndex < (Email.Length - 1)))
                        {
                            return Email.Substring(atIndex + 1);
                        }
                    }
                    return null;
                }
            }
            public string Name { get; set; }
            /// <summary>
            /// TokenRefreshProcessor reads OAuth.RefreshToken and OAuth.ExpiresIn from here to pick
            /// its first refresh interval.
            /// </summary>
            public OAuthModel OAuth { get; set; }
            [JsonProperty("authentication_token")]
            public string AuthenticationToken { get; set; }
            [JsonProperty("track_id")]
            public string TrackId { get; set; }
            [JsonProperty("elvilia_internal")]
            public bool ElviliaInternal { get; set; }
            [JsonProperty("capability_set")]
            public CapabilitySetModel CapabilitySet { get; set; }
            public PushModel Push { get; set; }
            public PreferencesModel Preferences { get; set; }
            [JsonIgnore]
            private PoliciesModel _policies;
            /// <summary>
            /// The getter creates an empty PoliciesModel on first read, so Policies is never null
            /// after a get, and a payload without policies reads as every flag false.
            /// </summary>
            public PoliciesModel Policies
            {
                get { return _policies ?? (_policies = new PoliciesModel()); }
                set { _policies = value; }
            }
            public TeamModel Team { get; set; }

            [JsonProperty("mailbox_type")]
            public string MailboxType { get; set; }

            [JsonProperty("do_not_update")] public bool DoNotUpdate { get; set; }

            /// <summary>
            /// True only when the capability set has crm_api_integration enabled and
            /// Preferences.CrmService equals "salesforce". The comparison is ordinal and
            /// case-sensitive, so "Salesforce" gives false.
            /// </summary>
            public bool IsSalesforceActivated()
            {
                return CapabilitySet != null && CapabilitySet.HasCrmApiIntegration()
                    && Preferences != null && Preferences.CrmService == "salesforce";
            }
        }

        public class OAuthModel
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }
            [JsonProperty("refresh_token")]
            public string RefreshToken { get; set; }
            [JsonProperty("expires_in")]
            public int? ExpiresIn { get; set; }
            public string Client { get; set; }
        }

        public class PushModel
        {
            [JsonProperty("subscribe_key")]
            public string SubscribeKey { get; set; }
            [JsonProperty("cipher_key")]
            public string CipherKey { get; set; }
            [JsonProperty("channel")]
            public string Channel { get; set; }
        }

        public class PreferencesModel
        {
            [JsonProperty("crm_service")]
            public string CrmService { get; set; }
            [JsonProperty("event_notification")]
            public bool EventNotifications { get; set; }
            [JsonProperty("owner_events")]
            public bool SenderEvents { get; set; }
            [JsonProperty("domain_events")]
            public bool ColleagueEvents { get; set; }
            [JsonProperty("include_bcc")]
            public bool IncludeBcc { get; set; }
            [JsonProperty("bcc_email")]
            public string BccEmail { get; set; }
        }

        public class PoliciesModel
        {
            [JsonProperty("hide_tracking")]
            public bool HideTracking { get; set; }
            [JsonProperty("hide_campaigns")]
            public bool HideCampaigns { get; set; }
            [JsonProperty("hide_link_tracking")]
            public bool HideLinkTracking { get; set; }
            [JsonProperty("hide_crm_integration")]
            public bool HideCrmIntegration { get; set; }
            [JsonProperty("show_salesforce_click_to_call")]
            public bool ShowSalesforceClickToCall { get; set; }
        }

        public class TeamModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public class CapabilitySetModel
        {
            public string Name { get; set; }
            public string Description { get; set; }
            [JsonProperty("capabilities")]
            public CapabilitiesModel Capabilities { get; set; }

            /// <summary>
            /// These shortcuts give null when Capabilities or the entry is missing, so the checks
            /// below need no nesting of their own.
            /// </summary>
            [JsonIgnore]
            private CapabilityModel CrmApiIntegration
            {
                get { return Capabilities != null ? Capabilities.CrmApiIntegration : null; }
            }

            [JsonIgnore]
            private CapabilityModel CrmInteractive
            {
                get { return Capabilities != null ? Capabilities.CrmInteractive : null; }
            }

            public bool HasCrmApiIntegration()
            {
                // A missing crm_api_integration entry counts as disabled.
                return CrmApiIntegration != null ? CrmApiIntegration.Enabled : false;
            }

            public bool HasCrmSidebarCapability()
            {
                // && binds tighter than ?:, so this reads (API integration on && crm_interactive
                // present) ? crm_interactive.enabled : false. The sidebar therefore needs both
                // capabilities enabled.
                return (HasCrmApiIntegration() && CrmInteractive != null ? CrmInteractive.Enabled : false);
            }

            public bool IsAttachmentTrackingEnabled()
            {
                return Capabilities != null ? Capabilities.AttachmentTracking.Enabled : false;
            }

            public bool IsPresentationTrackingEnabled()
            {
                return Capabilities != null ? Capabilities.PresentationTracking.Enabled : false;
            }

            public bool HasMailMergeCapability()
            {
                return Capabilities != null ? Capabilities.Campaign.Enabled : false;
            }
        }

        public class CapabilityModel
        {
            [JsonProperty("enabled")]
            public bool Enabled { get; set; }
        }

        /// <summary>
        /// Each key holds an object like { "enabled": true }, and a key absent from the payload
        /// leaves its property null.
        /// </summary>
        public class CapabilitiesModel
        {
            [JsonProperty("crm_api_integration")]
            public CapabilityModel CrmApiIntegration { get; set; }
            [JsonProperty("crm_interactive")]
            public CapabilityModel CrmInteractive { get; set; }
            [JsonProperty("attachment_tracking")]
            public CapabilityModel AttachmentTracking { get; set; }
            [JsonProperty("presentation_tracking")]
            public CapabilityModel PresentationTracking { get; set; }
            [JsonProperty("campaign")]
            public CapabilityModel Campaign { get; set; }
        }
    }
}
