/*
 * Applies a template to an appointment being edited. The subject is set only when the appointment
 * has none, and the template's HTML body is inserted at the Word editor's current selection.
 * Before insertion, empty divs become line breaks and top-level elements without a style get the
 * selection's font. Missing inputs throw, while errors during insertion are logged.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Word;
using Elvilia.Contexts;
using Elvilia.Data.Models.Templates;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Contexts
{
    public class InsertAppointmentTemplateContext : ContextBase
    {
        public AppointmentItemWrapper AppointmentItemWrapper { get; set; }

        public Template Template { get; set; }

        public override void Execute()
        {
            AppointmentItemWrapper.ThrowInvalidOperationIfNull("AppointmentItemWrapper cannot be null");
            AppointmentItemWrapper.Inner.ThrowInvalidOperationIfNull("AppointmentItemWrapper.Inner cannot be null");
            AppointmentItemWrapper.WordEditor.ThrowInvalidOperationIfNull("AppointmentItemWrapper.WordEditor cannot be null");
            // These checks run before the try, so missing inputs reach the caller as exceptions.
            Template.ThrowInvalidOperationIfNull("Template cannot be null");

            try
            {
                PerformInsertion();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private void PerformInsertion()
        {
            // Handle subject
            if (!string.IsNullOrEmpty(Template.Subject) &&
                string.IsNullOrEmpty(AppointmentItemWrapper.Inner.Subject))
            {
                // An existing subject is never overwritten, and an empty template subject leaves
                // the appointment's subject alone.
                AppointmentItemWrapper.Inner.Subject = Template.Subject;
            }

            // Handle body
            var selectionRange = AppointmentItemWrapper.WordEditor.Application.Selection.Range;
            var selectionFont = AppointmentItemWrapper.WordEditor.Application.Selection.Font;
            // The body is HTML-decoded first, so entities such as &lt;p&gt; become markup before
            // parsing.
            selectionRange.InsertHTML(TransformHtmlForOutlook(System.Web.HttpUtility.HtmlDecode(Template.Bodies.UnsafeHtml), selectionFont));
        }

        private string TransformHtmlForOutlook(string html, Font font)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);

            ConvertEmptyMarkupToBreaks(document);
            ApplyFontStyling(document, font);

            return document.DocumentNode.InnerHtml;
        }

        private void ConvertEmptyMarkupToBreaks(HtmlDocument document)
        {
            // Selects divs with no text node and no image at any depth, such as "<div></div>" or
            // "<div><br></div>", and replaces each with one <br>. SelectNodes returns null when
            // nothing matches, hence the empty fallback.
            var nodesToReplace = document.DocumentNode.SelectNodes("//div[not(descendant-or-self::*/text()) and not(descendant-or-self::img)]") ??
                                 Enumerable.Empty<HtmlNode>();
            foreach (var node in nodesToReplace)
            {
                node.ParentNode.ReplaceChild(HtmlNode.CreateNode("<br>"), node);
            }
        }

        private void ApplyFontStyling(HtmlDocument document, Font font)
        {
            var fontStyle = GetFontStyle(font);

            // Only top-level elements of the fragment without a style attribute are styled. Nested
            // elements and elements that already have a style keep their own formatting.
            var inlineableNodes = document.DocumentNode.SelectNodes("/*[not(@style)]") ?? Enumerable.Empty<HtmlNode>();
            foreach (var node in inlineableNodes)
            {
                node.SetAttributeValue("style", fontStyle);
            }
        }

        private string GetFontStyle(Font font)
        {
            if (font == null)
            {
                // With no font, every unstyled top-level element gets an empty style attribute.
                return string.Empty;
            }

            // CSS takes a decimal point whatever the user's number format.
            return string.Format("font-family:'{0}';font-size:{1}pt", font.Name, font.Size.ToString("N1", System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
