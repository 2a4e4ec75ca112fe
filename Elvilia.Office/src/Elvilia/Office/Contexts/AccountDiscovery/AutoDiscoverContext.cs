/*
 * Finds the cached Exchange Autodiscover response that belongs to an account's current user.
 * Execute walks every store of Account, and for each mailbox store whose OST folder exists it
 * loads each file whose name ends in Autodiscover.xml and compares that document's
 * AutoDiscoverSMTPAddress with the user's SMTP address. The first match is kept in
 * AutoDiscoverXml, and NamespaceManager holds the autoD prefix mapping that callers need to query
 * it. Account must be set before Execute runs.
 */
using Redemption;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using Elvilia.Contexts;

namespace Elvilia.Office.Contexts.AccountDiscovery
{
    [ExcludeFromCodeCoverage]
    public class AutoDiscoverContext : ContextBase
    {

        public IRDOExchangeAccount Account { get; set; }
        public virtual XmlDocument AutoDiscoverXml { get; set; }
        /// <summary>
        /// Reassigned for every file that loads, not only for the match, so after a run with no
        /// match it belongs to the last document read.
        /// </summary>
        public XmlNamespaceManager NamespaceManager { get; set; }


        public override void Execute()
        {
            // Stops at the first matching file; if none match, AutoDiscoverXml is null (the
            // instance is shared across accounts, so the previous account's XML must not remain).
            AutoDiscoverXml = null;
            foreach (object store in Account.AllStores)
            {
                // Stores of any other type make the cast yield null and are skipped.
                var mailboxStore = store as IRDOExchangeMailboxStore;
                if (mailboxStore != null)
                {
                    // A mailbox used online has no OST path, and a cached one's folder may be gone.
                    string directory = string.IsNullOrEmpty(mailboxStore.OstPath) ? null : Path.GetDirectoryName(mailboxStore.OstPath);
                    if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                    {
                        var files = Directory.GetFiles(directory);
                        // The suffix test is case-sensitive and accepts any name ending that way,
                        // so several candidate files in one folder may be tried.
                        foreach (string file in files.Where(f => f.EndsWith("Autodiscover.xml")))
                        {
                            var xmlDoc = new XmlDocument();
                            // With no resolver, external DTDs and entities are not fetched while
                            // the file loads.
                            xmlDoc.XmlResolver = null;
                            try
                            {
                                xmlDoc.Load(file);

                                var namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
                                namespaceManager.AddNamespace("autoD", "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a");
                                NamespaceManager = namespaceManager;

                                // Returning here means later files and stores are never examined
                                // once one document matches.
                                if (IsAutoDiscoverForUser(xmlDoc, namespaceManager, Account.CurrentUser.SMTPAddress))
                                {
                                    AutoDiscoverXml = xmlDoc;
                                    return;
                                }
                            }
                            catch (Exception e)
                            {
                                // A file that cannot be read or is not well-formed XML is only
                                // logged, and the loop moves on to the next file.
                                Logger.Warn("Could not load autodiscover xml with path {0}", file, e);
                            }
                        }
                    }
                }
            }
        }

        bool IsAutoDiscoverForUser(XmlDocument autoDXml, XmlNamespaceManager namespaceManager, string smtpAddress)
        {
            var smtpAddressNode = autoDXml.SelectSingleNode("//autoD:AutoDiscoverSMTPAddress", namespaceManager);
            return smtpAddressNode != null && smtpAddressNode.InnerText.Equals(smtpAddress, StringComparison.OrdinalIgnoreCase);
        }
    }
}
