using Microsoft.Office.Interop.Outlook;
using Elvilia.Extensions;

namespace Elvilia.Office.Extensions
{
    public static class RecipientExtensions
    {
        /// <summary>
        /// Returns "\"Name\" &lt;address&gt;", or just the address when the name is empty or equals
        /// it.
        /// </summary>
        public static string GetNameAndAddress(this Recipient recipient)
        {
            if (!recipient.Resolved)
            {
                recipient.Resolve();
            }

            string name = recipient.Name;
            string emailAddress = recipient.GetEmailAddress();

            if (string.IsNullOrEmpty(name) || name == emailAddress)
            {
                return emailAddress;
            }

            // Strips quotes and a copy of the address in parentheses or angle brackets already
            // present in the name.
            name = name.Replace("\"", "")
                .Replace("(" + emailAddress + ")", "")
                .Replace("<" + emailAddress + ">", "")
                .Trim();   // remove extraneous quotes, parens and whitespace

            return string.Format("\"{0}\" <{1}>", name, emailAddress);
        }

        /// <summary>
        /// Gets the email address from an Outlook Recipient
        /// </summary>
        /// <param name="recipient">Outlook recipient</param>
        /// <returns>Email address as string</returns>
        public static string GetEmailAddress(this Recipient recipient)
        {
            // Resolving first gives the recipient an address entry where possible; otherwise the
            // raw Address is returned.
            if (!recipient.Resolved)
            {
                recipient.Resolve();
            }

            return recipient.AddressEntry == null
                ? recipient.Address
                : recipient.AddressEntry.GetEmailAddress();
        }

        /// <summary>
        /// Verifies that the recipient is a calendar sync email address
        /// </summary>
        /// <param name="recipient">Outlook Recipient</param>
        /// <returns>True if the email address is a calendar sync alias</returns>
        public static bool IsCalendarSync(this Recipient recipient)
        {
            if (!recipient.Resolved)
            {
                recipient.Resolve();
            }

            // Throws if the recipient is still unresolved and has no address entry.
            return recipient.AddressEntry.IsCalendarSync();
        }

        public static string GetCalendarSyncEventMapId(this Recipient recipient)
        {
            if (!recipient.Resolved)
            {
                recipient.Resolve();
            }

            // Throws if the recipient is still unresolved and has no address entry.
            return recipient.AddressEntry.GetCalendarSyncEventMapId();
        }
    }
}
