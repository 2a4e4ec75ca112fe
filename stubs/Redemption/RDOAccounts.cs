// Stand-in for Redemption, the MAPI library of the host program, which cannot be had here. The
// accounts of the profile, each seen as the kind its Outlook account is: Exchange, IMAP, POP3,
// HTTP, EAS, or for an olOtherAccount an LDAP account (service "LDAP") or another MAPI account.
using System.Collections;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface IRDOAccount
    {
        string Name { get; }

        bool IsExchange { get; }

        RDOAddressEntry CurrentUser { get; }
    }

    public interface RDOAccount : IRDOAccount
    {
    }

    public interface RDOAccounts : IEnumerable
    {
    }

    public interface IRDOExchangeAccount : IRDOAccount
    {
        /// <summary>Every store the account opens: its mailbox, shared mailboxes, public folders.</summary>
        RDOStores AllStores { get; }

        RDOAddressEntry User { get; }
    }

    public interface RDOExchangeAccount : IRDOExchangeAccount
    {
    }

    public interface IRDOMAPIAccount : IRDOAccount
    {
        string ServiceName { get; }
    }

    public interface RDOMAPIAccount : IRDOMAPIAccount
    {
    }

    public interface IRDOIMAPAccount : IRDOAccount
    {
        string IMAP_Server { get; }

        string SMTP_Server { get; }

        string SMTPAddress { get; }
    }

    public interface RDOIMAPAccount : IRDOIMAPAccount
    {
    }

    public interface RDOPOP3Account : IRDOPOP3Account
    {
    }

    public interface IRDOHTTPAccount : IRDOAccount
    {
        string Server { get; }

        string SMTPAddress { get; }
    }

    public interface RDOHTTPAccount : IRDOHTTPAccount
    {
    }

    public interface IRDOEASAccount : IRDOAccount
    {
        string Server { get; }

        string Email { get; }
    }

    public interface RDOEASAccount : IRDOEASAccount
    {
    }

    public interface IRDOLDAPAccount : IRDOAccount
    {
        string ServerName { get; }
    }

    public interface RDOLDAPAccount : IRDOLDAPAccount
    {
    }

    /// <summary>
    /// Only Count and enumeration are given here, in the order of the profile's accounts.
    /// Redemption's RDOAccounts also reaches an account through Item and other lookups, so code
    /// that calls those does not build against this stub.
    /// </summary>
    public class RDOAccountsClass : RDOAccounts
    {
        private readonly RDOAccountClass[] _accounts;

        internal RDOAccountsClass(RDOAccountClass[] accounts)
        {
            _accounts = accounts;
        }

        public int Count
        {
            get { return _accounts.Length; }
        }

        public IEnumerator GetEnumerator()
        {
            return _accounts.GetEnumerator();
        }
    }

    public class RDOAccountClass : RDOAccount
    {
        internal RDOAccountClass(AccountClass account)
        {
            Account = account;
        }

        /// <summary>The Outlook account this is.</summary>
        public AccountClass Account { get; }

        public string Name
        {
            get { return Account.DisplayName; }
        }

        public bool IsExchange
        {
            get { return Account.AccountType == OlAccountType.olExchange; }
        }

        public RDOAddressEntry CurrentUser
        {
            get
            {
                var entry = ((RecipientClass)Account.CurrentUser).AddressEntry as AddressEntryClass;
                return entry == null ? null : new RDOAddressEntryClass(entry);
            }
        }

        internal static RDOAccountClass Wrap(AccountClass account)
        {
            switch (account.AccountType)
            {
                case OlAccountType.olExchange:
                    return new RDOExchangeAccountClass(account);
                case OlAccountType.olImap:
                    return new RDOIMAPAccountClass(account);
                case OlAccountType.olPop3:
                    return new RDOPOP3AccountClass(account);
                case OlAccountType.olHttp:
                    return new RDOHTTPAccountClass(account);
                case OlAccountType.olEas:
                    return new RDOEASAccountClass(account);
                default:
                    return account.ServiceName == "LDAP"
                        ? (RDOAccountClass)new RDOLDAPAccountClass(account)
                        : new RDOMAPIAccountClass(account);
            }
        }
    }

    public class RDOExchangeAccountClass : RDOAccountClass, RDOExchangeAccount
    {
        internal RDOExchangeAccountClass(AccountClass account) : base(account)
        {
        }

        public RDOStores AllStores
        {
            get { return new RDOStoresClass(Account.Stores.Select(RDOStoreClass.Wrap).ToArray()); }
        }

        public RDOAddressEntry User
        {
            get { return CurrentUser; }
        }
    }

    public class RDOMAPIAccountClass : RDOAccountClass, RDOMAPIAccount
    {
        internal RDOMAPIAccountClass(AccountClass account) : base(account)
        {
        }

        public string ServiceName
        {
            get { return Account.ServiceName ?? string.Empty; }
        }
    }

    public class RDOIMAPAccountClass : RDOAccountClass, RDOIMAPAccount
    {
        internal RDOIMAPAccountClass(AccountClass account) : base(account)
        {
        }

        public string IMAP_Server
        {
            get { return Account.IncomingServer; }
        }

        public string SMTP_Server
        {
            get { return Account.OutgoingServer; }
        }

        public string SMTPAddress
        {
            get { return Account.SmtpAddress; }
        }
    }

    public class RDOPOP3AccountClass : RDOAccountClass, RDOPOP3Account
    {
        internal RDOPOP3AccountClass(AccountClass account) : base(account)
        {
        }

        public string SMTPAddress
        {
            get { return Account.SmtpAddress; }
            set { Account.SmtpAddress = value; }
        }

        public string POP3_Server
        {
            get { return Account.IncomingServer; }
            set { Account.IncomingServer = value; }
        }
    }

    public class RDOHTTPAccountClass : RDOAccountClass, RDOHTTPAccount
    {
        internal RDOHTTPAccountClass(AccountClass account) : base(account)
        {
        }

        public string Server
        {
            get { return Account.IncomingServer; }
        }

        public string SMTPAddress
        {
            get { return Account.SmtpAddress; }
        }
    }

    public class RDOEASAccountClass : RDOAccountClass, RDOEASAccount
    {
        internal RDOEASAccountClass(AccountClass account) : base(account)
        {
        }

        public string Server
        {
            get { return Account.IncomingServer; }
        }

        public string Email
        {
            get { return Account.SmtpAddress; }
        }
    }

    public class RDOLDAPAccountClass : RDOAccountClass, RDOLDAPAccount
    {
        internal RDOLDAPAccountClass(AccountClass account) : base(account)
        {
        }

        public string ServerName
        {
            get { return Account.IncomingServer; }
        }
    }
}
