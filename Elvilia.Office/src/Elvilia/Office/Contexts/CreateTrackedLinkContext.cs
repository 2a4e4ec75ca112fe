/*
 * Turns a target URL into a redirect link on the tracking host and inserts it as HTML at the
 * cursor of a mail being composed. TargetUrl normalizes Url once and caches it, LinkKey hashes the
 * target, the mail's TrackKey and Index into a per-link key, and GenerateLinkTrackerUrl joins
 * these under a /tt/ path with the target's host, path, query and fragment appended. Execute
 * checks TrackId, MailItemWrapper, its TrackKey and Url, inserts the markup and marks link
 * tracking active.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Contexts
{
    public class CreateTrackedLinkContext : ContextBase
    {
        public string Url { get; set; }
        /// <summary>
        /// Cached on first read, so changing Url afterwards changes neither TargetUrl nor LinkKey.
        /// </summary>
        private Uri _targetUrl;

        public Uri TargetUrl
        {
            get
            {
                _targetUrl = _targetUrl ?? Url.NormalizeFromString();
                return _targetUrl;
            }
        }

        public string DisplayText { get; set; }

        public string Title { get; set; }

        public bool ShouldOpenInNewWindow { get; set; }

        public string TrackId { get; set; }

        private string _linkKey;

        public MailItemWrapper MailItemWrapper { get; set; }

        public IMailComposeInspectorWrapper InspectorWrapper { get; set; }

        public IExplorerWrapper ExplorerWrapper { get; set; }
        /// <summary>
        /// Mixed into LinkKey so that the same URL inserted more than once in one mail can get
        /// distinct keys.
        /// </summary>
        public int Index { get; set; }

        public string LinkKey
        {
            get
            {
                _linkKey = _linkKey ?? string.Format("{0}{1}{2}", TargetUrl, MailItemWrapper.TrackKey, Index).ToHexDigest().ToLower();
                return _linkKey;
            }
        }

        public string GenerateLinkTrackerUrl()
        {
            var rest = new StringBuilder();
            // User info and a non-default port are carried over so that the redirect still names
            // the exact target.
            if (!string.IsNullOrWhiteSpace(TargetUrl.UserInfo))
            {
                rest.Append(TargetUrl.UserInfo).Append("@");
            }
            rest.Append(TargetUrl.Host);
            if (TargetUrl.Port > 0 && !TargetUrl.IsDefaultPort)
            {
                rest.Append(":" + TargetUrl.Port);
            }
            rest.Append(TargetUrl.PathAndQuery);
            rest.Append(TargetUrl.Fragment);
            return new UriBuilder(TargetUrl.Scheme, UrlConfig.TrackingHost)
            {
                Path = string.Format("/tt/{0}/{1}/{2}/", TrackId, MailItemWrapper.TrackKey, LinkKey)
            } + rest.ToString();
        }

        public string GenerateTrackedLinkMarkup()
        {
            var linkMarkup = new StringBuilder(string.Format("<a href=\"{0}\" ", GenerateLinkTrackerUrl()));

            if (ShouldOpenInNewWindow)
            {
                linkMarkup.Append("target=\"_blank\" ");
            }

            if (!string.IsNullOrEmpty(Title))
            {
                // Title and visible text are HTML-encoded before insertion.
                linkMarkup.AppendFormat("title=\"{0}\"", HttpUtility.HtmlEncode(Title));
            }

            // Falls back to the raw Url, not the normalized TargetUrl, when no display text is
            // given.
            var linkText = string.IsNullOrEmpty(DisplayText) ? Url : DisplayText;
            linkMarkup.AppendFormat(">{0}</a>", HttpUtility.HtmlEncode(linkText));
            return linkMarkup.ToString();
        }

        public override void Execute()
        {
            TrackId.ThrowInvalidOperationIf(string.IsNullOrEmpty, "TrackId cannot be null.");
            MailItemWrapper.ThrowInvalidOperationIfNull("MailItemWrapper cannot be null.");
            MailItemWrapper.TrackKey.ThrowInvalidOperationIf(string.IsNullOrEmpty, "TrackKey cannot be null.");
            Url.ThrowInvalidOperationIf(string.IsNullOrEmpty, "Url cannot be null.");

            var editorRange = MailItemWrapper.WordEditor.Application.Selection.Range;
            editorRange.InsertHTML(GenerateTrackedLinkMarkup());

            MailItemWrapper.FeatureFlags.IsLinkTrackingActive = true;

            // Without an inspector or explorer wrapper, tracking is updated on the mail wrapper
            // directly.
            if (InspectorWrapper != null)
            {
                InspectorWrapper.IsTrackEmailToggleButtonPressed = true;
            }
            else if (ExplorerWrapper != null)
            {
                ExplorerWrapper.IsTrackEmailToggleButtonPressed = true;
            }
            else
            {
                MailItemWrapper.UpdateTracking();
            }
        }
    }
}
