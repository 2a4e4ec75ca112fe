using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Net;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;

namespace Elvilia.Office.Services
{
    /// <summary>
    /// Registers a tracked message with the backend as it is sent, so that the opens, clicks and
    /// replies later seen under its track key are tied to its subject, recipients and templates.
    /// </summary>
    public class MessageService : RetryingServiceBase
    {
        public const string MessagesPath = "/api/v1/messages";

        /// <summary>
        /// Reads the item on the calling (Outlook) thread and posts in the background, so a send
        /// never waits for the backend.
        /// </summary>
        public virtual void Register(MailItem mailItem, string trackKey, FeatureFlags featureFlags, bool isMailViaCop,
            List<int> templateIds)
        {
            var recipients = mailItem.Recipients.Cast<Recipient>().ToList();

            var message = new Message
            {
                From = mailItem.GetSenderEmailAddress(),
                To = AddressesOf(recipients, OlMailRecipientType.olTo),
                CC = AddressesOf(recipients, OlMailRecipientType.olCC),
                BCC = AddressesOf(recipients, OlMailRecipientType.olBCC),
                Subject = mailItem.Subject,
                TrackKey = trackKey,
                IsSent = true,
                IsTracked = featureFlags.IsTrackingActive,
                FeatureFlags = featureFlags,
                TemplateIds = templateIds == null ? new int[0] : templateIds.ToArray(),
                // The same conversation fields a mail-merge message reports when it is sent.
                MailstoreId = mailItem.ConversationIndex,
                MailstoreThreadId = mailItem.GetConversationId(),
                MailstoreThreadLevel = mailItem.GetConversationDepth(),
                NormalizedSubject = mailItem.ConversationTopic
            };

            var request = new RequestData
            {
                Url = UrlConfig.AppSite + MessagesPath,
                Method = "POST",
                Authenticated = true,
                // mail_via_cop: the mail goes out through Outlook rather than the user's
                // authenticated Gmail account.
                JsonBody = ToJson(new { message, mail_via_cop = isMailViaCop })
            };

            Task.Factory.StartNew("register message", () => SendOrQueue(request));
        }

        private static string[] AddressesOf(IEnumerable<Recipient> recipients, OlMailRecipientType type)
        {
            return recipients.Where(r => r.Type == (int)type).Select(r => r.GetNameAndAddress()).ToArray();
        }
    }
}
