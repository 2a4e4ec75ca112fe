/*
 * Inserts a stored template's body into an Outlook mail being composed, at the Word editor's
 * current selection. Execute checks every required property and that the mail body is HTML, then
 * PerformInsertion marks the mail as template-created, copies the template subject when the mail
 * has none, records the template id and inserts the rewritten HTML. The rewrite parses the decoded
 * HTML with HtmlAgilityPack. When the preference is on, it routes links through tracker URLs and
 * calls EnableTracking. It then turns text-free divs into line breaks and gives unstyled top-level
 * elements the selection's font.
 */
using HtmlAgilityPack;
using Microsoft.Office.Interop.Word;
using System;
using System.Linq;
using System.Web;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Contexts
{
    public class InsertTemplateContext : ContextBase
    {
        public MailItemWrapper MailItemWrapper { get; set; }

        public Template Template { get; set; }

        public LocalPreferences Preferences { get; set; }

        public Action EnableTracking { get; set; }

        public string TrackId { get; set; }

        public override void Execute()
        {
            // These checks sit outside the try block below, so their exceptions reach the caller,
            // while errors during insertion are only logged.
            MailItemWrapper.ThrowInvalidOperationIfNull("MailItemWrapper cannot be null");
            MailItemWrapper.Inner.ThrowInvalidOperationIfNull("MailItemWrapper.Inner cannot be null");
            MailItemWrapper.WordEditor.ThrowInvalidOperationIfNull("MailItemWrapper.WordEditor cannot be null");
            Preferences.ThrowInvalidOperationIfNull("Preferences cannot be null");
            Template.ThrowInvalidOperationIfNull("Template cannot be null");
            TrackId.ThrowInvalidOperationIfNull("TrackId cannot be null");
            EnableTracking.ThrowInvalidOperationIfNull("EnableTracking cannot be null");

            // Any body format other than HTML is rejected before the mail is touched.
            if (MailItemWrapper.Inner.BodyFormat != Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML)
            {
                throw new InvalidOperationException("Tried to insert template into non-HTML MailItem.");
            }

            // Insertion failures are logged and swallowed, so steps already done, such as the
            // subject copy, stay in place.
            try
            {
                PerformInsertion();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void PerformInsertion()
        {
            MailItemWrapper.FeatureFlags.IsCreatedWithTemplate = true;

            // Example: template subject "Update" and an empty mail subject gives "Update"; a mail
            // subject of "Hi" is kept.
            if (!string.IsNullOrEmpty(Template.Subject) && string.IsNullOrEmpty(MailItemWrapper.Inner.Subject))
            {
                MailItemWrapper.Inner.Subject = Template.Subject;
            }
            
            MailItemWrapper.TemplateIds.Add(Template.TemplateId);

            // The selection's font name and size become the default style for the inserted
            // top-level elements.
            var range = MailItemWrapper.WordEditor.Application.Selection.Range;
            var font = MailItemWrapper.WordEditor.Application.Selection.Font;
            // The stored body is HTML-decoded before parsing, and UpdateTracking runs only after
            // the HTML is in the editor.
            range.InsertHTML(TransformHtmlForOutlook(HttpUtility.HtmlDecode(Template.Bodies.UnsafeHtml), font));
            MailItemWrapper.UpdateTracking();
        }

        private string TransformHtmlForOutlook(string html, Font font)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);

            if (Preferences.TrackTemplateLinks)
            {
                ApplyLinkTracking(document);
            }

            ConvertEmptyMarkupToBreaks(document);
            ApplyFontStyling(document, font);

            // InnerHtml of the document node returns the whole parsed fragment without any wrapper
            // element.
            return document.DocumentNode.InnerHtml;
        }

        private void ConvertEmptyMarkupToBreaks(HtmlDocument document)
        {
            // Matches every div with no text node and no img anywhere inside, e.g.
            // <div><span></span></div> becomes <br>, while <div><img></div> and <div> </div> are
            // kept, since whitespace is a text node. SelectNodes gives null when nothing matches,
            // hence the empty fallback.
            var markupWithoutText = document.DocumentNode.SelectNodes("//div[not(descendant-or-self::*/text()) and not(descendant-or-self::img)]") ?? Enumerable.Empty<HtmlNode>();

            foreach (var node in markupWithoutText)
            {
                node.ParentNode.ReplaceChild(HtmlNode.CreateNode("<br>"), node);
            }
        }

        private void ApplyFontStyling(HtmlDocument document, Font font)
        {
            var style = GetFontStyle(font);

            // Only top-level elements without a style attribute are styled; existing styles and
            // nested elements are left as they are.
            var rootNodes = document.DocumentNode.SelectNodes("/*[not(@style)]") ?? Enumerable.Empty<HtmlNode>();

            foreach (var node in rootNodes)
            {
                node.SetAttributeValue("style", style);
            }
        }

        private void ApplyLinkTracking(HtmlDocument document)
        {
            var linkNodes = document.DocumentNode.SelectNodes("//a[@href]");

            if (linkNodes == null)
            {
                return;
            }

            // Indexes continue after the links already in the editor: with 2 existing links, three
            // template links get 2, 3 and 4.
            var startingIndex = MailItemWrapper.WordEditor.Hyperlinks.Count;

            foreach (var node in linkNodes)
            {
                var context = new CreateTrackedLinkContext
                {
                    TrackId = TrackId,
                    MailItemWrapper = MailItemWrapper,
                    Index = startingIndex++,
                    Url = node.Attributes["href"].Value
                };

                node.SetAttributeValue("href", context.GenerateLinkTrackerUrl());
            }

            // Reached only when at least one link with an href exists, because the method returns
            // early otherwise.
            MailItemWrapper.FeatureFlags.IsLinkTrackingActive = true;
            EnableTracking();
        }

        private string GetFontStyle(Font font)
        {
            // Example: Calibri at 11 gives "font-family:'Calibri';font-size:11.0pt"; the invariant
            // culture keeps a dot as the decimal separator. A null font yields an empty string,
            // which still sets an empty style attribute.
            return font == null ? string.Empty : String.Format("font-family:'{0}';font-size:{1}pt", font.Name, font.Size.ToString("N1", System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
