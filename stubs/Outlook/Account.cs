// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// Mail accounts of the profile, each with its mailbox store and any further stores it opens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Accounts : IEnumerable
    {
    }

    public interface Account
    {
        OlAccountType AccountType { get; }

        string DisplayName { get; }

        string SmtpAddress { get; }

        string UserName { get; }

        Recipient CurrentUser { get; }

        string ExchangeMailboxServerName { get; }

        string ExchangeMailboxServerVersion { get; }
    }

    public class AccountsClass : Accounts, IEnumerable<AccountClass>
    {
        private readonly AccountClass[] _accounts;

        internal AccountsClass(AccountClass[] accounts)
        {
            _accounts = accounts;
        }

        public int Count
        {
            get { return _accounts.Length; }
        }

        /// <summary>One-based, as in Outlook.</summary>
        public AccountClass this[int index]
        {
            get
            {
                if (index < 1 || index > _accounts.Length)
                    throw new COMException("Array index out of bounds.");
                return _accounts[index - 1];
            }
        }

        public IEnumerator<AccountClass> GetEnumerator()
        {
            return ((IEnumerable<AccountClass>)_accounts).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The members Outlook's Account has can be set here to shape a scene; the server fields below
    /// them are what a MAPI session reads of the account's settings.
    /// </summary>
    public class AccountClass : Account
    {
        private readonly NameSpaceClass _session;
        private readonly List<StoreClass> _stores = new List<StoreClass>();

        internal AccountClass(NameSpaceClass session, OlAccountType accountType, string displayName, string smtpAddress, AddressEntryClass user)
        {
            _session = session;
            AccountType = accountType;
            DisplayName = displayName;
            UserName = displayName;
            SmtpAddress = smtpAddress;
            CurrentUser = new RecipientClass(session, user);
            DeliveryStore = AddStore(smtpAddress,
                accountType == OlAccountType.olExchange ? OlExchangeStoreType.olPrimaryExchangeMailbox : OlExchangeStoreType.olNotExchange);
        }

        public NameSpaceClass Session
        {
            get { return _session; }
        }

        public OlAccountType AccountType { get; set; }

        public string DisplayName { get; set; }

        public string SmtpAddress { get; set; }

        public string UserName { get; set; }

        public Recipient CurrentUser { get; }

        public string ExchangeMailboxServerName { get; set; }

        public string ExchangeMailboxServerVersion { get; set; }

        /// <summary>Incoming server (IMAP, POP3, HTTP, EAS) or directory server (LDAP).</summary>
        public string IncomingServer { get; set; }

        public string OutgoingServer { get; set; }

        /// <summary>The MAPI service of an olOtherAccount ("GSync", or "LDAP" for a directory account).</summary>
        public string ServiceName { get; set; }

        /// <summary>The RPC-over-HTTP proxy of an Exchange account.</summary>
        public string ProxyServer { get; set; }

        /// <summary>The mailbox the account delivers into and sends from.</summary>
        public StoreClass DeliveryStore { get; }

        public IReadOnlyList<StoreClass> Stores
        {
            get { lock (_session.SyncRoot) return _stores.ToArray(); }
        }

        /// <summary>
        /// Opens a further store under this account (a shared mailbox or public folders). A
        /// mailbox gets the default folders; public folders only the root.
        /// </summary>
        public StoreClass AddStore(string displayName, OlExchangeStoreType storeType)
        {
            var store = new StoreClass(this, displayName, storeType);
            lock (_session.SyncRoot) _stores.Add(store);
            return store;
        }
    }
}
