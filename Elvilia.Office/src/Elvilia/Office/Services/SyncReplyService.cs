using System.Collections.Generic;
using System.Linq;
using Redemption;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Net;
using Elvilia.Office.Extensions;

namespace Elvilia.Office.Services
{
    /// <summary>
    /// Reports a reply found in the mailbox to the backend, which matches it to the tracked
    /// message of the same conversation and records it as a reply to that message.
    /// </summary>
    public class SyncReplyService : RetryingServiceBase
    {
        public const string RepliesPath = "/api/v1/replies";

        // Values of RDORecipient.Type.
        private const int ToRecipient = 1;
        private const int CcRecipient = 2;
        private const int BccRecipient = 3;

        /// <summary>
        /// Everything is read from the mail before anything is sent, and MAPI errors (COMException)
        /// are not caught, so a lost connection stops the caller's scan.
        /// </summary>
        public virtual void SyncReply(RDOMail mail)
        {
            var recipients = mail.Recipients.Cast<RDORecipient>().ToList();

            var reply = new Message
            {
                From = mail.GetSenderEmailAddress(),
                To = AddressesOf(recipients, ToRecipient),
                CC = AddressesOf(recipients, CcRecipient),
                BCC = AddressesOf(recipients, BccRecipient),
                Subject = mail.Subject,
                IsSent = mail.Sent,
                MailstoreId = mail.ConversationIndex,
                MailstoreThreadId = mail.GetConversationId(),
                MailstoreThreadLevel = mail.GetConversationDepth(),
                NormalizedSubject = mail.ConversationTopic
            };

            var request = new RequestData
            {
                Url = UrlConfig.AppSite + RepliesPath,
                Method = "POST",
                Authenticated = true,
                // COM dates are local time.
                JsonBody = ToJson(new { reply, received_at = mail.ReceivedTime.ToUniversalTime() })
            };

            SendOrQueue(request);
        }

        private static string[] AddressesOf(IEnumerable<RDORecipient> recipients, int type)
        {
            return recipients.Where(r => r.Type == type).Select(r => r.GetEmailAddress()).ToArray();
        }
    }
}
