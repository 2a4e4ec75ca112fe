// Stand-in for Word's interop assembly: Word is the mail editor inside the host program (Outlook),
// which cannot be had here. These are the members the code calls. They are [ComImport] as in the
// real assembly, so callers may leave out `ref` and optional arguments (Collapse(end),
// InsertXML(xml)); the classes in this assembly implement them.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("F5986651-6377-4ECE-AC9A-BF057A2DE244")]
    public interface Document
    {
        Application Application { get; }

        Bookmarks Bookmarks { get; }

        Hyperlinks Hyperlinks { get; }

        /// <summary>The whole body of the document.</summary>
        Range Content { get; }
    }

    [ComImport, Guid("4F1376F5-35C8-456C-A55F-6C37ADA1CA64")]
    public interface Application
    {
        Selection Selection { get; }
    }

    [ComImport, Guid("F34B5848-FE8E-459C-B88C-EB64035143E9")]
    public interface Selection
    {
        /// <summary>A new range over the selection; inserting through it moves the caret past the insertion.</summary>
        Range Range { get; }

        /// <summary>The font in force at the start of the selection.</summary>
        Font Font { get; }
    }

    [ComImport, Guid("E7716A5F-F036-4862-A29A-EED7CD492853")]
    public interface Font
    {
        string Name { get; }

        float Size { get; }
    }

    [ComImport, Guid("D462F208-6A7A-4183-9D4E-082EDB9197DD")]
    public interface Bookmarks
    {
        bool Exists(string Name);
    }

    [ComImport, Guid("BF354F3A-31DF-4F57-9322-6366D81ED4E8")]
    public interface Hyperlinks
    {
        int Count { get; }
    }

    [ComImport, Guid("1F49BDD5-67DE-4050-BA43-E696AE61A7A1")]
    public interface Range
    {
        /// <summary>Direction is a WdCollapseDirection (or its number); left out, the range collapses to its start.</summary>
        void Collapse([Optional] ref object Direction);

        /// <summary>
        /// Puts the markup in place of the range, as it is; the range then covers it. A transform
        /// is not supported.
        /// </summary>
        void InsertXML(string XML, [Optional] ref object Transform);

        /// <summary>
        /// Puts the file's content in place of the range; the range then covers it. An .htm/.html
        /// file (or any file with a body element) gives the inside of its body; any other file is
        /// taken as plain text. Only the whole file can be inserted (no Range bookmark);
        /// ConfirmConversions, Link and Attachment are ignored.
        /// </summary>
        void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions,
            [Optional] ref object Link, [Optional] ref object Attachment);
    }

    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0,
        wdCollapseStart = 1
    }
}
