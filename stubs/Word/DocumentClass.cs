// Stand-in for Word's interop assembly: Word is the mail editor inside the host program (Outlook),
// which cannot be had here. A document is an editor over the HTML of the item it was opened on:
// it reads that HTML each time it is used and writes every insertion straight back, so the item's
// HTMLBody always shows what was inserted.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Positions (of ranges and of the selection) are character offsets into the HTML text. When
    /// the HTML is changed from outside (the item's HTMLBody set directly), positions before the
    /// change stay, positions after it move with the text, and positions inside it go to its end.
    /// A position used for an insertion is first brought inside the body and out of any tag.
    /// </summary>
    public class DocumentClass : Document
    {
        private readonly object _sync = new object();
        private readonly Func<string> _read;
        private readonly Action<string> _write;
        private readonly List<WeakReference<Span>> _spans = new List<WeakReference<Span>>();
        private string _html;

        /// <param name="readHtml">Gives the owner's HTML as it is now.</param>
        /// <param name="writeHtml">Stores new HTML in the owner.</param>
        public DocumentClass(Func<string> readHtml, Action<string> writeHtml)
        {
            _read = readHtml ?? throw new ArgumentNullException(nameof(readHtml));
            _write = writeHtml ?? throw new ArgumentNullException(nameof(writeHtml));
            _html = _read() ?? string.Empty;
            Application = new ApplicationClass(this);
        }

        /// <summary>The font reported where no style of the HTML sets one (Word's usual default).</summary>
        public string DefaultFontName { get; set; } = "Calibri";

        public float DefaultFontSize { get; set; } = 11f;

        public ApplicationClass Application { get; }

        Application Document.Application
        {
            get { return Application; }
        }

        public Bookmarks Bookmarks
        {
            get { return new BookmarksClass(this); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new HyperlinksClass(this); }
        }

        public Range Content
        {
            get
            {
                lock (_sync)
                {
                    var html = Refresh();
                    return new RangeClass(this, HtmlScan.BodyStart(html), HtmlScan.BodyEnd(html));
                }
            }
        }

        /// <summary>The owner's HTML as the document sees it now.</summary>
        public string HTML
        {
            get { lock (_sync) return Refresh(); }
        }

        internal object Sync
        {
            get { return _sync; }
        }

        internal void Track(Span span)
        {
            lock (_sync) _spans.Add(new WeakReference<Span>(span));
        }

        /// <summary>
        /// Reads the owner's HTML; if it changed since last seen, every live position is carried
        /// over to the new text. Call under the lock.
        /// </summary>
        internal string Refresh()
        {
            var current = _read() ?? string.Empty;
            if (current == _html)
                return current;

            int oldLength = _html.Length, newLength = current.Length;
            int prefix = 0, max = Math.Min(oldLength, newLength);
            while (prefix < max && _html[prefix] == current[prefix])
                prefix++;
            int suffix = 0;
            while (suffix < max - prefix && _html[oldLength - 1 - suffix] == current[newLength - 1 - suffix])
                suffix++;

            Func<int, int> carry = position =>
            {
                if (position <= prefix) return position;
                if (position >= oldLength - suffix) return position + newLength - oldLength;
                return newLength - suffix;
            };
            foreach (var span in LiveSpans())
            {
                span.Start = carry(span.Start);
                span.End = Math.Max(span.Start, carry(span.End));
            }

            _html = current;
            return current;
        }

        /// <summary>
        /// Replaces the target's text with markup and writes the result to the owner. The target
        /// then covers the markup; other positions after the change move with the text, and a
        /// caret sitting where the markup went ends up after it (as after typing).
        /// </summary>
        internal void Replace(Span target, string markup)
        {
            markup = markup ?? string.Empty;
            lock (_sync)
            {
                var html = Refresh();
                int start = HtmlScan.Usable(html, target.Start);
                int end = Math.Max(start, HtmlScan.Usable(html, target.End));
                int length = markup.Length, delta = length - (end - start);

                foreach (var span in LiveSpans())
                {
                    if (span == target)
                        continue;
                    bool collapsed = span.Start == span.End;
                    span.Start = Move(span.Start, start, end, length, delta, collapsed);
                    span.End = Math.Max(span.Start, Move(span.End, start, end, length, delta, true));
                }

                target.Start = start;
                target.End = start + length;
                _html = html.Substring(0, start) + markup + html.Substring(end);
                _write(_html);
                Refresh();
            }
        }

        private static int Move(int position, int start, int end, int length, int delta, bool stickAfter)
        {
            if (position > end || (position == end && position > start)) return position + delta;
            if (position > start) return start + length;
            if (position == start && stickAfter) return start + length;
            return position;
        }

        private IEnumerable<Span> LiveSpans()
        {
            var live = new List<Span>();
            _spans.RemoveAll(reference => !reference.TryGetTarget(out _));
            foreach (var reference in _spans)
            {
                if (reference.TryGetTarget(out var span))
                    live.Add(span);
            }
            return live;
        }
    }

    /// <summary>Word's application as seen from one document: it holds that document's selection.</summary>
    public class ApplicationClass : Application
    {
        internal ApplicationClass(DocumentClass document)
        {
            Selection = new SelectionClass(document);
        }

        public SelectionClass Selection { get; }

        Selection Application.Selection
        {
            get { return Selection; }
        }
    }
}
