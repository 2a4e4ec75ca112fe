/*
 * Builds the absolute URLs the program uses by joining base addresses read from appSettings with
 * fixed paths, query strings and fragments. Each base property looks up
 * ConfigurationManager.AppSettings on every access, and the derived URL properties and methods
 * concatenate those bases at call time, so nothing is cached. A few URLs are literal and do not
 * depend on configuration. Methods that embed an access token and client version URL-encode those
 * values before inserting them.
 */
using System;
using System.Configuration;
using System.Web;

namespace Elvilia.Config
{ 
    /// <summary>
    /// class that handles creating valid, contextual URLS for various screens and APIs
    /// </summary>
    public static class UrlConfig
    {
        public enum HelpTopicId
        {
            ErrorInstalling = 93002687
        }

        // App Endpoints
        public static string AppSite
        {
            // Returns null when the key is missing. The derived URLs then start with their path
            // alone, because concatenating null with a string yields the string: AuthenticationUrl
            // would become "/outlook_auth/start".
            get { return ConfigurationManager.AppSettings["AppSite"]; }
        }

        /// <summary>
        /// Each endpoint property is a direct appSettings lookup keyed by the property's own name,
        /// with no trailing-slash handling. A configured value ending in '/' therefore gives a
        /// double slash in every URL built from it.
        /// </summary>
        public static string S3Endpoint
        {
            get { return ConfigurationManager.AppSettings["S3Endpoint"]; }
        }

        public static string S3LoggingEndpoint
        {
            get { return ConfigurationManager.AppSettings["S3LoggingEndpoint"]; }
        }

        public static string LumberjackApi
        {
            get { return ConfigurationManager.AppSettings["LumberjackApi"]; }
        }

        public static string IdentityApi
        {
            get { return ConfigurationManager.AppSettings["IdentityApi"]; }
        }

        public static string PresentationApi
        {
            get { return ConfigurationManager.AppSettings["PresentationApi"]; }
        }

        public static string MailMergeApi
        {
            get { return ConfigurationManager.AppSettings["MailMergeApi"]; }
        }

        public static string AccountCompletionApi
        {
            get { return ConfigurationManager.AppSettings["AccountCompletionApi"]; }
        }

        public static string TrackingHost
        {
            get { return ConfigurationManager.AppSettings["TrackingHost"]; }
        }

        public static string AvailabilitiesApi
        {
            get { return ConfigurationManager.AppSettings["AvailabilitiesApi"]; }
        }

        public static string AvalancheApi
        {
            get { return ConfigurationManager.AppSettings["AvalancheApi"]; }
        }

        public static string SavalasApi
        {
            get { return ConfigurationManager.AppSettings["SavalasApi"]; }
        }

        public static string MezcalApi
        {
            get { return ConfigurationManager.AppSettings["MezcalApi"]; }
        }

        public static string BigBrotherApi
        {
            get { return ConfigurationManager.AppSettings["BigBrotherApi"]; }
        }

        public static string MonitorLizardApi
        {
            get { return ConfigurationManager.AppSettings["MonitorLizardApi"]; }
        }
        public static string GregorApi
        {
            get { return ConfigurationManager.AppSettings["GregorApi"]; }
        }

        // App resource URLs
        public static string LumberjackEndpointUrl
        {
            // Both log URLs hang off LumberjackApi: a base of B gives B/messages and
            // B/upload_parameters.
            get { return LumberjackApi + "/messages"; }
        }

        public static string LumberjackUploadParamsUrl
        {
            get { return LumberjackApi + "/upload_parameters"; }
        }

        public static string AuthenticationUrl
        {
            get { return AppSite + "/outlook_auth/start"; }
        }

        public static string AccountCompletionUrl
        {
            get { return AccountCompletionApi + "/onboarding/outlook"; }
        }

        public static string AccountCompletionTrackEmailSentUrl
        {
            get { return AccountCompletionApi + "/onboarding/outlook/events"; }
        }

        public static string UsersApiUrl
        {
            get { return AppSite + "/api/v1/users"; }
        }

        public static string EventsFeedUrl
        {
            get { return MezcalApi + "/events_feed"; }
        }

        public static string AccountUrl
        {
            get { return AppSite + "/account"; }
        }

        public static string TrackingReportsUrl
        {
            get { return AppSite + "/reports/tracking"; }
        }

        public static string InsertAvailabilityUrl
        {
            get { return GregorApi + "/gregor"; }
        }

        /// <summary>
        /// Inserts authToken verbatim after auth_token=, so the caller must pass a value that is
        /// already valid inside a query string.
        /// </summary>
        public static string CreateUploadParameters(string authToken)
        {
            return String.Format("{0}/upload_parameters?auth_token={1}", IdentityApi, authToken);
        }

        public static string TemplatesUrl
        {
            get { return AppSite + "/template_library"; }
        }

        public static string RecentTemplatesUrl
        {
            get { return SavalasApi + "/api/recent_templates"; }
        }

        public static string UpgradeUrl
        {
            get { return AppSite + "/account/upgrade"; }
        }

        public static string SetupSalesforceUrl
        {
            get { return AppSite + "/outlook_auth/setup_salesforce"; }
        }

        public static string SalesforceSidebarUrl
        {
            get { return AppSite + "/api/v1/crm/sidebar"; }
        }

        public static string ConnectSalesforceUrl
        {
            get { return AppSite + "/experimental/salesforce_connect"; }
        }

        public static string EnterpriseUpgradeUrl
        {
            get { return AppSite + "/experimental/enterprise_upgrade"; }
        }

        /// <summary>
        /// Already carries a query string, so anything appended to it must start with '&amp;', not
        /// '?'.
        /// </summary>
        public static string ReferralUrl
        {
            get { return AppSite + "/account/invites?utm_campaign=referral"; }
        }

        public static string GetClickToCallInSalesforceUrl
        {
            // Fixed external addresses that do not depend on configuration and already carry utm
            // parameters.
            get { return "http://www.vendor.example/salesforce-click-to-call?utm_source=outlook&utm_medium=app"; }
        }

        public static string HelpUrl
        {
            get { return "http://www.vendor.example/outlook/faq/?utm_source=outlook&utm_medium=app"; }
        }

        public static string HelpTopicUrlFormat
        {
            // The format ends at a '-' after a single {0} slot. For example,
            // string.Format(HelpTopicUrlFormat, (int)HelpTopicId.ErrorInstalling) gives a URL
            // ending in /entries/93002687-.
            get { return "https://help.vendor.example/entries/{0}-"; }
        }

        public static string GatewayUrl(string accessToken, string destUrl)
        {
            const string utmSource = "utm_source=outlook&utm_medium=app";
            // Chooses the separator by whether destUrl already has a query: "/a" becomes
            // "/a?utm_source=outlook&utm_medium=app", while "/a?x=1" becomes
            // "/a?x=1&utm_source=outlook&utm_medium=app". destUrl must not be null, since Contains
            // would throw.
            destUrl += destUrl.Contains("?") ? "&" : "?";
            destUrl += utmSource;
            // The token and the whole tagged destination are URL-encoded so that their own '&',
            // '=' and '#' cannot split the gateway's parameters. Both values sit after '#', which
            // browsers do not send in the HTTP request.
            return string.Format("{0}/gateway#access_token={1}&dest_url={2}", AppSite, HttpUtility.UrlEncode(accessToken), HttpUtility.UrlEncode(destUrl));
        }

        public static string CreateMailMergeUrl(string accessToken, string clientVersion)
        {
            // Targets the #create route of the mail-merge app. The query sits inside the fragment,
            // with the token and client version encoded.
            return string.Format("{0}/#create?access_token={1}&platform=outlook&client_version={2}",
                MailMergeApi, HttpUtility.UrlEncode(accessToken), HttpUtility.UrlEncode(clientVersion));
        }

        public static string AllMailMergesUrl(string accessToken, string clientVersion)
        {
            return string.Format("{0}/#list?access_token={1}&platform=outlook&client_version={2}",
                MailMergeApi, HttpUtility.UrlEncode(accessToken), HttpUtility.UrlEncode(clientVersion));
        }

        public static string MailMergeDetailsUrl(string accessToken, int campaignId, string clientVersion)
        {
            // campaignId is formatted as a plain integer into the route segment and needs no
            // encoding. The three mail-merge URLs differ only in their route.
            return string.Format("{0}/#details/{1}?access_token={2}&platform=outlook&client_version={3}",
                MailMergeApi, campaignId, HttpUtility.UrlEncode(accessToken), HttpUtility.UrlEncode(clientVersion));
        }
    }
}
