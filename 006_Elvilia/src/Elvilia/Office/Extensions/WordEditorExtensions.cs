using Microsoft.Office.Interop.Word;
using Elvilia.Extensions;

namespace Elvilia.Office.Extensions
{
    #region Word.Document Extensions

    public static class DocumentExtensions
    {
        /// <summary>
        /// Checks for the "_yw_" bookmark built from the track key.
        /// </summary>
        public static bool ContainsBookmark(this Document wordEditor, string trackKey)
        {
            var tag = trackKey.ToBookmarkName();
            return wordEditor.Bookmarks.Exists(tag);
        }
    }

    #endregion

    #region Word.Selection

    public static class SelectionExtensions
    {
        public static void InsertHTML(this Selection selection, string content)
        {
            // The content replaces the current selection range.
            selection.Range.InsertHTML(content);
        }
    }

    #endregion
}
