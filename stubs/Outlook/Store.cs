// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// Stores and their folders, held in memory; a folder keeps the items moved into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class StoreClass
    {
        private const int MapiNotFound = unchecked((int)0x8004010F);

        internal StoreClass(AccountClass account, string displayName, OlExchangeStoreType storeType)
        {
            Account = account;
            DisplayName = displayName;
            ExchangeStoreType = storeType;
            StoreID = NameSpaceClass.NewId();
            var isExchange = storeType != OlExchangeStoreType.olNotExchange;
            FilePath = storeType == OlExchangeStoreType.olExchangePublicFolder
                ? null
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Outlook",
                    displayName + (isExchange ? ".ost" : ".pst"));

            RootFolder = new MAPIFolderClass(this, null, isExchange ? "Top of Information Store" : "Root", OlItemType.olMailItem, null);
            if (storeType == OlExchangeStoreType.olExchangePublicFolder)
                return;

            RootFolder.AddFolder("Inbox", OlItemType.olMailItem, OlDefaultFolders.olFolderInbox);
            RootFolder.AddFolder("Drafts", OlItemType.olMailItem, OlDefaultFolders.olFolderDrafts);
            RootFolder.AddFolder("Sent Items", OlItemType.olMailItem, OlDefaultFolders.olFolderSentMail);
            RootFolder.AddFolder("Deleted Items", OlItemType.olMailItem, OlDefaultFolders.olFolderDeletedItems);
            RootFolder.AddFolder("Outbox", OlItemType.olMailItem, OlDefaultFolders.olFolderOutbox);
            RootFolder.AddFolder("Calendar", OlItemType.olAppointmentItem, OlDefaultFolders.olFolderCalendar);
        }

        public AccountClass Account { get; }

        public NameSpaceClass Session
        {
            get { return Account.Session; }
        }

        public string DisplayName { get; set; }

        public string StoreID { get; }

        public OlExchangeStoreType ExchangeStoreType { get; set; }

        /// <summary>The local data file (the OST of an Exchange mailbox); settable to point a scene at a folder of its own.</summary>
        public string FilePath { get; set; }

        /// <summary>The top of the folder tree that holds the mail folders.</summary>
        public MAPIFolderClass RootFolder { get; }

        public MAPIFolderClass GetRootFolder()
        {
            return RootFolder;
        }

        public MAPIFolderClass GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return FindDefaultFolder((int)FolderType)
                   ?? throw new COMException("The store has no such default folder: " + FolderType, MapiNotFound);
        }

        /// <summary>The default folder with this number, or null.</summary>
        internal MAPIFolderClass FindDefaultFolder(int folderType)
        {
            return RootFolder.Folders.FirstOrDefault(folder => (int?)folder.DefaultFolderType == folderType);
        }
    }

    public class MAPIFolderClass
    {
        private readonly List<MAPIFolderClass> _folders = new List<MAPIFolderClass>();
        private readonly List<ItemClass> _items = new List<ItemClass>();

        internal MAPIFolderClass(StoreClass store, MAPIFolderClass parent, string name, OlItemType defaultItemType, OlDefaultFolders? defaultFolderType)
        {
            Store = store;
            Parent = parent;
            Name = name;
            DefaultItemType = defaultItemType;
            DefaultFolderType = defaultFolderType;
            EntryID = NameSpaceClass.NewId();
        }

        public StoreClass Store { get; }

        public NameSpaceClass Session
        {
            get { return Store.Session; }
        }

        /// <summary>Null for the store's root folder.</summary>
        public MAPIFolderClass Parent { get; }

        public string Name { get; set; }

        public string EntryID { get; }

        public string StoreID
        {
            get { return Store.StoreID; }
        }

        public OlItemType DefaultItemType { get; }

        /// <summary>Which default folder this is, or null for a folder of the user's own.</summary>
        public OlDefaultFolders? DefaultFolderType { get; }

        public IReadOnlyList<MAPIFolderClass> Folders
        {
            get { lock (Session.SyncRoot) return _folders.ToArray(); }
        }

        /// <summary>The items now in the folder, in the order they came in.</summary>
        public IReadOnlyList<ItemClass> Items
        {
            get { lock (Session.SyncRoot) return _items.ToArray(); }
        }

        public MAPIFolderClass AddFolder(string name, OlItemType defaultItemType = OlItemType.olMailItem)
        {
            return AddFolder(name, defaultItemType, null);
        }

        /// <summary>Opens an explorer window on this folder, with nothing selected.</summary>
        public ExplorerClass GetExplorer()
        {
            return new ExplorerClass(Session.Application, this);
        }

        internal MAPIFolderClass AddFolder(string name, OlItemType defaultItemType, OlDefaultFolders? defaultFolderType)
        {
            var folder = new MAPIFolderClass(Store, this, name, defaultItemType, defaultFolderType);
            lock (Session.SyncRoot) _folders.Add(folder);
            return folder;
        }

        internal void Add(ItemClass item)
        {
            _items.Add(item);
        }

        internal void Remove(ItemClass item)
        {
            _items.Remove(item);
        }
    }
}
