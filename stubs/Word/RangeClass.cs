// Stand-in for Word's interop assembly: Word is the mail editor inside the host program (Outlook),
// which cannot be had here. Ranges, the selection, its font, bookmarks and hyperlinks, all read
// from and written to the HTML of the document's item.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A start and end offset into the document's HTML, kept up to date by the document.</summary>
    internal sealed class Span
    {
        public int Start;
        public int End;
    }

    public class RangeClass : Range
    {
        private readonly DocumentClass _document;
        private readonly Span _span;

        internal RangeClass(DocumentClass document, int start, int end)
        {
            _document = document;
            _span = new Span { Start = start, End = end };
            document.Track(_span);
        }

        public int Start
        {
            get { lock (_document.Sync) { _document.Refresh(); return _span.Start; } }
        }

        public int End
        {
            get { lock (_document.Sync) { _document.Refresh(); return _span.End; } }
        }

        /// <summary>The HTML the range covers.</summary>
        public string Html
        {
            get
            {
                lock (_document.Sync)
                {
                    var html = _document.Refresh();
                    int start = Math.Min(_span.Start, html.Length), end = Math.Min(Math.Max(start, _span.End), html.Length);
                    return html.Substring(start, end - start);
                }
            }
        }

        public void Collapse(ref object Direction)
        {
            var direction = IsMissing(Direction)
                ? WdCollapseDirection.wdCollapseStart
                : (WdCollapseDirection)Convert.ToInt32(Direction);
            lock (_document.Sync)
            {
                _document.Refresh();
                if (direction == WdCollapseDirection.wdCollapseEnd)
                    _span.Start = _span.End;
                else
                    _span.End = _span.Start;
            }
        }

        public void InsertXML(string XML, ref object Transform)
        {
            if (!IsMissing(Transform))
                throw new NotSupportedException("This editor cannot apply a transform to inserted XML.");
            _document.Replace(_span, XML);
        }

        public void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment)
        {
            if (!IsMissing(Range))
                throw new NotSupportedException("This editor inserts whole files only.");
            if (!File.Exists(FileName))
                throw new COMException("The file could not be found: " + FileName);

            _document.Replace(_span, HtmlScan.FromFile(FileName));
        }

        internal static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }
    }

    /// <summary>
    /// The caret of a document. Until it is placed (SetRange, HomeKey, EndKey) it sits at the start
    /// of the body, where a compose window puts it; an insertion at the caret leaves it after the
    /// inserted text.
    /// </summary>
    public class SelectionClass : Selection
    {
        private readonly DocumentClass _document;
        private Span _caret;

        internal SelectionClass(DocumentClass document)
        {
            _document = document;
        }

        public Range Range
        {
            get
            {
                lock (_document.Sync)
                {
                    var caret = Caret();
                    return new RangeClass(_document, caret.Start, caret.End);
                }
            }
        }

        public Font Font
        {
            get
            {
                lock (_document.Sync)
                {
                    var html = _document.Refresh();
                    var start = HtmlScan.Usable(html, Caret().Start);
                    HtmlScan.FontAt(html, start, out var name, out var size);
                    return new FontClass(name ?? _document.DefaultFontName, size ?? _document.DefaultFontSize);
                }
            }
        }

        public int Start
        {
            get { lock (_document.Sync) return Caret().Start; }
        }

        public int End
        {
            get { lock (_document.Sync) return Caret().End; }
        }

        /// <summary>Selects from Start to End (offsets into the HTML; brought into the body and out of tags when used).</summary>
        public void SetRange(int Start, int End)
        {
            lock (_document.Sync)
            {
                var caret = Caret();
                caret.Start = Start;
                caret.End = Math.Max(Start, End);
            }
        }

        /// <summary>Puts the caret at the start of the body.</summary>
        public void HomeKey()
        {
            lock (_document.Sync)
            {
                var caret = Caret();
                caret.Start = caret.End = HtmlScan.BodyStart(_document.Refresh());
            }
        }

        /// <summary>Puts the caret at the end of the body.</summary>
        public void EndKey()
        {
            lock (_document.Sync)
            {
                var caret = Caret();
                caret.Start = caret.End = HtmlScan.BodyEnd(_document.Refresh());
            }
        }

        private Span Caret()
        {
            var html = _document.Refresh();
            if (_caret == null)
            {
                var start = HtmlScan.BodyStart(html);
                _caret = new Span { Start = start, End = start };
                _document.Track(_caret);
            }
            return _caret;
        }
    }

    public class FontClass : Font
    {
        internal FontClass(string name, float size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; }

        public float Size { get; }
    }

    /// <summary>Bookmarks are the anchors of the HTML with a name or id (`&lt;a name="x"&gt;`), named without regard to case.</summary>
    public class BookmarksClass : Bookmarks, IEnumerable
    {
        private readonly DocumentClass _document;

        internal BookmarksClass(DocumentClass document)
        {
            _document = document;
        }

        public bool Exists(string Name)
        {
            return Names().Contains(Name, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerator GetEnumerator()
        {
            return Names().GetEnumerator();
        }

        private string[] Names()
        {
            return HtmlScan.Anchors(_document.HTML)
                .Select(anchor => anchor.Name ?? anchor.Id)
                .Where(name => !string.IsNullOrEmpty(name))
                .ToArray();
        }
    }

    /// <summary>Hyperlinks are the anchors of the HTML with an href.</summary>
    public class HyperlinksClass : Hyperlinks
    {
        private readonly DocumentClass _document;

        internal HyperlinksClass(DocumentClass document)
        {
            _document = document;
        }

        public int Count
        {
            get { return HtmlScan.Anchors(_document.HTML).Count(anchor => anchor.Href != null); }
        }
    }
}
