// Stand-in for Word's interop assembly: Word is the mail editor inside the host program (Outlook),
// which cannot be had here. What the editor needs to know about an item's HTML, found by plain
// text scanning: where the body is, where a position may take an insertion, which font is in
// force there, and the anchors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    internal sealed class Anchor
    {
        public string Name;
        public string Id;
        public string Href;
    }

    internal static class HtmlScan
    {
        private static readonly Regex BodyTag = new Regex(@"<body\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z][\w:-]*)([^>]*)>");
        private static readonly Regex AnchorTag = new Regex(@"<a\b([^>]*)>", RegexOptions.IgnoreCase);
        private static readonly Regex Attribute = new Regex(@"([\w:-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");
        private static readonly Regex FontFamily = new Regex(@"font-family\s*:\s*([^;]+)", RegexOptions.IgnoreCase);
        private static readonly Regex FontSize = new Regex(@"font-size\s*:\s*([\d.]+)\s*(pt|px)?", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "br", "img", "hr", "meta", "link", "input", "col", "area", "base", "wbr", "param", "source"
        };

        /// <summary>Just after the body's start tag; the start of the text when there is none.</summary>
        public static int BodyStart(string html)
        {
            var match = BodyTag.Match(html);
            return match.Success ? match.Index + match.Length : 0;
        }

        /// <summary>Just before the body's end tag; the end of the text when there is none.</summary>
        public static int BodyEnd(string html)
        {
            var end = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            if (end < 0)
                end = html.LastIndexOf("</html>", StringComparison.OrdinalIgnoreCase);
            return end < BodyStart(html) ? html.Length : end;
        }

        /// <summary>The position brought inside the body and out of any tag or character reference.</summary>
        public static int Usable(string html, int position)
        {
            int start = BodyStart(html), end = BodyEnd(html);
            position = Math.Max(start, Math.Min(end, position));

            var open = position > 0 ? html.LastIndexOf('<', position - 1) : -1;
            var close = position > 0 ? html.LastIndexOf('>', position - 1) : -1;
            if (open > close)
            {
                var tagEnd = html.IndexOf('>', position);
                position = tagEnd < 0 ? end : tagEnd + 1;
            }

            var amp = position > 0 ? html.LastIndexOf('&', position - 1) : -1;
            if (amp >= 0 && position - amp <= 10)
            {
                var semicolon = html.IndexOf(';', amp);
                if (semicolon >= position && semicolon - amp <= 10 &&
                    html.Substring(amp + 1, semicolon - amp - 1).All(c => char.IsLetterOrDigit(c) || c == '#'))
                    position = semicolon + 1;
            }

            return Math.Max(start, Math.Min(end, position));
        }

        /// <summary>
        /// The font family and size set by the style of the innermost elements open at the
        /// position (null where none sets one); sizes in px are turned into points.
        /// </summary>
        public static void FontAt(string html, int position, out string name, out float? size)
        {
            name = null;
            size = null;
            var open = new List<KeyValuePair<string, string>>();
            foreach (Match tag in Tag.Matches(html.Substring(0, position)))
            {
                var element = tag.Groups[2].Value;
                if (tag.Groups[1].Value == "/")
                {
                    var index = open.FindLastIndex(e => string.Equals(e.Key, element, StringComparison.OrdinalIgnoreCase));
                    if (index >= 0)
                        open.RemoveRange(index, open.Count - index);
                }
                else if (!VoidElements.Contains(element) && !tag.Groups[3].Value.TrimEnd().EndsWith("/"))
                {
                    open.Add(new KeyValuePair<string, string>(element, AttributeValue(tag.Groups[3].Value, "style")));
                }
            }

            for (var i = open.Count - 1; i >= 0 && (name == null || size == null); i--)
            {
                var style = open[i].Value;
                if (style == null)
                    continue;
                var family = FontFamily.Match(style);
                if (name == null && family.Success)
                    name = family.Groups[1].Value.Split(',')[0].Trim().Trim('\'', '"').Trim();
                var points = FontSize.Match(style);
                if (size == null && points.Success &&
                    float.TryParse(points.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    size = string.Equals(points.Groups[2].Value, "px", StringComparison.OrdinalIgnoreCase) ? value * 0.75f : value;
            }
        }

        public static IEnumerable<Anchor> Anchors(string html)
        {
            return AnchorTag.Matches(html).Cast<Match>().Select(match => new Anchor
            {
                Name = AttributeValue(match.Groups[1].Value, "name"),
                Id = AttributeValue(match.Groups[1].Value, "id"),
                Href = AttributeValue(match.Groups[1].Value, "href")
            });
        }

        /// <summary>
        /// The markup a file gives: the inside of its body for HTML, otherwise its text with
        /// characters escaped and line ends turned into breaks.
        /// </summary>
        public static string FromFile(string fileName)
        {
            var text = File.ReadAllText(fileName);
            var extension = Path.GetExtension(fileName);
            var isHtml = BodyTag.IsMatch(text) ||
                         string.Equals(extension, ".htm", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(extension, ".html", StringComparison.OrdinalIgnoreCase);
            if (!isHtml)
                return WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>");

            if (BodyTag.IsMatch(text))
                return text.Substring(BodyStart(text), BodyEnd(text) - BodyStart(text));

            text = Regex.Replace(text, @"<!DOCTYPE[^>]*>|</?html\b[^>]*>", string.Empty, RegexOptions.IgnoreCase);
            return Regex.Replace(text, @"<head\b.*?</head>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static string AttributeValue(string attributes, string name)
        {
            foreach (Match attribute in Attribute.Matches(attributes))
            {
                if (string.Equals(attribute.Groups[1].Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    var value = attribute.Groups[2].Success ? attribute.Groups[2].Value
                        : attribute.Groups[3].Success ? attribute.Groups[3].Value
                        : attribute.Groups[4].Value;
                    return WebUtility.HtmlDecode(value);
                }
            }
            return null;
        }
    }
}
