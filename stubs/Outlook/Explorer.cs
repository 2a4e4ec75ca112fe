// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// An explorer (Outlook's main window) on a folder, with the items the user has selected and the
// reply being written inline in its reading pane; and the explorers open now.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_ActivateEventHandler();

    public delegate void ExplorerEvents_10_CloseEventHandler();

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);

    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    /// <summary>
    /// An explorer's events. Explorer extends this interface, as in Outlook; since Activate and
    /// Close are methods of the explorer too, code subscribes through this interface.
    /// </summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;

        event ExplorerEvents_10_CloseEventHandler Close;

        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public interface Explorer : ExplorerEvents_10_Event
    {
        /// <summary>The items selected now.</summary>
        Selection Selection { get; }

        /// <summary>The reply being written in the reading pane, or null.</summary>
        object ActiveInlineResponse { get; }

        /// <summary>The Word Document editing the inline reply, or null.</summary>
        object ActiveInlineResponseWordEditor { get; }

        new void Activate();

        void Display();

        new void Close();
    }

    public interface Selection
    {
        /// <summary>One-based; out of range throws.</summary>
        object this[object Index] { get; }
    }

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    /// <summary>The explorers open now, in the order they opened.</summary>
    public interface Explorers : ExplorersEvents_Event, IEnumerable
    {
        int Count { get; }
    }

    /// <summary>
    /// An explorer on a folder. It is open from when it is made (MAPIFolderClass.GetExplorer)
    /// until Close; Display or Activate makes it the active window, and the selection and inline
    /// reply are set here as the user would set them.
    /// </summary>
    public class ExplorerClass : Explorer
    {
        private readonly ApplicationClass _application;
        private readonly List<object> _selected = new List<object>();
        private MailItemClass _inlineResponse;
        private DocumentClass _inlineEditor;
        private ExplorerEvents_10_ActivateEventHandler _activate;
        private ExplorerEvents_10_CloseEventHandler _close;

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

        public object ActiveInlineResponse
        {
            get { return _inlineResponse; }
        }

        public object ActiveInlineResponseWordEditor
        {
            get
            {
                var item = _inlineResponse;
                if (item == null)
                    return null;
                lock (item.Session.SyncRoot)
                    return _inlineEditor ?? (_inlineEditor = new DocumentClass(() => item.HTMLBody, item.WriteHtmlFromEditor));
            }
        }

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate
        {
            add { _activate += value; }
            remove { _activate -= value; }
        }

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        /// <summary>Makes the explorer the active window and raises its Activate.</summary>
        public void Activate()
        {
            _application.Activated(this);
            _activate?.Invoke();
        }

        /// <summary>Shows the explorer; it becomes the active window.</summary>
        public void Display()
        {
            Activate();
        }

        /// <summary>Adds the item to the selection and raises SelectionChange.</summary>
        public void AddToSelection(object Item)
        {
            lock (_selected)
            {
                if (_selected.Contains(Item))
                    return;
                _selected.Add(Item ?? throw new ArgumentNullException(nameof(Item)));
            }
            SelectionChange?.Invoke();
        }

        /// <summary>Empties the selection; raises SelectionChange when something was selected.</summary>
        public void ClearSelection()
        {
            lock (_selected)
            {
                if (_selected.Count == 0)
                    return;
                _selected.Clear();
            }
            SelectionChange?.Invoke();
        }

        /// <summary>
        /// The user starts writing the mail (a reply, usually: MailItemClass.Reply) inline in the
        /// reading pane: it becomes ActiveInlineResponse and InlineResponse is raised. A reply
        /// already inline is closed first.
        /// </summary>
        public void StartInlineResponse(MailItemClass item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            CloseInlineResponse();
            _inlineResponse = item;
            item.InlineIn = this;
            InlineResponse?.Invoke(item);
        }

        /// <summary>The inline reply is discarded, or popped out, or sent: raises InlineResponseClose.</summary>
        public void CloseInlineResponse()
        {
            var item = _inlineResponse;
            if (item == null)
                return;
            InlineResponseClose?.Invoke();
            item.InlineIn = null;
            _inlineResponse = null;
            _inlineEditor = null;
        }

        /// <summary>Closes an inline reply, raises Close, and the explorer is no longer open.</summary>
        public void Close()
        {
            CloseInlineResponse();
            _close?.Invoke();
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

    public class ExplorersClass : Explorers, IReadOnlyList<ExplorerClass>
    {
        private readonly List<ExplorerClass> _explorers = new List<ExplorerClass>();
        private readonly object _syncRoot;

        internal ExplorersClass(object syncRoot)
        {
            _syncRoot = syncRoot;
        }

        /// <summary>Raised when an explorer opens.</summary>
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count
        {
            get { lock (_syncRoot) return _explorers.Count; }
        }

        /// <summary>Zero-based, as a list.</summary>
        public ExplorerClass this[int index]
        {
            get { lock (_syncRoot) return _explorers[index]; }
        }

        public IEnumerator<ExplorerClass> GetEnumerator()
        {
            lock (_syncRoot) return ((IEnumerable<ExplorerClass>)_explorers.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Add(ExplorerClass explorer)
        {
            lock (_syncRoot) _explorers.Add(explorer);
            NewExplorer?.Invoke(explorer);
        }

        internal void Remove(ExplorerClass explorer)
        {
            lock (_syncRoot) _explorers.Remove(explorer);
        }
    }
}
