// Stand-in for Redemption, the MAPI library of the host program, which cannot be had here. A
// session reaches the Outlook stand-in's in-memory store of a profile: by logging on to a running
// profile (by name, or the current one) or by taking a NameSpace's MAPIOBJECT.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface RDOSession : IRDOSession
    {
        /// <summary>The MAPI session; set it to a NameSpace's MAPIOBJECT to share that profile.</summary>
        object MAPIOBJECT { get; set; }

        /// <summary>The RDO object over an Outlook item, folder, store or account of the same profile.</summary>
        object GetRDOObjectFromOutlookObject(object OutlookObject);
    }

    public interface RDOExchangeConnectionProperties
    {
        string ROH_ProxyServer { get; }

        string ServerName { get; }
    }

    public interface IMAPIUtils
    {
        /// <summary>The profile of the running Outlook (the one started last), or null.</summary>
        string CurrentProfileName { get; }
    }

    public interface MAPIUtils : IMAPIUtils
    {
    }

    /// <summary>Creates Redemption's objects, as the library's loader does.</summary>
    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession()
        {
            return new RDOSessionClass();
        }

        public static MAPIUtils new_MAPIUtils()
        {
            return new MAPIUtilsClass();
        }
    }

    public class MAPIUtilsClass : MAPIUtils
    {
        public string CurrentProfileName
        {
            get { return NameSpaceClass.FindProfile(null)?.CurrentProfileName; }
        }
    }

    public class RDOSessionClass : RDOSession
    {
        private const int MapiLogonFailed = unchecked((int)0x80040111);
        private const int MapiNotFound = unchecked((int)0x8004010F);
        private const int InvalidArgument = unchecked((int)0x80070057);

        private NameSpaceClass _profile;

        /// <summary>The Outlook profile the session is logged on to, or null.</summary>
        public NameSpaceClass Profile
        {
            get { return _profile; }
        }

        public bool LoggedOn
        {
            get { return _profile != null; }
        }

        /// <summary>Logs on to the running profile of that name; with no name, to the current one.</summary>
        public void Logon(object ProfileName, object Password, object ShowDialog, object NewSession, object ParentWindowHandle, object NoMail)
        {
            var name = ProfileName as string;
            _profile = NameSpaceClass.FindProfile(name)
                       ?? throw new COMException("No running profile " + (string.IsNullOrEmpty(name) ? "to log on to." : "named " + name + "."), MapiLogonFailed);
        }

        public object MAPIOBJECT
        {
            get { return _profile; }
            set
            {
                _profile = value as NameSpaceClass
                           ?? throw new COMException("MAPIOBJECT must be an Outlook NameSpace's MAPIOBJECT.", InvalidArgument);
            }
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType)
        {
            var store = Logged().DefaultStore ?? throw new COMException("The profile has no store.", MapiNotFound);
            return new RDOStoreClass(store).GetDefaultFolder(FolderType);
        }

        public RDOAddressEntry CurrentUser
        {
            get
            {
                var user = (RecipientClass)Logged().CurrentUser;
                return user == null ? null : new RDOAddressEntryClass((AddressEntryClass)user.AddressEntry);
            }
        }

        public RDOAccounts Accounts
        {
            get { return new RDOAccountsClass(Logged().Accounts.Select(RDOAccountClass.Wrap).ToArray()); }
        }

        /// <summary>Exchange mailboxes here are cached: connected, or cached offline when the profile works offline.</summary>
        public rdoExchangeConnectionMode ExchangeConnectionMode
        {
            get
            {
                var profile = Logged();
                if (profile.Accounts.All(account => account.AccountType != OlAccountType.olExchange))
                    return rdoExchangeConnectionMode.olNoExchange;
                return profile.Offline ? rdoExchangeConnectionMode.olCachedOffline : rdoExchangeConnectionMode.olCachedConnectedFull;
            }
        }

        public bool Offline
        {
            get { return Logged().Offline; }
            set { Logged().Offline = value; }
        }

        /// <summary>The settings of the first Exchange account (empty when there is none).</summary>
        public RDOExchangeConnectionProperties ExchangeConnectionProperties
        {
            get
            {
                var exchange = Logged().Accounts.FirstOrDefault(account => account.AccountType == OlAccountType.olExchange);
                return new RDOExchangeConnectionPropertiesClass(exchange?.ProxyServer, exchange?.ExchangeMailboxServerName);
            }
        }

        public object GetRDOObjectFromOutlookObject(object OutlookObject)
        {
            Logged();
            switch (OutlookObject)
            {
                case ItemClass item:
                    return RDOMailClass.Wrap(item);
                case MAPIFolderClass folder:
                    return new RDOFolderClass(folder);
                case StoreClass store:
                    return RDOStoreClass.Wrap(store);
                case AccountClass account:
                    return RDOAccountClass.Wrap(account);
                default:
                    throw new COMException("Not an Outlook object this session knows.", InvalidArgument);
            }
        }

        private NameSpaceClass Logged()
        {
            return _profile ?? throw new COMException("The session is not logged on.", MapiLogonFailed);
        }

        internal static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }
    }

    public class RDOExchangeConnectionPropertiesClass : RDOExchangeConnectionProperties
    {
        internal RDOExchangeConnectionPropertiesClass(string proxyServer, string serverName)
        {
            ROH_ProxyServer = proxyServer;
            ServerName = serverName;
        }

        public string ROH_ProxyServer { get; }

        public string ServerName { get; }
    }
}
