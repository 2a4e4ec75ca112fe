// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// The application: one profile (its NameSpace) with in-memory accounts, stores, folders and items,
// the explorer and inspector windows open on them, and the application's events.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Raised before an item is sent; setting Cancel keeps it unsent.</summary>
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    /// <summary>Raised when mail arrives in an Inbox, with the EntryIDs of the new items joined by commas.</summary>
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);

    public delegate void ApplicationEvents_11_QuitEventHandler();

    /// <summary>
    /// The application's events. Application extends this interface, as in Outlook; since Quit is
    /// a method of the application too, code subscribes to it through this interface.
    /// </summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        event ApplicationEvents_11_NewMailExEventHandler NewMailEx;

        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public interface Application : ApplicationEvents_11_Event
    {
        NameSpace Session { get; }

        /// <summary>A new, unsaved item of the kind asked for (MailItem or AppointmentItem).</summary>
        object CreateItem(OlItemType ItemType);

        Explorers Explorers { get; }

        Inspectors Inspectors { get; }

        /// <summary>The explorer most recently active, or null when none is open.</summary>
        Explorer ActiveExplorer();

        /// <summary>The inspector most recently active, or null when none is open.</summary>
        Inspector ActiveInspector();

        /// <summary>The window (Explorer or Inspector) most recently active, or null when none is open.</summary>
        object ActiveWindow();

        /// <summary>Outlook's version number, "16.0.0.0".</summary>
        string Version { get; }

        bool IsTrusted { get; }

        string DefaultProfileName { get; }

        /// <summary>The COM add-ins registered with Outlook.</summary>
        COMAddIns COMAddIns { get; }

        new void Quit();
    }

    /// <summary>
    /// A running Outlook. A scene is built from here: <c>Session.AddAccount</c> adds an account with
    /// its mailbox, <c>CreateItem</c> makes items, <c>MailItemClass.Deliver</c> puts received mail
    /// into a folder, <c>MAPIFolderClass.GetExplorer</c> opens an explorer and an item's
    /// <c>GetInspector</c> (or <c>Display</c>) opens its compose or read window.
    /// </summary>
    public class ApplicationClass : Application
    {
        /// <summary>Every open window, the most recently active first.</summary>
        private readonly List<object> _windows = new List<object>();
        private ApplicationEvents_11_QuitEventHandler _quit;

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
            Explorers = new ExplorersClass(Session.SyncRoot);
            Inspectors = new InspectorsClass(Session.SyncRoot);
            NameSpaceClass.Register(Session);
        }

        public NameSpaceClass Session { get; }

        NameSpace Application.Session
        {
            get { return Session; }
        }

        /// <summary>Raised by Send before the item goes; not raised for sends made through a MAPI session.</summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>Raised when mail is delivered into an Inbox (MailItemClass.Deliver).</summary>
        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;

        /// <summary>Raised by Quit before the windows close.</summary>
        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit
        {
            add { _quit += value; }
            remove { _quit -= value; }
        }

        public ExplorersClass Explorers { get; }

        Explorers Application.Explorers
        {
            get { return Explorers; }
        }

        public InspectorsClass Inspectors { get; }

        Inspectors Application.Inspectors
        {
            get { return Inspectors; }
        }

        public string Version { get; set; } = "16.0.0.0";

        public bool IsTrusted
        {
            get { return true; }
        }

        public string DefaultProfileName
        {
            get { return Session.CurrentProfileName; }
        }

        public COMAddInsClass COMAddIns { get; } = new COMAddInsClass();

        COMAddIns Application.COMAddIns
        {
            get { return COMAddIns; }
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

        public Explorer ActiveExplorer()
        {
            lock (Session.SyncRoot) return _windows.OfType<ExplorerClass>().FirstOrDefault();
        }

        public Inspector ActiveInspector()
        {
            lock (Session.SyncRoot) return _windows.OfType<InspectorClass>().FirstOrDefault();
        }

        public object ActiveWindow()
        {
            lock (Session.SyncRoot) return _windows.FirstOrDefault();
        }

        /// <summary>Raises Quit, closes every window without saving and ends the profile's registration.</summary>
        public void Quit()
        {
            _quit?.Invoke();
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

        internal void RaiseNewMailEx(string entryIds)
        {
            NewMailEx?.Invoke(entryIds);
        }

        /// <summary>A window opens behind the active one, and NewExplorer or NewInspector is raised.</summary>
        internal void Opened(object window)
        {
            lock (Session.SyncRoot) _windows.Add(window);
            if (window is ExplorerClass explorer)
                Explorers.Add(explorer);
            else if (window is InspectorClass inspector)
                Inspectors.Add(inspector);
        }

        internal void Activated(object window)
        {
            lock (Session.SyncRoot)
            {
                if (!_windows.Remove(window))
                    throw new InvalidOperationException("The window is closed.");
                _windows.Insert(0, window);
            }
        }

        internal void Closed(object window)
        {
            lock (Session.SyncRoot) _windows.Remove(window);
            if (window is ExplorerClass explorer)
                Explorers.Remove(explorer);
            else if (window is InspectorClass inspector)
                Inspectors.Remove(inspector);
        }
    }
}
