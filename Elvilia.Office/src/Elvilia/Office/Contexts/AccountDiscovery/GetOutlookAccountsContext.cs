/*
 * Classifies each Outlook account in the open Redemption session as Exchange, Gmail or other, and
 * returns the result keyed by SMTP address. GetOutlookAccounts runs Execute and then reads
 * FoundAccounts, which OperateOnRdoSession fills by passing every account that has a current user
 * through GetOutlookAccount. Each account is tried in a fixed order: MX records of its mail domain
 * first, then the Office 365 checks, then the Gmail checks, with Other as the fallback. The Office
 * 365 checks are Autodiscover and then the RPC-over-HTTP proxy for Exchange accounts, and a
 * server-name suffix for all other accounts. The injected AutoDContext is shared across accounts,
 * and its Account is overwritten before each run.
 */
using System;
using System.Linq;
using Redemption;
using Elvilia.Data.Models;
using Elvilia.Helpers;
using Newtonsoft.Json;
using Ninject;
using System.Collections.Generic;
using System.Xml;

namespace Elvilia.Office.Contexts.AccountDiscovery
{
    public class GetOutlookAccountsContext : RdoSessionContext
    {
        /// <summary>
        /// Each suffix list is matched with EndsWith, ignoring case, against a host or server name.
        /// For example, "mail.protection.outlook.com" matches "outlook.com".
        /// </summary>
        private static readonly string[] O365MxSuffixes = new[] { "outlook.com" };
        private static readonly string[] GmailMxSuffixes = new[] { "google.com", "googlemail.com" };
        private static readonly string[] O365SmtpSuffixes = new[] { "office365.com" };
        private static readonly string[] GmailSmtpSuffixes = new[] { "gmail.com", "googlemail.com" };

        /// <summary>
        /// Stays null until OperateOnRdoSession runs, then holds the classified accounts that have
        /// an SMTP address.
        /// </summary>
        public OutlookAccount[] FoundAccounts { get; set; }

        [Inject]
        public AutoDiscoverContext AutoDContext { get; set; }

        [Inject]
        public DnsHelper DnsHelper { get; set; }

        public virtual OutlookAccountsModel GetOutlookAccounts()
        {
            Execute();

            // No qualifying account produces null, not an empty model.
            if (FoundAccounts == null || FoundAccounts.Length == 0)
            {
                return null;
            }

            // Keys are SMTP addresses and values are the lower-cased provider name, so Gmail
            // becomes "gmail". ToDictionary throws if two entries left after Distinct share an
            // address.
            return new OutlookAccountsModel
            {
                Accounts = FoundAccounts.ToDictionary(a => a.SmtpAddress, a => a.Provider.ToString().ToLower())
            };
        }

        protected override void OperateOnRdoSession()
        {
            // Accounts without a current user are dropped before classification, because every
            // lookup reads CurrentUser.SMTPAddress. Entries whose address is null are dropped only
            // after classification and logging.
            FoundAccounts = RDOSession.Accounts.Cast<IRDOAccount>()
                .Where(a => a.CurrentUser != null)
                .Select(GetOutlookAccount)
                .Distinct()
                .Where(a => a.SmtpAddress != null)
                .ToArray();
        }

        private OutlookAccount GetOutlookAccount(IRDOAccount account)
        {
            // The first non-null result wins, and GetOtherAccount never returns null, so every
            // account gets a classification.
            var outlookAccount = GetAccountByMxRecords(account) ??
                GetO365Account(account) ??
                GetGmailAccount(account) ??
                GetOtherAccount(account);

            if (outlookAccount != null)
            {
                // A null AdditionalInfo is logged as an empty string.
                var debugValues = new Dictionary<string, object>
                {
                    { "SMTPAddress", outlookAccount.SmtpAddress },
                    { "DiscoveredProvider", outlookAccount.Provider.ToString() },
                    { "DiscoveryMethod", outlookAccount.DiscoveryMethod.ToString() },
                    { "AdditionalInfo", outlookAccount.AdditionalInfo ?? string.Empty }
                };
                Logger.Info("Outlook account discovery='{0}'", JsonConvert.SerializeObject(debugValues, Newtonsoft.Json.Formatting.Indented));
            }

            return outlookAccount;
        }

        private OutlookAccount GetO365Account(IRDOAccount account)
        {
            // Exchange accounts go only through Autodiscover and the proxy check. The
            // server-suffix check applies to every other account type.
            if (account.IsExchange)
            {
                return GetExchangeAccount(account as IRDOExchangeAccount);
            }
            else
            {
                var server = GetEmailServer(account);

                // For example, a server of "smtp.office365.com" is classified as Exchange, with
                // the server kept in AdditionalInfo.
                if (server != null && O365SmtpSuffixes.Any(s => server.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                {
                    return new OutlookAccount
                    {
                        SmtpAddress = account.CurrentUser.SMTPAddress,
                        Provider = AccountProvider.Exchange,
                        DiscoveryMethod = DiscoveryMethod.Account,
                        AdditionalInfo = server
                    };
                }
            }
            return null;
        }

        private OutlookAccount GetGmailAccount(IRDOAccount account)
        {
            // A MAPI account whose service is "GSync" (any case) counts as Gmail with no server
            // lookup.
            var mapiAccount = account as IRDOMAPIAccount;
            // NOTE: special check for G Suite profiles (GSync MAPI profiles)
            if (mapiAccount != null && mapiAccount.ServiceName.Equals("GSync", StringComparison.OrdinalIgnoreCase))
            {
                return new OutlookAccount
                {
                    SmtpAddress = account.CurrentUser.SMTPAddress,
                    Provider = AccountProvider.Gmail,
                    DiscoveryMethod = DiscoveryMethod.G_Suite_Account,
                };
            }

            var server = GetEmailServer(account);

            // For example, an IMAP server of "imap.gmail.com" matches the "gmail.com" suffix.
            if (server != null && GmailSmtpSuffixes.Any(s => server.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
            {
                return new OutlookAccount
                {
                    SmtpAddress = account.CurrentUser.SMTPAddress,
                    Provider = AccountProvider.Gmail,
                    DiscoveryMethod = DiscoveryMethod.Account,
                    AdditionalInfo = server
                };
            }
            return null;
        }

        private OutlookAccount GetOtherAccount(IRDOAccount account)
        {
            // AdditionalInfo is null here when the account is not one of the types GetEmailServer
            // knows.
            return new OutlookAccount
            {
                SmtpAddress = account.CurrentUser.SMTPAddress,
                Provider = AccountProvider.Other,
                DiscoveryMethod = DiscoveryMethod.Unknown,
                AdditionalInfo = GetEmailServer(account)
            };
        }

        private OutlookAccount GetAccountByMxRecords(IRDOAccount account)
        {
            // A null address gives an empty host list, so the loop is skipped. Hosts are checked
            // in the order DnsHelper returns them, and for each host the Office 365 suffixes are
            // tested before the Gmail ones.
            foreach(var host in GetMxRecordHosts(account.CurrentUser.SMTPAddress))
            {
                if (O365MxSuffixes.Any(s => host.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                {
                    return new OutlookAccount
                    {
                        SmtpAddress = account.CurrentUser.SMTPAddress,
                        Provider = AccountProvider.Exchange,
                        DiscoveryMethod = DiscoveryMethod.MxRecords,
                        AdditionalInfo = GetEmailServer(account)
                    };
                }

                if (GmailMxSuffixes.Any(s => host.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                {
                    return new OutlookAccount
                    {
                        SmtpAddress = account.CurrentUser.SMTPAddress,
                        Provider = AccountProvider.Gmail,
                        DiscoveryMethod = DiscoveryMethod.MxRecords,
                        AdditionalInfo = GetEmailServer(account)
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the IMAP server, falling back to the SMTP server when the IMAP server is empty.
        /// The HTTP, POP3, EAS and LDAP account types give their own server field, and any other
        /// type, including Exchange, gives null.
        /// </summary>
        private String GetEmailServer(IRDOAccount account)
        {
            var rdoImap = account as IRDOIMAPAccount;
            if (rdoImap != null)
            {
                return string.IsNullOrEmpty(rdoImap.IMAP_Server) ? rdoImap.SMTP_Server : rdoImap.IMAP_Server;
            }

            var rdoHttp = account as IRDOHTTPAccount;
            if (rdoHttp != null)
            {
                return rdoHttp.Server;
            }

            var rdoPop3 = account as IRDOPOP3Account;
            if (rdoPop3 != null)
            {
                return rdoPop3.POP3_Server;
            }

            var rdoEas = account as IRDOEASAccount;
            if (rdoEas != null)
            {
                return rdoEas.Server;
            }

            var rdoLdap = account as IRDOLDAPAccount;
            if (rdoLdap != null)
            {
                return rdoLdap.ServerName;
            }
            return null;
        }

        private OutlookAccount GetExchangeAccount(IRDOExchangeAccount account)
        {
            // The proxy check runs only when Autodiscover does not identify a Microsoft Online
            // account.
            var autoDAccount = GetExchangeAccountWithAutoD(account);
            if (autoDAccount != null)
            {
                return autoDAccount;
            }

            return GetExchangeAccountWithProxy(account);
        }

        private OutlookAccount GetExchangeAccountWithAutoD(IRDOExchangeAccount account)
        {
            // The shared context must get this account before Execute, and its results are read
            // straight afterwards, before any other account reuses it.
            AutoDContext.Account = account;
            AutoDContext.Execute();

            var autoDXml = AutoDContext.AutoDiscoverXml;

            // Only a MicrosoftOnline element whose text parses as true counts as Office 365.
            if (autoDXml != null && IsAutoDMicrosoftOnline(autoDXml, AutoDContext.NamespaceManager))
            {
                return new OutlookAccount
                {
                    SmtpAddress = account.CurrentUser.SMTPAddress,
                    Provider = AccountProvider.Exchange,
                    DiscoveryMethod = DiscoveryMethod.Autodiscover
                };
            }
            return null;
        }

        private OutlookAccount GetExchangeAccountWithProxy(IRDOExchangeAccount account)
        {
            // The proxy and server names come from the session's connection properties, not from
            // the store, so they are the same on every pass. A store matches when the proxy ends
            // in "office365.com" and the store's server equals the session's server name.
            foreach (var store in account.AllStores)
            {
                var exStore = store as IRDOExchangeMailboxStore;

                if (exStore != null)
                {
                    var proxyServer = RDOSession.ExchangeConnectionProperties.ROH_ProxyServer;
                    var serverName = RDOSession.ExchangeConnectionProperties.ServerName;

                    if (proxyServer != null &&
                        O365SmtpSuffixes.Any(s => proxyServer.EndsWith(s, StringComparison.OrdinalIgnoreCase)) &&
                        exStore.ServerName.Equals(serverName, StringComparison.OrdinalIgnoreCase))
                    {
                        return new OutlookAccount
                        {
                            SmtpAddress = account.CurrentUser.SMTPAddress,
                            Provider = AccountProvider.Exchange,
                            DiscoveryMethod = DiscoveryMethod.ProxyServer,
                            AdditionalInfo = proxyServer
                        };
                    }
                }
            }
            return null;
        }

        private IEnumerable<string> GetMxRecordHosts(string smtpAddress)
        {
            if (smtpAddress == null)
            {
                return new List<string>();
            }

            var domain = smtpAddress.Substring(smtpAddress.IndexOf('@') + 1);
            return DnsHelper.GetMxRecords(domain).Select(r => r.DomainName);
        }

        /// <summary>
        /// Returns true only when the node exists and its text parses as a boolean true.
        /// bool.TryParse accepts "true" in any case with surrounding spaces. A missing node or
        /// unparsable text gives false.
        /// </summary>
        private bool IsAutoDMicrosoftOnline(XmlDocument autoDXml, XmlNamespaceManager namespaceManager)
        {
            var checkMicrosoftOnlineNode = autoDXml.SelectSingleNode("//autoD:MicrosoftOnline", namespaceManager);
            if (checkMicrosoftOnlineNode != null)
            {
                var checkMicrosoftOnlineValue = checkMicrosoftOnlineNode.InnerText;
                bool isMicrosoftOnline;
                if (bool.TryParse(checkMicrosoftOnlineValue, out isMicrosoftOnline))
                {
                    return isMicrosoftOnline;
                }
                return false;
            }
            return false;
        }
    }
}
