// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// An explorer (Outlook's main window) on a folder, with the items the user has selected.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Explorer
    {
        /// <summary>The items selected now.</summary>
        Selection Selection { get; }
    }

    public interface Selection
    {
        /// <summary>One-based; out of range throws.</summary>
        object this[object Index] { get; }
    }

    public class ExplorerClass : Explorer
    {
        private readonly ApplicationClass _application;
        private readonly List<object> _selected = new List<object>();

        internal ExplorerClass(ApplicationClass application, MAPIFolderClass folder)
        {
            _application = application;
            CurrentFolder = folder;
            application.Opened(this);
        }

        public MAPIFolderClass CurrentFolder { get; set; }

        public Selection Selection
        {
            get { lock (_selected) return new SelectionClass(_selected.ToArray()); }
        }

        public void AddToSelection(object Item)
        {
            lock (_selected)
            {
                if (!_selected.Contains(Item))
                    _selected.Add(Item ?? throw new ArgumentNullException(nameof(Item)));
            }
        }

        public void ClearSelection()
        {
            lock (_selected) _selected.Clear();
        }

        public void Close()
        {
            _application.Closed(this);
        }
    }

    public class SelectionClass : Selection, IEnumerable
    {
        private readonly object[] _items;

        internal SelectionClass(object[] items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Length; }
        }

        public object this[object Index]
        {
            get
            {
                var index = Convert.ToInt32(Index);
                if (index < 1 || index > _items.Length)
                    throw new COMException("Array index out of bounds.");
                return _items[index - 1];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
