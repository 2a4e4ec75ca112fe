using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Extensions;

namespace Elvilia.Office.Extensions
{
    /// <summary>
    /// Extensions that can be called on Appointment Items.
    /// </summary>
    public static class AppointmentItemExtensions
    {
        /// <summary>
        /// Gets the calendar sync event map id from a Appointment Item.
        /// </summary>
        /// <param name="appointmentItem">Outlook AppointmentItem</param>
        /// <returns>A string that contains the CalendarSync event map id or else null.</returns>
        public static string GetCalendarSyncEventMapId(this AppointmentItem appointmentItem)
        {
            // Each recipient check may resolve the recipient, and only the first calendar-sync
            // recipient is used.
            Recipient calendarSyncRecipient = appointmentItem.Recipients.Cast<Recipient>().FirstOrDefault(recipient => recipient.IsCalendarSync());

            if (calendarSyncRecipient != null)
            { 
                return calendarSyncRecipient.GetCalendarSyncEventMapId();
            }

            return null;
        }

        /// <summary>
        /// Returns a value indicating whether an Appointment Item has a Calendar Sync recipient
        /// </summary>
        /// <param name="appointmentItem">Outlook AppointmentItem</param>
        /// <returns>true when one of the appointment's recipients is a Calendar Sync alias, otherwise false.</returns>
        public static bool HasCalendarSyncRecipient(this AppointmentItem appointmentItem)
        {
            // Resolves recipients one by one until a calendar-sync match is found.
            return appointmentItem.Recipients.Cast<Recipient>().Any(recipient => recipient.IsCalendarSync());
        }

        /// <summary>
        /// Adds a recipient to a Appointment Item.
        /// </summary>
        /// <param name="appointmentItem">Outlook AppointmentItem</param>
        /// <param name="emailAddress">Email address of the resource</param>
        public static void AddCalendarSyncRecipient(this AppointmentItem appointmentItem, string emailAddress)
        {
            // Throws on a null address before touching the recipient list.
            emailAddress.ThrowArgumentNullIfNull("emailAddress");

            // A duplicate is not checked for; calling twice adds the address twice.
            Recipient recipient = appointmentItem.Recipients.Add(emailAddress);

            // The resolve result is ignored, so an unresolvable address stays on the item.
            recipient.Resolve();
        }

        /// <summary>
        /// Removes the calendar sync recipient from a Appointment Item.
        /// </summary>
        /// <param name="appointmentItem">Outlook AppointmentItem</param>
        public static void RemoveCalendarSyncRecipient(this AppointmentItem appointmentItem)
        {
            // Only the first calendar-sync recipient is deleted; any further ones remain.
            Recipient recipient = appointmentItem.Recipients.Cast<Recipient>().FirstOrDefault(r => r.IsCalendarSync());

            if (recipient != null)
            {
                recipient.Delete();
            }
        }
    }
}
