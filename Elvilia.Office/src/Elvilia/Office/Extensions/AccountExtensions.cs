/*
 * Turns an Outlook account into a dictionary of usage properties and reads the account's email
 * address. GetUsageProperties always sets Name and a Type label. It then fills UserName and
 * SmtpAddress either from the account itself or, when either of those is empty, from the current
 * user's address entry. Exchange server name and version are added on the Exchange paths.
 * GetEmailAddress takes the account's SMTP address and falls back to the current user's recipient.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Extensions;
using Exception = System.Exception;

namespace Elvilia.Office.Extensions
{
    public static class AccountExtensions
    {
        /// <summary>
        /// Returns a string the represents the outlook account type.
        /// </summary>
        static string GetAccountTypeString(this Account account)
        {
            // Only the four listed account types get their own label, and every other
            // OlAccountType value falls to "Other".
            switch (account.AccountType)
            {
                case OlAccountType.olExchange:
                    return "Exchange";
                case OlAccountType.olImap:
                    return "IMAP";
                case OlAccountType.olPop3:
                    return "POP3";
                case OlAccountType.olHttp:
                    return "HTTP";
                default:
                    return "Other";
            }
        }

        public static Dictionary<string, object> GetUsageProperties(this Account account)
        {
            // Name and Type are set first, and the branches below add only UserName, SmtpAddress
            // and the two Exchange keys, so no key is added twice.
            var properties = new Dictionary<string, object>()
                                 {
                                     {"Name", account.DisplayName},
                                     {"Type", account.GetAccountTypeString()}
                                 };

            // Either value being empty is enough to ignore both: an account with a user name but
            // no SMTP address still takes both values from the current user's address entry.
            if (string.IsNullOrEmpty(account.SmtpAddress) || string.IsNullOrEmpty(account.UserName))
            {
                // This is the Exchange Mailbox style account. 
                // Dig through the current user's AddressEntry for EX info.
                AddressEntry entry = account.CurrentUser.AddressEntry;
                // An "EX" entry holds an Exchange-form address, so the name and primary SMTP
                // address come from its Exchange user. The server name and version are read from
                // the account here whatever its AccountType.
                if (entry.Type == "EX")
                {
                    var user = entry.GetExchangeUser();
                    properties.AddRange(new Dictionary<string, object>()
                                            {
                                                {"UserName", user.Name},
                                                {"SmtpAddress", user.PrimarySmtpAddress},
                                                {"ExchangeServer", account.ExchangeMailboxServerName},
                                                {"ExchangeServerVersion", account.ExchangeMailboxServerVersion}
                                            });
                }
                else
                {
                    // Non-Exchange entries give their Address as is for SmtpAddress, with no
                    // conversion.
                    properties.AddRange(new Dictionary<string, object>()
                                            {
                                                {"UserName", entry.Name},
                                                {"SmtpAddress", entry.Address}
                                            });
                }
            }
            else
            {
                properties.AddRange(new Dictionary<string, object>()
                                        {
                                            {"UserName", account.UserName},
                                            {"SmtpAddress", account.SmtpAddress}
                                        });
                // On this path the server keys appear only for Exchange-type accounts, so an IMAP
                // or POP3 account ends with four keys.
                if (account.AccountType == OlAccountType.olExchange)
                {
                    properties.AddRange(new Dictionary<string, object>()
                                            {
                                                {"ExchangeServer", account.ExchangeMailboxServerName},
                                                {"ExchangeServerVersion", account.ExchangeMailboxServerVersion}
                                            });
                }
            }

            return properties;
        }

        /// <summary>
        /// Gets the email address from an Account
        /// </summary>
        /// <param name="account">Outlook Account</param>
        /// <returns>Email address as string</returns>
        public static string GetEmailAddress(this Microsoft.Office.Interop.Outlook.Account account)
        {
            // A non-empty SMTP address is used as is. Only null or empty falls back to the current
            // user, whose recipient is resolved and then read through its address entry, which can
            // still give null.
            string emailAddress = account.SmtpAddress;

            // If we cannot access a SMTP address from account, try grabbing address from the account's Recipient
            if (string.IsNullOrEmpty(emailAddress))
                emailAddress = account.CurrentUser.GetEmailAddress();

            return emailAddress;
        }
    }
}
