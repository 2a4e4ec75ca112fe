using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Extensions;

namespace Elvilia.Office.Extensions
{
    /// <summary>
    /// Extensions that can be called on Meeting Items.
    /// </summary>
    public static class MeetingItemExtensions
    {
        /// <summary>
        /// Returns a value indicating whether a Meeting Item has a Calendar Sync recipient
        /// </summary>
        /// <param name="meetingItem">Outlook MeetingItem</param>
        /// <returns>true when one of the meeting's recipients is a Calendar Sync alias, otherwise false.</returns>
        public static bool HasCalendarSyncRecipient(this MeetingItem meetingItem)
        {
            // Resolves recipients one by one until a calendar-sync match is found.
            return meetingItem.Recipients.Cast<Recipient>().Any(recipient => recipient.IsCalendarSync());
        }

        /// <summary>
        /// Adds a recipient to a Meeting Item.
        /// </summary>
        /// <param name="meetingItem">Outlook MeetingItem</param>
        /// <param name="emailAddress">Email address of the resource</param>
        public static void AddCalendarSyncRecipient(this MeetingItem meetingItem, string emailAddress)
        {
            // Throws on a null address before touching the recipient list.
            emailAddress.ThrowArgumentNullIfNull("emailAddress");

            // A duplicate is not checked for; calling twice adds the address twice.
            Recipient recipient = meetingItem.Recipients.Add(emailAddress);

            // The resolve result is ignored, so an unresolvable address stays on the item.
            recipient.Resolve();
        }

        /// <summary>
        /// Removes the calendar sync recipient from a Meeting Item.
        /// </summary>
        /// <param name="meetingItem">Outlook MeetingItem</param>
        public static void RemoveCalendarSyncRecipient(this MeetingItem meetingItem)
        {
            // Only the first calendar-sync recipient is deleted; any further ones remain.
            Recipient recipient = meetingItem.Recipients.Cast<Recipient>().FirstOrDefault(r => r.IsCalendarSync());

            if (recipient != null)
            {
                recipient.Delete();
            }
        }
    }
}
