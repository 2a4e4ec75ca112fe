using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Office.Contexts;

namespace Elvilia.Office.Extensions
{
    /// <summary>
    /// Mail-item helpers for tracking markers, sender address, body format, deferred delivery,
    /// conversation data and zipped attachments.
    /// </summary>
    public static class MailItemExtensions
    {
        /// <summary>
        /// Returns true if the HTML body of this email contains features flags elements
        /// </summary>
        /// <param name="mail">The email instance to be checked for embedded feature flags elements</param>
        /// <param name="trackKey">The unique track key to be checked</param>
        /// <returns>true if the mail item contains a feature flags element</returns>
        public static bool ContainsFeatureFlagsElement(this MailItem mail, string trackKey)
        {
            return mail.HTMLBody.ContainsFeatureFlagsElement(trackKey);
        }

        /// <summary>
        /// Returns true if the HTML body of this email contains tracking elements
        /// </summary>
        /// <param name="mail">The email instance to be checked for embedded tracking elements</param>
        /// <param name="trackKey">The unique track key to be checked</param>
        /// <returns>true if the mail item contains one (or both) of the http or https tracking elements</returns>
        public static bool ContainsTrackingElements(this MailItem mail, string trackKey)
        {
            var htmlBody = mail.HTMLBody;
            return htmlBody.ContainsHttpTrackingElement(trackKey) || htmlBody.ContainsHttpsTrackingElement(trackKey);
        }

        /// <summary>
        /// Gets the email address from an MailItem
        /// </summary>
        /// <param name="mail">Outlook MailItem</param>
        /// <returns>Email address as string</returns>
        public static string GetSenderEmailAddress(this MailItem mail)
        {
            string emailAddress = null;
            // For "EX" senders SenderEmailAddress is not an SMTP address, so it is skipped and the
            // address entry is used instead.
            bool exchange = (mail.SenderEmailType == "EX");

            if (!exchange)
                emailAddress = mail.SenderEmailAddress;

            // In case the email address is not resolved
            // ie. internal (EX) recipient, or unable to retrieve Sender email from mailItem
            if (string.IsNullOrEmpty(emailAddress))
            {
                AddressEntry senderAddressEntry = mail.Sender;

                // If sender is not null, get email from sender
                if (senderAddressEntry != null)
                {
                    emailAddress = senderAddressEntry.GetEmailAddress();
                }
                else
                {
                    // With no sender entry, the sending account is used, then the session's
                    // current user.
                    Account account = mail.SendUsingAccount;

                    if (account == null)
                        emailAddress = mail.Application.Session.CurrentUser.GetEmailAddress();
                    else
                        emailAddress = account.GetEmailAddress();
                }
            }

            return emailAddress;
        }

        /// <summary>
        /// Gets the format of the MailItem (Html, Plain, or Rtf).
        /// </summary>
        /// <param name="mail">Outlook MailItem</param>
        /// <returns>Format of the MailItem as a string</returns>
        public static string GetBodyFormatString(this MailItem mail)
        {
            // Example: olFormatHTML becomes "HTML"; rich text maps to "Rich_Text".
            return mail.BodyFormat != OlBodyFormat.olFormatRichText
                ? mail.BodyFormat.ToString().Replace("olFormat", "")
                : "Rich_Text";
        }

        public static bool IsDeferredDeliveryTimeSet(this MailItem mail)
        {
            // This is the (ugly) way to determine if time is set.
            // The MSDN documentation defines it as such:
            //
            // The DeferredDeliveryTime property has a default value of 
            // January 1, 4501 at 12:00 AM, if the deferred delivery 
            // time is not set.
            var noDeferredDeliveryTime = new System.DateTime(4501, 1, 1);

            // Compared against midnight on 1 January 4501, the value Outlook reports when no
            // deferred time is set.
            return mail.DeferredDeliveryTime != noDeferredDeliveryTime;
        }

        /// <summary>
        /// Returns -1 when there is no conversation index, otherwise the number of 10-character
        /// blocks after the first 44 characters.
        /// </summary>
        public static int GetConversationDepth(this MailItem mail)
        {
            if (mail.ConversationIndex == null)
                return -1;

            // The conversation index is made up of 22 bytes and 
            // 5 bytes for each "child". This appears to be a rough
            // estimate of the depth of the email in the conversation.
            int childBlockCount = (mail.ConversationIndex.Length - 44) / 10;

            // If the Conversation Index has a single "child" block and everything after the
            // first 44 characters is zero, then this is actually a top-level message even
            // though the conversation index is, technically, a single "child"
            if (childBlockCount == 1 && Regex.IsMatch(mail.ConversationIndex.Substring(44), "^0*$"))
                return 0;

            return childBlockCount;
        }

        /// <summary>
        /// Prefers Outlook's ConversationID and otherwise takes the 32 characters starting at
        /// position 12 of the index.
        /// </summary>
        public static string GetConversationId(this MailItem mail)
        {
            string conversationId = mail.ConversationID;

            // ConversationID is supposed to be set by Outlook, however we have seen cases
            // where Outlook has not provided a ConversationID. In these cases, we can fall
            // back to the Conversation Index field which has a segement that is the GUID we're
            // looking for.
            if (string.IsNullOrEmpty(conversationId) && !string.IsNullOrEmpty(mail.ConversationIndex))
            {
                // Throws if a non-empty index is shorter than 44 characters.
                conversationId = mail.ConversationIndex.Substring(12, 32);
            }

            return conversationId;
        }

        /// <summary>
        /// Attaches the files as one zip in the temp folder named after the first file, or attaches
        /// them singly if the zip was not produced.
        /// </summary>
        public static void AttachFilesAsZip(this MailItem mailItem, IEnumerable<string> filesToAttach)
        {
            if (filesToAttach == null || !filesToAttach.Any())
                return;

            var compressContext = new CompressFilesContext
                                      {
                                          InputPaths = filesToAttach,
                                          OutputPath =
                                              Path.Combine(Path.GetTempPath(),
                                                           Path.GetFileName(filesToAttach.First()) + ".zip")
                                      };
            // A compression error falls back to attaching the files singly, so a zip left over or
            // partly written is never attached.
            var zipped = false;
            try
            {
                // A zip left by an earlier run of the same name must not stand in for this one.
                File.Delete(compressContext.OutputPath);
                compressContext.Execute();
                zipped = true;
            }
            catch
            {
            }

            if (zipped)
            {
                mailItem.Attachments.Add(compressContext.OutputPath, OlAttachmentType.olByValue, 1,
                                         compressContext.OutputPath);
            }
            else
            {
                foreach (string file in filesToAttach)
                {
                    mailItem.Attachments.Add(file, OlAttachmentType.olByValue, 1, file);
                }
            }
        }
    }
}
