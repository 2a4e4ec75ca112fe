/*
 * Returns the SMTP address of a Redemption account passed as a plain object by testing it against
 * each account type in turn. EAS, IMAP, POP3 and HTTP accounts return their own address property
 * directly. Exchange, MAPI and LDAP accounts read it through a user object. Any other object,
 * including null, for which every is test is false, ends with null.
 */
using Redemption;

namespace Elvilia.Office.Extensions
{
    /// <summary>
    /// Extensions that can be called on Accounts.
    /// </summary>
    public static class RDOAccountExtensions
    {
        /// <summary>
        /// Gets the smtp address from an Account.
        /// </summary>
        /// <param name="account">The account.</param>
        public static string GetSmtpAddress(this object account)
        {
            if (account is RDOExchangeAccount)
            {
                var exAccount = account as RDOExchangeAccount;
                // When User is null, the remaining type tests still run, and unless one of them
                // matches, the method ends with null.
                if (exAccount.User != null)
                {
                    return exAccount.User.SMTPAddress;
                }
            }
            if (account is RDOEASAccount)
            {
                var easAccount = account as RDOEASAccount;
                return easAccount.Email;
            }
            if (account is RDOMAPIAccount)
            {
                var mapiAccount = account as RDOMAPIAccount;
                if (mapiAccount.CurrentUser != null)
                {
                    return mapiAccount.CurrentUser.SMTPAddress;
                }
            }
            if (account is RDOIMAPAccount)
            {
                var imapAccount = account as RDOIMAPAccount;
                return imapAccount.SMTPAddress;
            }
            if (account is RDOPOP3Account)
            {
                var popAccount = account as RDOPOP3Account;
                return popAccount.SMTPAddress;
            }
            if (account is RDOHTTPAccount)
            {
                var httpAccount = account as RDOHTTPAccount;
                return httpAccount.SMTPAddress;
            }
            if (account is RDOLDAPAccount)
            {
                var ldapAccount = account as RDOLDAPAccount;
                if (ldapAccount.CurrentUser != null)
                {
                    return ldapAccount.CurrentUser.SMTPAddress;
                }
            }
            
            return null;
            
        }
    }
}
