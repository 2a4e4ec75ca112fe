// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// An inspector (the window of one item) whose editor is a Word document over the item's HTML; and
// the inspectors open now.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void InspectorEvents_10_ActivateEventHandler();

    public delegate void InspectorEvents_10_CloseEventHandler();

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    /// <summary>
    /// An inspector's events. Inspector extends this interface, as in Outlook; since Activate and
    /// Close are methods of the inspector too, code subscribes through this interface.
    /// </summary>
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;

        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : InspectorEvents_10_Event
    {
        object CurrentItem { get; }

        /// <summary>A Word Document editing the item's HTML body.</summary>
        object WordEditor { get; }

        /// <summary>The window's built-in commands (ExecuteMso).</summary>
        CommandBars CommandBars { get; }

        new void Activate();

        void Display(object Modal = null);

        new void Close(OlInspectorClose SaveMode);
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    /// <summary>The inspectors open now, in the order they opened.</summary>
    public interface Inspectors : InspectorsEvents_Event, IEnumerable
    {
        int Count { get; }
    }

    /// <summary>
    /// The window of an item. It is open from when the item's GetInspector first makes it until
    /// it closes (Close, or the item being sent); Display or Activate makes it the active window.
    /// </summary>
    public class InspectorClass : Inspector
    {
        private readonly ItemClass _item;
        private DocumentClass _editor;
        private InspectorEvents_10_ActivateEventHandler _activate;
        private InspectorEvents_10_CloseEventHandler _close;

        internal InspectorClass(ItemClass item)
        {
            _item = item;
            CommandBars = new CommandBarsClass(ExecuteMso);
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

        /// <summary>Knows the message-format commands: MessageFormatHtml, MessageFormatPlainText, MessageFormatRichText.</summary>
        public CommandBars CommandBars { get; }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { _activate += value; }
            remove { _activate -= value; }
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        /// <summary>Makes the inspector the active window and raises its Activate.</summary>
        public void Activate()
        {
            _item.Session.Application.Activated(this);
            _activate?.Invoke();
        }

        /// <summary>Shows the window; it becomes the active window. Modal is not kept.</summary>
        public void Display(object Modal = null)
        {
            Activate();
        }

        public void Close(OlInspectorClose SaveMode)
        {
            _item.Close(SaveMode);
        }

        /// <summary>Raised by the item as its window closes.</summary>
        internal void RaiseClose()
        {
            _close?.Invoke();
        }

        private bool ExecuteMso(string idMso)
        {
            switch (idMso)
            {
                case "MessageFormatHtml":
                    _item.BodyFormat = OlBodyFormat.olFormatHTML;
                    return true;
                case "MessageFormatPlainText":
                    _item.BodyFormat = OlBodyFormat.olFormatPlain;
                    return true;
                case "MessageFormatRichText":
                    _item.BodyFormat = OlBodyFormat.olFormatRichText;
                    return true;
                default:
                    return false;
            }
        }
    }

    public class InspectorsClass : Inspectors, IReadOnlyList<InspectorClass>
    {
        private readonly List<InspectorClass> _inspectors = new List<InspectorClass>();
        private readonly object _syncRoot;

        internal InspectorsClass(object syncRoot)
        {
            _syncRoot = syncRoot;
        }

        /// <summary>Raised when an inspector opens.</summary>
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count
        {
            get { lock (_syncRoot) return _inspectors.Count; }
        }

        /// <summary>Zero-based, as a list.</summary>
        public InspectorClass this[int index]
        {
            get { lock (_syncRoot) return _inspectors[index]; }
        }

        public IEnumerator<InspectorClass> GetEnumerator()
        {
            lock (_syncRoot) return ((IEnumerable<InspectorClass>)_inspectors.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Add(InspectorClass inspector)
        {
            lock (_syncRoot) _inspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
        }

        internal void Remove(InspectorClass inspector)
        {
            lock (_syncRoot) _inspectors.Remove(inspector);
        }
    }
}
