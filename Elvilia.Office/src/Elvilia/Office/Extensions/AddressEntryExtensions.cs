/*
 * Reads an SMTP address from an Outlook address entry and checks it against the configured
 * calendar sync domain. GetEmailAddress picks a source by entry type: Exchange users and contacts
 * go through their Exchange user, distribution lists through the distribution list, other Exchange
 * entries through a MAPI property, and non-Exchange entries through Address. Any failure is logged
 * and yields null. IsCalendarSync and GetCalendarSyncEventMapId both start from that address and
 * the CalendarSync.Domain app setting, and return false or null when no address is found.
 */
using System;
using System.Configuration;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Exception = System.Exception;

namespace Elvilia.Office.Extensions
{
    public static class AddressEntryExtensions
    {
        private static Logger _logger;

        /// <summary>
        /// The logger is created by LogManager on first use and reused from _logger afterwards, so
        /// it is only built once a warning or error is written.
        /// </summary>
        static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        } 

        /// <summary>
        /// Gets the email address from an AddressEntry.
        /// </summary>
        /// <param name="addressEntry">Outlook Address Entry</param>
        /// <returns>Email address as string</returns>
        public static string GetEmailAddress(this AddressEntry addressEntry)
        {
            string emailAddress = null;

            try
            {
                // Only "EX" entries need a lookup, and for any other type the Address itself is
                // taken as the email address.
                if (addressEntry.Type == "EX")
                {
                    switch (addressEntry.AddressEntryUserType)
                    {
                        case OlAddressEntryUserType.olExchangeUserAddressEntry:
                        case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                        // Contact entries share the Exchange user path. A null from
                        // GetExchangeUser leaves the result null and logs a warning.
                        case OlAddressEntryUserType.olOutlookContactAddressEntry:
                            {
                                var exchangeUser = addressEntry.GetExchangeUser();
                                if (exchangeUser != null)
                                    emailAddress = exchangeUser.PrimarySmtpAddress;
                                else
                                    Logger.Warn("GetExchangeUser returned null.");
                            }
                            break;
                        case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                            var exchangeDistributionList = addressEntry.GetExchangeDistributionList();
                            if (exchangeDistributionList != null)
                                emailAddress = exchangeDistributionList.PrimarySmtpAddress;
                            else
                                Logger.Warn("GetExchangeDistributionList returned null.");
                            break;
                        default:
                            try
                            {
                                // The value is cast with as, so a non-string value gives null
                                // rather than an exception. A failure reading the property is
                                // logged and the method still returns null.
                                emailAddress = addressEntry.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E") as string;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Could not access PR_SMTP_ADDRESS property for address entry with user type {0} and address {1}", addressEntry.AddressEntryUserType, addressEntry.Address, ex);
                            }
                            break;
                    }
                }
                else
                {
                    emailAddress = addressEntry.Address;
                }
            }
            catch (Exception ex)
            {
                // The entry's properties are not read again here, as reading them may be what failed.
                Logger.Error("Error retrieving email address from address entry", ex);
            }
            return emailAddress;
        }

        /// <summary>
        /// Verifies that the recipient is a calendar sync email address
        /// </summary>
        /// <param name="addressEntry">Outlook Recipient</param>
        /// <returns>True if the email address is a calendar sync alias</returns>
        public static bool IsCalendarSync(this AddressEntry addressEntry)
        {
            string emailAddress = addressEntry.GetEmailAddress();

            if (emailAddress == null)
                return false;

            // The domain is regex-escaped, so dots in the setting match only literal dots, and
            // matching ignores case. The pattern accepts any text between "sync" and "@", with or
            // without a plus sign.
            string syncDomain = ConfigurationManager.AppSettings["CalendarSync.Domain"];

            // The whole address is the calendar sync alias: sync+id at the configured sync domain
            return Regex.IsMatch(emailAddress, string.Format(@"^sync.*?@{0}$", Regex.Escape(syncDomain ?? string.Empty)), RegexOptions.IgnoreCase);
        }

        public static string GetCalendarSyncEventMapId(this AddressEntry addressEntry)
        {
            string emailAddress = addressEntry.GetEmailAddress();

            if (emailAddress == null)
                return null;

            string syncDomain = ConfigurationManager.AppSettings["CalendarSync.Domain"];

            // The expected format is sync+id at the configured sync domain
            MatchCollection matches = Regex.Matches(
                emailAddress,
                string.Format(@"^sync\+(.+)@{0}$", Regex.Escape(syncDomain ?? string.Empty)),
                RegexOptions.IgnoreCase);

            // The pattern is anchored at both ends, so there is at most one match. Group 1 holds
            // everything between "sync+" and "@": a local part of sync+abc gives "abc", and
            // sync+a+b gives "a+b". An address that passes IsCalendarSync without a plus, or with
            // nothing after it, gives null here.
            if (matches.Count == 1 && matches[0].Groups.Count == 2)
                return matches[0].Groups[1].Value;

            return null;
        }
    }
}
