// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// The application: one profile (its NameSpace) with in-memory accounts, stores, folders and items,
// and the explorer and inspector windows open on them.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Application
    {
        NameSpace Session { get; }

        /// <summary>A new, unsaved item of the kind asked for (MailItem or AppointmentItem).</summary>
        object CreateItem(OlItemType ItemType);
    }

    /// <summary>Raised before an item is sent; setting Cancel keeps it unsent.</summary>
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    /// <summary>
    /// A running Outlook. A scene is built from here: <c>Session.AddAccount</c> adds an account with
    /// its mailbox, <c>CreateItem</c> makes items, <c>MailItemClass.Deliver</c> puts received mail
    /// into a folder, <c>MAPIFolderClass.GetExplorer</c> opens an explorer and an item's
    /// <c>GetInspector</c> opens its compose or read window.
    /// </summary>
    public class ApplicationClass : Application
    {
        private readonly List<ExplorerClass> _explorers = new List<ExplorerClass>();
        private readonly List<InspectorClass> _inspectors = new List<InspectorClass>();

        /// <summary>Starts Outlook on the profile named "Outlook".</summary>
        public ApplicationClass() : this("Outlook")
        {
        }

        /// <summary>
        /// Starts Outlook on a new, empty profile of this name. The profile becomes the current one
        /// that a MAPI session logging on by this name (or by no name) reaches.
        /// </summary>
        public ApplicationClass(string profileName)
        {
            Session = new NameSpaceClass(this, profileName);
            NameSpaceClass.Register(Session);
        }

        public NameSpaceClass Session { get; }

        NameSpace Application.Session
        {
            get { return Session; }
        }

        /// <summary>Raised by Send before the item goes; not raised for sends made through a MAPI session.</summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public IReadOnlyList<ExplorerClass> Explorers
        {
            get { lock (Session.SyncRoot) return _explorers.ToArray(); }
        }

        public IReadOnlyList<InspectorClass> Inspectors
        {
            get { lock (Session.SyncRoot) return _inspectors.ToArray(); }
        }

        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new MailItemClass(this);
                case OlItemType.olAppointmentItem:
                    return new AppointmentItemClass(this);
                default:
                    throw new ArgumentOutOfRangeException(nameof(ItemType), ItemType, "This Outlook creates mail and appointments only.");
            }
        }

        /// <summary>Closes every window without saving and ends the profile's registration.</summary>
        public void Quit()
        {
            foreach (var inspector in Inspectors)
                inspector.Close(OlInspectorClose.olDiscard);
            foreach (var explorer in Explorers)
                explorer.Close();
            NameSpaceClass.Unregister(Session);
        }

        /// <summary>True when a handler cancelled the send.</summary>
        internal bool RaiseItemSend(object item)
        {
            var handler = ItemSend;
            if (handler == null)
                return false;
            var cancel = false;
            handler(item, ref cancel);
            return cancel;
        }

        internal void Opened(ExplorerClass explorer)
        {
            lock (Session.SyncRoot) _explorers.Add(explorer);
        }

        internal void Closed(ExplorerClass explorer)
        {
            lock (Session.SyncRoot) _explorers.Remove(explorer);
        }

        internal void Opened(InspectorClass inspector)
        {
            lock (Session.SyncRoot) _inspectors.Add(inspector);
        }

        internal void Closed(InspectorClass inspector)
        {
            lock (Session.SyncRoot) _inspectors.Remove(inspector);
        }
    }
}
