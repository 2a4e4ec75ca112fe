using System;
using System.Text.RegularExpressions;
using IO = System.IO;
using Redemption;

namespace Elvilia.Office.Extensions
{
    public static class RDOMailExtensions
    {
        /// <summary>
        /// For EX senders the address entry's SMTP address is used; otherwise the sender address is
        /// taken as is.
        /// </summary>
        public static String GetSenderEmailAddress(this RDOMail mail)
        {
            string emailAddress;
            RDOAddressEntry sender = mail.Sender;

            if (sender != null && sender.Type == "EX")
            {
                emailAddress = sender.SMTPAddress;
            }
            else
            {
                emailAddress = mail.SenderEmailAddress;
            }

            return emailAddress;
        }

        /// <summary>
        /// Returns -1 when there is no conversation index, otherwise the number of 10-character
        /// blocks after the first 44 characters.
        /// </summary>
        public static int GetConversationDepth(this RDOMail mail)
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
        /// Taken only from the index, as the 32 characters starting at position 12; null when the
        /// index is empty.
        /// </summary>
        public static string GetConversationId(this RDOMail mail)
        {
            string conversationId = null;

            // The Conversation Index field has a segement that is the GUID we're
            // looking for.
            if (!string.IsNullOrEmpty(mail.ConversationIndex))
            {
                // Throws if the index is shorter than 44 characters.
                conversationId = mail.ConversationIndex.Substring(12, 32);
            }

            return conversationId;
        }
    }
}
