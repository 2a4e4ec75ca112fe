// Stand-in for Redemption, the MAPI library of the host program, which cannot be had here. The
// stores and folders of the Outlook stand-in's profile, seen through MAPI.
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface _MAPIProp
    {
        string EntryID { get; }
    }

    public interface RDOStore : IRDOStore
    {
    }

    public interface RDOStores : IEnumerable
    {
    }

    public interface IRDOExchangeMailboxStore : IRDOStore
    {
        /// <summary>The store's local data file.</summary>
        string OstPath { get; }

        string ServerName { get; }
    }

    public interface RDOExchangeMailboxStore : IRDOExchangeMailboxStore
    {
    }

    public interface IRDOFolder : _MAPIProp
    {
        string Name { get; }

        RDOItems Items { get; }

        RDOFolders Folders { get; }

        rdoItemType DefaultItemType { get; }
    }

    public interface RDOFolder : IRDOFolder
    {
    }

    public interface RDOFolder2 : RDOFolder
    {
        /// <summary>The appointments of the folder that overlap the time range (given in UTC).</summary>
        RDOItems GetActivitiesForTimeRange(DateTime StartTime, DateTime EndTime, bool IncludeRecurrences);
    }

    public interface RDOFolders : IEnumerable
    {
    }

    /// <summary>
    /// Only mail and appointments are named here. Redemption's rdoItemType also names contacts,
    /// tasks, notes and other kinds, so DefaultItemType gives unnamed values for such folders.
    /// </summary>
    public enum rdoItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1
    }

    public class RDOStoresClass : RDOStores
    {
        private readonly RDOStoreClass[] _stores;

        internal RDOStoresClass(RDOStoreClass[] stores)
        {
            _stores = stores;
        }

        public int Count
        {
            get { return _stores.Length; }
        }

        public IEnumerator GetEnumerator()
        {
            return _stores.GetEnumerator();
        }
    }

    public class RDOStoreClass : RDOStore
    {
        private const int MapiNotFound = unchecked((int)0x8004010F);

        internal RDOStoreClass(StoreClass store)
        {
            Store = store;
        }

        /// <summary>The Outlook store this is.</summary>
        public StoreClass Store { get; }

        public string EntryID
        {
            get { return Store.StoreID; }
        }

        public string Name
        {
            get { return Store.DisplayName; }
            set { Store.DisplayName = value; }
        }

        public TxStoreKind StoreKind
        {
            get
            {
                switch (Store.ExchangeStoreType)
                {
                    case OlExchangeStoreType.olPrimaryExchangeMailbox:
                        return TxStoreKind.skPrimaryExchangeMailbox;
                    case OlExchangeStoreType.olExchangeMailbox:
                    case OlExchangeStoreType.olAdditionalExchangeMailbox:
                        return TxStoreKind.skDelegateExchangeMailbox;
                    case OlExchangeStoreType.olExchangePublicFolder:
                        return TxStoreKind.skPublicFolders;
                }
                switch (Store.Account.AccountType)
                {
                    case OlAccountType.olImap:
                        return TxStoreKind.skIMAP4;
                    case OlAccountType.olEas:
                        return TxStoreKind.skEAS;
                    default:
                        return TxStoreKind.skPstUnicode;
                }
            }
        }

        public RDOFolder IPMRootFolder
        {
            get { return new RDOFolderClass(Store.RootFolder); }
        }

        /// <summary>Throws when the store has no such folder (public folders have none).</summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            var folder = Store.FindDefaultFolder((int)FolderType)
                         ?? throw new COMException("The store has no such default folder: " + FolderType, MapiNotFound);
            return new RDOFolderClass(folder);
        }

        internal static RDOStoreClass Wrap(StoreClass store)
        {
            var isMailbox = store.ExchangeStoreType != OlExchangeStoreType.olNotExchange &&
                            store.ExchangeStoreType != OlExchangeStoreType.olExchangePublicFolder;
            return isMailbox ? new RDOExchangeMailboxStoreClass(store) : new RDOStoreClass(store);
        }
    }

    public class RDOExchangeMailboxStoreClass : RDOStoreClass, RDOExchangeMailboxStore
    {
        internal RDOExchangeMailboxStoreClass(StoreClass store) : base(store)
        {
        }

        public string OstPath
        {
            get { return Store.FilePath; }
        }

        public string ServerName
        {
            get { return Store.Account.ExchangeMailboxServerName; }
        }
    }

    public class RDOFoldersClass : RDOFolders
    {
        private readonly RDOFolderClass[] _folders;

        internal RDOFoldersClass(RDOFolderClass[] folders)
        {
            _folders = folders;
        }

        public int Count
        {
            get { return _folders.Length; }
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.GetEnumerator();
        }
    }

    public class RDOFolderClass : RDOFolder2
    {
        internal RDOFolderClass(MAPIFolderClass folder)
        {
            Folder = folder;
        }

        /// <summary>The Outlook folder this is.</summary>
        public MAPIFolderClass Folder { get; }

        public string EntryID
        {
            get { return Folder.EntryID; }
        }

        public string Name
        {
            get { return Folder.Name; }
        }

        public RDOItems Items
        {
            get { return new RDOItemsClass(Folder, Folder.Items); }
        }

        public RDOFolders Folders
        {
            get { return new RDOFoldersClass(Folder.Folders.Select(folder => new RDOFolderClass(folder)).ToArray()); }
        }

        public rdoItemType DefaultItemType
        {
            get { return (rdoItemType)(int)Folder.DefaultItemType; }
        }

        /// <summary>Recurrences are not kept here; each appointment is one occurrence.</summary>
        public RDOItems GetActivitiesForTimeRange(DateTime StartTime, DateTime EndTime, bool IncludeRecurrences)
        {
            DateTime start = Utc(StartTime), end = Utc(EndTime);
            var found = Folder.Items
                .OfType<AppointmentItemClass>()
                .Where(appointment => appointment.StartUTC <= end && appointment.EndUTC > start)
                .ToArray();
            return new RDOItemsClass(Folder, found);
        }

        private static DateTime Utc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
        }
    }
}
