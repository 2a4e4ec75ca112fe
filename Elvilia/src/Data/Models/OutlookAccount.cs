using System;

namespace Elvilia.Data.Models
{
    /// <summary>
    /// Object to represent an Outlook integration configuration in Elvilia.
    /// </summary>
    public class OutlookAccount : IEquatable<OutlookAccount>
    {
        /// <summary>
        /// The provider of the account.
        /// </summary>
        public AccountProvider Provider { get; set; }

        /// <summary>
        /// The SMTP Address of the account.
        /// </summary>
        public string SmtpAddress { get; set; }

        /// <summary>
        /// The discovery method in which this outlook account was retrieved/updated.
        /// </summary>
        public DiscoveryMethod DiscoveryMethod { get; set; }

        /// <summary>
        /// Any additional information added to query the account.
        /// </summary>
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// Two accounts are equal when their SMTP addresses match, ignoring case; provider and
        /// discovery method play no part.
        /// </summary>
        public bool Equals(OutlookAccount other)
        {
            // Two unset addresses are equal; an unset one equals no set one.
            return other != null && string.Equals(SmtpAddress, other.SmtpAddress, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lowercased so addresses that differ only in case hash the same, which Equals needs.
            return SmtpAddress != null ? SmtpAddress.ToLower().GetHashCode() : 0;
        }
    }
}
