/*
 * Strips older tracking markup from an HTML Outlook mail body while keeping markup that carries
 * the current TrackId and TrackKey. Execute validates the inputs and builds three regex patterns
 * into fields, then calls RemoveOldTrackingElements. That method parses the body with
 * HtmlAgilityPack and filters candidate anchors, br elements and images through the predicates
 * below, which read those fields. The predicates therefore work only after Execute has set the
 * patterns.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Ninject.Extensions.Logging;
using Elvilia.Extensions;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace Elvilia.Office.Contexts
{
	public class RemoveOldTrackingContext : Elvilia.Contexts.ContextBase
	{
		private string _bookmarkPattern;

		private string _trackingImagePattern;

		private string _featureFlagsPattern;

		public MailItem MailItem { get; set; }
		public string Host { get; set; }
		public string TrackId { get; set; }
		public string TrackKey { get; set; }

		#region Overrides of ContextBase

		public override void Execute()
		{
			MailItem.ThrowInvalidOperationIfNull("MailItem cannot be null.");
			MailItem.ThrowInvalidOperationIf(mailItem => mailItem.BodyFormat != OlBodyFormat.olFormatHTML, "BodyFormat must be HTML.");
			Host.ThrowInvalidOperationIf(String.IsNullOrEmpty, "Host cannot be null or empty.");
			TrackId.ThrowInvalidOperationIf(String.IsNullOrEmpty, "TrackId cannot be null or empty.");
			TrackKey.ThrowInvalidOperationIf(String.IsNullOrEmpty, "TrackKey cannot be null or empty.");

			// build patterns to match all old tracking elements
			_bookmarkPattern = String.Format("^_yw_(?!{0})", TrackKey);
			_trackingImagePattern = String.Format("^(?:http)s?://{0}/t/(?!{1}/{2}).*/.*", Host, TrackId, TrackKey);
			// A further dash is needed after the lookahead, so with TrackId "5" and TrackKey "k1",
			// "yw-4-k1-a" matches, but "yw-5-k1-a" and a bare "yw-4" do not.
			_featureFlagsPattern = String.Format("^yw[-](?!{0}[-]{1}).*[-]", TrackId, TrackKey);

			RemoveOldTrackingElements();
		}

		#endregion

		private void RemoveOldTrackingElements()
		{
			Logger.Info("Removing old tracking elements");
			var needsUpdate = false;

			// This makes empty elements such as br come out as closed tags when the body is
			// written back.
			var htmlDoc = new HtmlAgilityPack.HtmlDocument {OptionWriteEmptyNodes = true};
			htmlDoc.LoadHtml(MailItem.HTMLBody);

			// remove all old tracking bookmarks
			var bookmarks = htmlDoc.DocumentNode.SelectNodes("//a[starts-with(@name, '_yw_')]");
			if (bookmarks != null)
			{
				foreach (var bookmark in bookmarks.Where(IsOldTrackingBookmark))
				{
					bookmark.Remove();
					needsUpdate = true;
				}
			}

			// remove all old tracking line break tags
			var lineBreaks = htmlDoc.DocumentNode.SelectNodes("//br[@id]");
			if (lineBreaks != null)
			{
				foreach (var lineBreak in lineBreaks.Where(IsOldTrackingLineBreak))
				{
					lineBreak.Remove();
					needsUpdate = true;
				}
			}

			// remove all old tracking imags
			var images = htmlDoc.DocumentNode.SelectNodes("//img");
			if (images != null)
			{
				foreach (var image in images.Where(IsOldTrackingImage))
				{
					image.Remove();
					needsUpdate = true;
				}
			}

			// The body is reassigned only when a node was removed, so a mail with no old markup is
			// left untouched.
			if (needsUpdate)
			{
				MailItem.HTMLBody = htmlDoc.DocumentNode.InnerHtml;
			}
		}

		private bool IsOldTrackingBookmark(HtmlAgilityPack.HtmlNode node)
		{
			var name = node.GetAttributeValue("name", "");
			return !String.IsNullOrEmpty(name) && Regex.IsMatch(name, _bookmarkPattern);
		}

		private bool IsOldTrackingLineBreak(HtmlAgilityPack.HtmlNode node)
		{
			// A br id counts as old tracking if it matches the feature-flag pattern exactly or the
			// tracking-URL pattern in any letter case.
			return
				!String.IsNullOrEmpty(node.Id) &&
				(Regex.IsMatch(node.Id, _featureFlagsPattern) ||
				 Regex.IsMatch(node.Id, _trackingImagePattern, RegexOptions.IgnoreCase));
		}

		private bool IsOldTrackingImage(HtmlAgilityPack.HtmlNode node)
		{
			var src = node.GetAttributeValue("src", "");
			return !String.IsNullOrEmpty(src) && Regex.IsMatch(src, _trackingImagePattern, RegexOptions.IgnoreCase);
		}
	}
}
