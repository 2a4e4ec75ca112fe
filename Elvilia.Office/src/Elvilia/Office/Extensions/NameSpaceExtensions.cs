/*
 * Gathers the usage dictionary of every account in an Outlook session under one "Accounts" key. It
 * also finds a user name by comparing an SMTP address, ignoring case, against those same
 * dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace Elvilia.Office.Extensions
{
    public static class NameSpaceExtensions
    {
        public static Dictionary<string, object> GetUsageProperties(this NameSpace nameSpace)
        {
            var propMaps = new List<Dictionary<string, object>>();

            foreach (Account account in nameSpace.Accounts)
            {
                propMaps.Add(account.GetUsageProperties());
            }

            return new Dictionary<string, object>
                       {
                           {"Accounts", propMaps.ToList()}
                       };
        }

        public static string GetUserNameByEmail(this NameSpace nameSpace, string email)
        {
            // Select is lazy, so dictionaries are built only until the first account whose
            // SmtpAddress matches. When nothing matches, FirstOrDefault gives null.
            var propMaps = nameSpace.Accounts.Cast<Account>().Select(account => account.GetUsageProperties());
            return propMaps
                .Where(properties => properties["SmtpAddress"].ToString().Equals(email, System.StringComparison.InvariantCultureIgnoreCase))
                .Select(properties => properties["UserName"].ToString())
                .FirstOrDefault();
        }
    }
}
