/*
 * Makes sure the HTML body of a mail being composed holds three tracking placeholders keyed by
 * TrackId and TrackKey: a feature-flags br and two br elements whose ids are the http and https
 * spacer-image URLs. When no TrackKey is supplied, one is generated from Email, the current time
 * and a random number, and kept in TrackKey. Only missing placeholders are built; they are wrapped
 * in a span carrying a font style taken from the body and appended through the Word editor or by
 * splicing into HTMLBody. TransformTrackedMailContext later turns these placeholders into their
 * sent form.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Extensions;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Extensions;
using Exception = System.Exception;

namespace Elvilia.Office.Contexts
{
    public class UpdateMailTrackingContext : ContextBase
    {
        public MailItem MailItem { get; set; }
        public Document WordEditor { get; set; }
        public string Host { get; set; }
        public string Email { get; set; }
        public string TrackId { get; set; }
        public string TrackKey { get; set; }
        public FeatureFlags FeatureFlags { get; set; }
        public Measure Measure { get; set; }

        public override void Execute()
        {
            MailItem.ThrowInvalidOperationIfNull("MailItem cannot be null.");
            MailItem.ThrowInvalidOperationIf(x => x.BodyFormat != OlBodyFormat.olFormatHTML, "BodyFormat must be HTML.");
            Host.ThrowInvalidOperationIf(string.IsNullOrEmpty, "Host cannot be null or empty.");
            Email.ThrowInvalidOperationIf(string.IsNullOrEmpty, "Email cannot be null or empty.");
            TrackId.ThrowInvalidOperationIf(string.IsNullOrEmpty, "TrackId cannot be null or empty.");
            Measure.ThrowInvalidOperationIfNull("Measure cannot be null.");

            if (string.IsNullOrEmpty(TrackKey))
            {
                GenerateTrackKey();
            }

            UpdateTrackingElements();
        }

        private void GenerateTrackKey()
        {
            // Milliseconds since the Unix epoch as a double, so its text may carry a fractional
            // part; the random part lies in 0 to 20339480.
            var msecEpoch = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            var random = Math.Floor((double)new Random().Next(20339481));

            // Email, time and random number are concatenated, run through ToHexDigest and
            // lowercased, so two calls for the same email differ by time and random value.
            TrackKey = string
                .Format("{0}{1}{2}", Email, msecEpoch, random)
                .ToHexDigest().ToLower();
        }

        private void UpdateTrackingElements()
        {
            try
            {
                Logger.Info("Updating tracking elements");

                var body = MailItem.HTMLBody;
                var doc = new HtmlDocument();
                doc.LoadHtml(body);

                // The style is found before the elements are built so that the inserted text can
                // use the body's font.
                var elementStyle = Measure.Time(() => GetTrackingElementStyle(doc.DocumentNode),
                    "Finding style to apply to tracking elements");
                var elements = GetMissingTrackingElements(doc.DocumentNode, elementStyle);

                if (!string.IsNullOrEmpty(elements))
                {
                    // With a Word editor, the markup goes in at the end of its content through a
                    // collapsed range, instead of replacing HTMLBody.
                    if (WordEditor != null)
                    {
                        Measure.Time(() =>
                        {
                            var range = WordEditor.Content;
                            var collapseEnd = (int)WdCollapseDirection.wdCollapseEnd;

                            range.Collapse(collapseEnd);
                            range.InsertXML(elements);
                        }, "Updating tracking elements via WordEditor");
                    }
                    else
                    {
                        Measure.Time(() =>
                        {
                            // Inserts before the last </body>, or before the last </div> when
                            // there is none; if neither is found the index is -1, Insert throws,
                            // and the catch below logs it, leaving the body unchanged.
                            var bodyClosingIndex = body.LastIndexOf("</body>", StringComparison.InvariantCultureIgnoreCase);
                            if (bodyClosingIndex < 0)
                            {
                                bodyClosingIndex = body.LastIndexOf("</div>", StringComparison.InvariantCultureIgnoreCase);
                            }
                            body = body.Insert(bodyClosingIndex, elements);

                            MailItem.HTMLBody = body;
                        }, "Updating tracking elements via HTMLBody");
                    }

                    Logger.Info("Successfully inserted tracking elements");
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp);
            }
        }

        private string GetMissingTrackingElements(HtmlNode node, string elementStyle)
        {
            var elements = string.Empty;
            var trackBreaks = node.SelectNodes("//br[@id]") ?? Enumerable.Empty<HtmlNode>();
            var featureFlagsMissing = true;
            var httpTrackingMissing = true;
            var httpsTrackingMissing = true;

            // Each br with an id counts toward at most one kind, checked in the order flags, http,
            // https; for example, a body holding only the flags and http placeholders yields just
            // the https element.
            foreach (var trackBreak in trackBreaks)
            {
                if (featureFlagsMissing && trackBreak.Id.ContainsFeatureFlags(TrackKey))
                    featureFlagsMissing = false;
                else if (httpTrackingMissing && trackBreak.Id.ContainsHttpTracking(TrackKey))
                    httpTrackingMissing = false;
                else if (httpsTrackingMissing && trackBreak.Id.ContainsHttpsTracking(TrackKey))
                    httpsTrackingMissing = false;
            }

            if (featureFlagsMissing) elements += CreateFeatureFlagsElement(elementStyle);
            if (httpTrackingMissing) elements += CreateTrackingImageElement("http", elementStyle);
            if (httpsTrackingMissing) elements += CreateTrackingImageElement("https", elementStyle);

            if (elements.Length <= 0)
                return string.Empty;

            // Without a style the elements are returned bare; otherwise they share one styled
            // span.
            return elementStyle == null ? elements :
                string.Format("<span style=\"{0}\">{1}</span>", elementStyle, elements);
        }

        /// <summary>
        /// Checks the node itself, then its children from last to first, depth first, and returns
        /// the first style that contains font-, so styles near the end of the document are
        /// preferred. Double quotes become single quotes so the value fits inside a quoted style
        /// attribute. Errors are logged and give null.
        /// </summary>
        private string GetTrackingElementStyle(HtmlNode node)
        {
            try
            {
                var attrib = node.Attributes["style"];

                if (attrib != null)
                {
                    var value = attrib.Value;

                    if (!string.IsNullOrWhiteSpace(value) && value.Contains("font-"))
                    {
                        return value.Replace('"', '\'');
                    }
                }

                for (var child = node.LastChild; child != null; child = child.PreviousSibling)
                {
                    var value = GetTrackingElementStyle(child);

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Error("Error while finding tracking element style", exp);
            }

            return null;
        }

        private string CreateFeatureFlagsElement(string style)
        {
            // The id ends with two dashes, between which TransformTrackedMailContext inserts
            // template ids.
            return style == null
                ? string.Format("<br>&nbsp;<br id=\"yw-{0}-{1}--\" />&nbsp;", TrackId, TrackKey)
                : string.Format("<br style=\"{2}\">&nbsp;<br id=\"yw-{0}-{1}--\" style=\"{2}\" />&nbsp;", TrackId, TrackKey, style);
        }

        private string CreateTrackingImageElement(string protocol, string style)
        {
            // The URL is held in a br id rather than an image src, so nothing is fetched while
            // composing; TransformTrackedMailContext turns it into an image when open tracking is
            // active.
            var url = string.Format("{0}://{1}/t/{2}/{3}/spacer.gif", protocol, Host, TrackId, TrackKey);

            return style == null
                ? string.Format("&nbsp;<br id=\"{0}\" />&nbsp;", url)
                : string.Format("&nbsp;<br id=\"{0}\" style=\"{1}\" />&nbsp;", url, style);
        }
    }
}
