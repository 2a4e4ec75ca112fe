// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// The session of one profile. It holds the in-memory store of everything (accounts, their stores,
// the address book, the items by EntryID); its MAPIOBJECT is that store itself, which the
// Redemption stand-in's RDOSession takes to reach the same objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public interface NameSpace : _NameSpace
    {
        Accounts Accounts { get; }

        /// <summary>The user of the default account, or null when there is no account yet.</summary>
        Recipient CurrentUser { get; }

        /// <summary>The item with this EntryID; EntryIDStore (left out or null) limits the search to one store.</summary>
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
    }

    public class NameSpaceClass : NameSpace
    {
        private const int MapiNotFound = unchecked((int)0x8004010F);

        private static readonly object ProfilesSync = new object();
        private static readonly List<NameSpaceClass> Profiles = new List<NameSpaceClass>();

        private readonly List<AccountClass> _accounts = new List<AccountClass>();
        private readonly List<AddressEntryClass> _addressBook = new List<AddressEntryClass>();
        private readonly Dictionary<string, ItemClass> _items = new Dictionary<string, ItemClass>(StringComparer.OrdinalIgnoreCase);

        internal NameSpaceClass(ApplicationClass application, string profileName)
        {
            Application = application;
            CurrentProfileName = profileName ?? throw new ArgumentNullException(nameof(profileName));
        }

        public ApplicationClass Application { get; }

        public string CurrentProfileName { get; }

        /// <summary>Guards every collection of this profile (folders, items, windows).</summary>
        public object SyncRoot { get; } = new object();

        /// <summary>Whether Outlook works offline; the MAPI session sees the same flag.</summary>
        public bool Offline { get; set; }

        public AccountsClass Accounts
        {
            get { lock (SyncRoot) return new AccountsClass(_accounts.ToArray()); }
        }

        Accounts NameSpace.Accounts
        {
            get { return Accounts; }
        }

        /// <summary>The first account added.</summary>
        public AccountClass DefaultAccount
        {
            get { lock (SyncRoot) return _accounts.FirstOrDefault(); }
        }

        public Recipient CurrentUser
        {
            get { return DefaultAccount?.CurrentUser; }
        }

        /// <summary>Every store of every account.</summary>
        public IReadOnlyList<StoreClass> Stores
        {
            get { lock (SyncRoot) return _accounts.SelectMany(account => account.Stores).ToArray(); }
        }

        /// <summary>The mailbox of the default account.</summary>
        public StoreClass DefaultStore
        {
            get { return DefaultAccount?.DeliveryStore; }
        }

        /// <summary>The MAPI session of this profile, handed to Redemption; here the in-memory store itself.</summary>
        public object MAPIOBJECT
        {
            get { return this; }
        }

        /// <summary>A default folder of the default store.</summary>
        public MAPIFolderClass GetDefaultFolder(OlDefaultFolders FolderType)
        {
            var store = DefaultStore ?? throw new COMException("The profile has no store yet.", MapiNotFound);
            return store.GetDefaultFolder(FolderType);
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var storeId = EntryIDStore as string;
            lock (SyncRoot)
            {
                if (EntryIDItem != null && _items.TryGetValue(EntryIDItem, out var item) &&
                    (string.IsNullOrEmpty(storeId) || string.Equals(item.Parent?.Store.StoreID, storeId, StringComparison.OrdinalIgnoreCase)))
                    return item;
            }
            throw new COMException("The item could not be found: " + EntryIDItem, MapiNotFound);
        }

        /// <summary>
        /// Adds a mail account with its own mailbox store (Inbox, Drafts, Sent Items, Deleted Items,
        /// Outbox, Calendar). The user of an Exchange account is an Exchange user of the address
        /// book (address type EX); the user of any other account has an SMTP address entry.
        /// </summary>
        public AccountClass AddAccount(string displayName, string smtpAddress, OlAccountType accountType)
        {
            var entry = accountType == OlAccountType.olExchange
                ? AddExchangeUser(displayName, smtpAddress)
                : AddressEntryClass.Smtp(displayName, smtpAddress);
            var account = new AccountClass(this, accountType, displayName, smtpAddress, entry);
            lock (SyncRoot) _accounts.Add(account);
            return account;
        }

        /// <summary>An Exchange user of the address book (the global address list).</summary>
        public AddressEntryClass AddExchangeUser(string name, string smtpAddress)
        {
            return AddToAddressBook(AddressEntryClass.Exchange(name, smtpAddress, OlAddressEntryUserType.olExchangeUserAddressEntry));
        }

        public AddressEntryClass AddExchangeDistributionList(string name, string smtpAddress)
        {
            return AddToAddressBook(AddressEntryClass.Exchange(name, smtpAddress, OlAddressEntryUserType.olExchangeDistributionListAddressEntry));
        }

        /// <summary>An unresolved recipient of nobody's item, as typed (a name or an address).</summary>
        public RecipientClass CreateRecipient(string RecipientName)
        {
            return new RecipientClass(this, null, RecipientName);
        }

        /// <summary>
        /// What a name or address resolves to: an entry of the address book with that name or SMTP
        /// address, else a new SMTP entry when the text is an address ("Name &lt;a@b&gt;" or
        /// "a@b"), else null.
        /// </summary>
        public AddressEntryClass ResolveAddress(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            string name = null, address = text;
            var named = Regex.Match(text, @"^\s*""?([^""<]*?)""?\s*<([^>]+)>\s*$");
            if (named.Success)
            {
                name = named.Groups[1].Value.Trim();
                address = named.Groups[2].Value.Trim();
            }

            lock (SyncRoot)
            {
                var known = _addressBook.FirstOrDefault(entry => string.Equals(entry.SmtpAddress, address, StringComparison.OrdinalIgnoreCase))
                            ?? _addressBook.FirstOrDefault(entry => string.Equals(entry.Name, text, StringComparison.OrdinalIgnoreCase));
                if (known != null)
                    return known;
            }

            if (!Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return null;
            return AddressEntryClass.Smtp(string.IsNullOrEmpty(name) ? address : name, address);
        }

        internal static void Register(NameSpaceClass profile)
        {
            lock (ProfilesSync)
            {
                Profiles.RemoveAll(p => string.Equals(p.CurrentProfileName, profile.CurrentProfileName, StringComparison.OrdinalIgnoreCase));
                Profiles.Add(profile);
            }
        }

        internal static void Unregister(NameSpaceClass profile)
        {
            lock (ProfilesSync) Profiles.Remove(profile);
        }

        /// <summary>The running profile of that name; the one started last when no name is given.</summary>
        internal static NameSpaceClass FindProfile(string profileName)
        {
            lock (ProfilesSync)
            {
                return string.IsNullOrEmpty(profileName)
                    ? Profiles.LastOrDefault()
                    : Profiles.LastOrDefault(p => string.Equals(p.CurrentProfileName, profileName, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal static string NewId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        internal void Register(ItemClass item)
        {
            lock (SyncRoot) _items[item.EntryID] = item;
        }

        internal void Unregister(ItemClass item)
        {
            lock (SyncRoot) _items.Remove(item.EntryID);
        }

        private AddressEntryClass AddToAddressBook(AddressEntryClass entry)
        {
            lock (SyncRoot) _addressBook.Add(entry);
            return entry;
        }
    }
}
