using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Elvilia.Office.Extensions
{
    /// <summary>
    /// Extensions that can be called on Explorer.
    /// </summary>
    public static class ExplorerExtensions
    {
        /// <summary>
        /// Returns the selected mail item if available.
        /// </summary>
        /// <returns>The MailItem if available. otherwise null.</returns>
        public static MailItem GetSelectedMailItem(this Explorer explorer)
        {
            // Only the first selected item is considered; an empty selection or a non-mail item
            // throws, is swallowed and yields null.
            try
            {
                object item = explorer.Selection[1];
                if (item is MailItem)
                {
                    return item as MailItem;
                }
            }
            catch
            {
                // One of these exceptions will occur if a non-MailItem is active.
                //    NotSupportedException
                //    COMException
                //    ArgumentException
                //    InvalidCastException
            }

            return null;
        }
    }
}
