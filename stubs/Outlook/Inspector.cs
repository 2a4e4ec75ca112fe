// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// An inspector (the window of one item) whose editor is a Word document over the item's HTML.
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Inspector
    {
        object CurrentItem { get; }

        /// <summary>A Word Document editing the item's HTML body.</summary>
        object WordEditor { get; }
    }

    public class InspectorClass : Inspector
    {
        private readonly ItemClass _item;
        private DocumentClass _editor;

        internal InspectorClass(ItemClass item)
        {
            _item = item;
        }

        public object CurrentItem
        {
            get { return _item; }
        }

        /// <summary>
        /// Made on first use; what is inserted through it is written straight into the item's
        /// HTMLBody (the body format stays as it is).
        /// </summary>
        public object WordEditor
        {
            get
            {
                lock (_item.Session.SyncRoot)
                    return _editor ?? (_editor = new DocumentClass(() => _item.HTMLBody, _item.WriteHtmlFromEditor));
            }
        }

        public void Close(OlInspectorClose SaveMode)
        {
            _item.Close(SaveMode);
        }
    }
}
