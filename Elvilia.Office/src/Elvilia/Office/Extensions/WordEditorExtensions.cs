using System.IO;
using System.Text;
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
            return wordEditor.Bookmarks.Exists(trackKey.ToBookmarkName());
        }
    }

    #endregion

    #region Word.Range

    public static class RangeExtensions
    {
        /// <summary>
        /// Word has no call that takes HTML text, so the content goes through a temporary .htm
        /// file, which Word converts on insertion; it replaces the range. The charset meta keeps
        /// non-ASCII text intact, and the file is deleted afterwards even when Word fails.
        /// </summary>
        public static void InsertHTML(this Range range, string content)
        {
            var path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".htm");
            File.WriteAllText(path,
                "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>" +
                content + "</body></html>",
                new UTF8Encoding(false));

            try
            {
                range.InsertFile(path);
            }
            finally
            {
                File.Delete(path);
            }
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
