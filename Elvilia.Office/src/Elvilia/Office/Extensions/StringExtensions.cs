using System.Configuration;
using System.Text.RegularExpressions;
using System.Web;
using Elvilia.Extensions;

namespace Elvilia.Office.Extensions
{
    /// <summary>
    /// Detects and removes tracking markers (spacer.gif links) and feature-flag markers ("yw-"
    /// element ids) in HTML bodies.
    /// </summary>
    public static class StringExtensions
    {
        private const string TrackingIdPattern = @"{0}://[^>'""]*/{1}/spacer.gif";
        /// <summary>
        /// {0} is the track key; the id ends with a run of digits and commas, then letters from the
        /// fixed set listed.
        /// </summary>
        private const string FeatureFlagsIdPattern = @"yw-[^>'""]*-{0}-[0-9,]*-[tolfucmavb]*";
        
        /// <summary>
        /// Returns true if the featureflags element is present in the specified body
        /// </summary>
        /// <param name="body">The email body being checked for feature flags tracking elements</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if a featureflags element has been found</returns>
        public static bool ContainsFeatureFlagsElement(this string body, string trackKey)
        {
            // Looks for the feature-flags id inside a <br> tag's id attribute, with or without
            // quotes.
            var pattern = string.Format(@"<br[^>]*id=[""']?{0}[""']?[^>]*>", string.Format(FeatureFlagsIdPattern, trackKey));
            return !string.IsNullOrEmpty(body) && Regex.IsMatch(body, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns true if either the HTTP or HTTPS tracking elements are present in the specified body
        /// </summary>
        /// <param name="body">The email body being checked for tracking elements</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if either a http or https tracking element has been found</returns>
        public static bool ContainsTrackingElements(this string body, string trackKey)
        {
            // True if either the http or the https form is present.
            return body.ContainsHttpTrackingElement(trackKey) || body.ContainsHttpsTrackingElement(trackKey);
        }
        
        /// <summary>
        /// Returns true if the HTTP tracking element is present in the specified body
        /// </summary>
        /// <param name="body">The email body being checked for a tracking element</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if an HTTP tracking element has been found</returns>
        public static bool ContainsHttpTrackingElement(this string body, string trackKey)
        {
            return body.ContainsTrackingElement("http", trackKey);
        }

        /// <summary>
        /// Returns true if the HTTPS tracking element is present in the specified body
        /// </summary>
        /// <param name="body">The email body being checked for a tracking element</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if an HTTPS tracking element has been found</returns>
        public static bool ContainsHttpsTrackingElement(this string body, string trackKey)
        {
            return body.ContainsTrackingElement("https", trackKey);
        }

        /// <summary>
        /// Determines if the specified element Id is a valid featureflags element 
        /// </summary>
        /// <param name="elementId">The element Id string to test</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if the element Id is a featureflags element</returns>
        public static bool ContainsFeatureFlags(this string elementId, string trackKey)
        {
            var pattern = string.Format(FeatureFlagsIdPattern, trackKey);
            return !string.IsNullOrEmpty(elementId) && Regex.IsMatch(elementId, pattern, RegexOptions.IgnoreCase);
        }
        
        /// <summary>
        /// Determines if the specified element Id is a valid http tracking element 
        /// </summary>
        /// <param name="elementId">The element Id string to test</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if the element Id is a tracking element</returns>
        public static bool ContainsHttpTracking(this string elementId, string trackKey)
        {
            return elementId.ContainsTracking("http", trackKey);
        }
        
        /// <summary>
        /// Determines if the specified element Id is a valid https tracking element 
        /// </summary>
        /// <param name="elementId">The element Id string to test</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if the element Id is a tracking element</returns>
        public static bool ContainsHttpsTracking(this string elementId, string trackKey)
        {
            return elementId.ContainsTracking("https", trackKey);
        }
        
        /// <summary>
        /// Determines if the specified element Id is a valid tracking element for the specified protocol
        /// </summary>
        /// <param name="elementId">The element Id string to test</param>
        /// <param name="protocol">The protocol to test, either http or https</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if the element Id is a tracking element</returns>
        public static bool ContainsTracking(this string elementId, string protocol, string trackKey)
        {
            var pattern = string.Format(TrackingIdPattern, protocol, trackKey);
            return !string.IsNullOrEmpty(elementId) && Regex.IsMatch(elementId, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Determines if the specified body text contains the specific tracking element for the specified protocol
        /// </summary>
        /// <param name="body">The email body being checked for a tracking element</param>
        /// <param name="protocol">The protocol to test, either http or https</param>
        /// <param name="trackKey">The tracking key value to look for</param>
        /// <returns>true if the tracking element was found</returns>
        static bool ContainsTrackingElement(this string body, string protocol, string trackKey)
        {
            // The inner Format leaves {0} and {1} as placeholders so the outer Format fills in
            // protocol and track key.
            var pattern = string.Format(string.Format(@"<br[^>]*id=[""']?{0}[""']?[^>]*>", TrackingIdPattern), protocol, trackKey);
            return !string.IsNullOrEmpty(body) && Regex.IsMatch(body, pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Takes an email body that possibly contains tracking or feature flags elements and
        /// returns the body with all tracking or feature flags elements removed
        /// </summary>
        /// <param name="body">The body to clean of tracking or feature flags elements</param>
        /// <param name="host">A specific host to remove or null for all hosts</param>
        /// <returns>The specified body with all tracking or features flags elements removed</returns>
        public static string RemoveAllFeatureFlagsAndTrackingElements(this string body, string host = null)
        {
            // A null body is passed through rather than throwing.
            if (body == null)
                return null;

            // Every <br> whose id starts with "yw-" is removed, whatever the host or track key.
            body = new Regex(@"<br[^>]*id=""?yw-[^>]*>").Replace(body, "");
            // With no host, every spacer.gif image or <br> marker is removed, not only those from
            // the tracking host.
            if (host == null)
            {
                body = new Regex(@"<img[^>]*src=[^>]*[^>]*/spacer.gif[^>]*>").Replace(body, "");
                body = new Regex(@"<br[^>]*id=""?[^>]*[^>]*/spacer.gif[^>]*>").Replace(body, "");
            }
            else
            {
                // The host is used as a regex fragment unescaped.
                body = new Regex(string.Format(@"<img[^>]*src=[^>]*{0}[^>]*/spacer.gif[^>]*>", host)).Replace(body, "");
                body = new Regex(string.Format(@"<br[^>]*id=""?[^>]*{0}[^>]*/spacer.gif[^>]*>", host)).Replace(body, "");
            }

            return body;
        }
        
        /// <summary>
        /// Returns the string name for a bookmark based on the specified track Key 
        /// </summary>
        /// <param name="trackKey">The track Key value to be formatted as a bookmark name</param>
        /// <returns>A string name for a bookmark based on the specified track Key</returns>
        public static string ToBookmarkName(this string trackKey)
        {
            // Example: "abc" becomes "_yw_abc".
            return string.Format("_yw_{0}", trackKey);
        }

        /// <summary>
        /// Builds a link on the configured tracking host that carries the target URL, the track id
        /// and key, a digest and the attachment name.
        /// </summary>
        public static string ToTrackedAttachmentUrl(this string url, string trackId, string trackKey, string attachmentName)
        {
            // The URL is encoded once and the same encoded form is used for the digest and the yta
            // parameter.
            string encodedUrl = HttpUtility.UrlEncode(url);

            // The digest covers the encoded URL, the track id and a trailing "0", in that order.
            string digest = (encodedUrl + trackId + "0").ToHexDigest();

            return string.Format("https://{0}/ta/{1}/{2}/{3}?n={4}&yta={5}",
                                 ConfigurationManager.AppSettings["TrackingHost"],
                                 trackId,
                                 trackKey,
                                 digest,
                                 HttpUtility.UrlEncode(attachmentName),
                                 encodedUrl);
        }

        /// <summary>
        /// Reads a URL as a user types it: surrounding blanks are dropped, and an address without
        /// a scheme, such as "example.com/page" or "example.com:8080", is taken as http. A colon
        /// followed by a digit is a port, not the end of a scheme. Throws UriFormatException when
        /// the text is no URL.
        /// </summary>
        public static System.Uri NormalizeFromString(this string url)
        {
            var text = url.Trim();

            if (!Regex.IsMatch(text, @"^[A-Za-z][A-Za-z0-9+.\-]*:(?!\d)"))
            {
                text = "http://" + text;
            }

            return new System.Uri(text, System.UriKind.Absolute);
        }
    }
}
