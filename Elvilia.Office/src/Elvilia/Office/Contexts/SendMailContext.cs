/*
 * Creates a new IPM.Note item in DraftsFolder, or in the session's default Outbox when none is
 * given, fills it from MailMessage, sends it and keeps the item in LastSentItem. Assigning
 * SenderEmailAddress only marks the sender account as stale. The next OperateOnRdoSession call
 * resolves that address to a matching account, and later calls reuse the result until the address
 * is assigned again. A null SenderAccount leaves the item on the profile's default sending
 * account.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using OlMailRecipientType = Microsoft.Office.Interop.Outlook.OlMailRecipientType;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;

namespace Elvilia.Office.Contexts
{
    [Obsolete("RDOMail.Send() does not work reliably as of 7/2016. Until this is resolved, use COM to send instead.")]
    public class SendMailContext : RdoSessionContext
    {
        /// <summary>
        /// Set by the SenderEmailAddress setter and cleared once the lookup has run, so
        /// GetMatchingAccount runs at most once per assignment.
        /// </summary>
        protected bool ShouldSetSenderAccount = false;
        private string _senderEmailAddress;

        public MailMessageModel MailMessage { get; set; }
        public IRDOAccount SenderAccount { get; protected set; }
        public virtual RDOMail LastSentItem { get; protected set; }

        public string SenderEmailAddress
        {
            get { return _senderEmailAddress; }
            set
            {
                _senderEmailAddress = value;
                ShouldSetSenderAccount = true;
            }
        }

        public IRDOFolder DraftsFolder { get; set; }

        protected override void OperateOnRdoSession()
        {
            MailMessage.ThrowInvalidOperationIfNull("Mail message cannot be null.");


            IRDOFolder folder = DraftsFolder ?? RDOSession.GetDefaultFolder(rdoDefaultFolders.olFolderOutbox);
            var items = folder.Items;
            var mail = items.Add("IPM.Note");

            // With an empty address the flag stays set and SenderAccount keeps whatever an earlier
            // run found.
            if (ShouldSetSenderAccount
                   && !string.IsNullOrEmpty(SenderEmailAddress))
            {
                SenderAccount = GetMatchingAccount(SenderEmailAddress);
                ShouldSetSenderAccount = false;
            }

            if (SenderAccount != null)
            {
                mail.Account = SenderAccount as RDOAccount;
            }

            AddRecipients(mail, MailMessage.To, OlMailRecipientType.olTo);
            AddRecipients(mail, MailMessage.CC, OlMailRecipientType.olCC);
            AddRecipients(mail, MailMessage.BCC, OlMailRecipientType.olBCC);
            // A false result is only logged; the send still goes ahead.
            bool resolved = mail.Recipients.ResolveAll(Missing.Value, Missing.Value);
            if (!resolved)
            {
                Logger.Warn("Not all recipients could be resolved");
            }

            // An empty body or subject is left unset rather than written as an empty string.
            if (!string.IsNullOrEmpty(MailMessage.HtmlBody))
            {
                mail.HTMLBody = MailMessage.HtmlBody;
            }
            if (!string.IsNullOrEmpty(MailMessage.Subject))
            {
                mail.Subject = MailMessage.Subject;
            }

            var nowTime = DateTime.Now;
            mail.SentOn = nowTime;
            mail.ReceivedTime = nowTime;
            mail.Send();
            LastSentItem = mail;
        }

        private static void AddRecipients(RDOMail mail, string[] addresses, OlMailRecipientType type)
        {
            if (addresses != null && addresses.Any())
            {
                // AddMultiple takes its addresses by ref as an Array, so the strings are first
                // copied into an object array.
                Array recipientAddresses = addresses.Select(address => (object)address).ToArray();
                mail.Recipients.AddMultiple(ref recipientAddresses, type);
            }
        }

        private IRDOAccount GetMatchingAccount(string email)
        {
            // Returns null, meaning the default account, when the session user's SMTP address
            // equals the email exactly; this check is case-sensitive, while the account loop below
            // ignores case.
            if (RDOSession.CurrentUser != null
                   && RDOSession.CurrentUser.SMTPAddress == email)
            {
                Logger.Info("Default sending account matches the Elvilia account; using default sending account");
                return null;
            }

            Logger.Info("Searching for Outlook account matching Elvilia account");
            // Null accounts are skipped and the first account whose SMTP address matches wins;
            // with no match null is returned, which again leaves the default account.
            foreach (var account in RDOSession.Accounts)
            {
                if (account == null)
                {
                    continue;
                }
                string address = account.GetSmtpAddress();
                if (address != null
                    && String.Equals(address, email, StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Info("Found Outlook account matching Elvilia account");
                    return account as IRDOAccount;
                }
            }

            Logger.Warn("Could not find Outlook account matching current Elvilia user. Using " +
                          "default sending account");
            return null;
        }
    }
}
