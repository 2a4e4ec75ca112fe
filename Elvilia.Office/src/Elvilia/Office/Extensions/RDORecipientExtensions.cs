using Elvilia.Extensions;
using Redemption;

namespace Elvilia.Office.Extensions
{
    public static class RDORecipientExtensions
    {
        /// <summary>
        /// Gets the email address from an Redemption RDORecipient
        /// </summary>
        /// <param name="recipient">RDO Redempion RDORecipient object</param>
        /// <returns>Email address as string</returns>
        public static string GetEmailAddress(this RDORecipient recipient)
        {
            // Falls back to the address entry's SMTP address, or to the raw Address when there is
            // no entry.
            string emailAddress = recipient.SMTPAddress;

            if (string.IsNullOrEmpty(emailAddress))
            {
                emailAddress = recipient.AddressEntry != null ? recipient.AddressEntry.SMTPAddress : recipient.Address;
            }

            return emailAddress;
        }
    }
}
