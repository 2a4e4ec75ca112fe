using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;

namespace Elvilia.Office.Wrappers
{
    /// <summary>
    /// Wraps an appointment opened in an inspector: its Word editor, for inserting templates, and
    /// its calendar sync state. The event map id is read from the appointment's sync+id recipient
    /// when the wrapper is made, and is kept here once the sync pane has created a map; on send
    /// the sync recipient is built from it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AppointmentItemWrapper
    {
        public AppointmentItemWrapper(AppointmentItem appointmentItem)
        {
            appointmentItem.ThrowArgumentNullIfNull("appointmentItem");

            Inner = appointmentItem;
            CalendarSyncEventMapId = appointmentItem.GetCalendarSyncEventMapId();
        }

        public virtual AppointmentItem Inner { get; private set; }

        /// <summary>
        /// The editor of the inspector the appointment is open in; read on each use because the
        /// inspector can be closed and opened again while the wrapper lives.
        /// </summary>
        public virtual Document WordEditor
        {
            get { return Inner.GetInspector.WordEditor as Document; }
        }

        /// <summary>
        /// Null until an event map exists for the appointment.
        /// </summary>
        public virtual string CalendarSyncEventMapId { get; set; }

        /// <summary>
        /// Sync is on once an event map exists or the appointment already carries a sync
        /// recipient (one saved earlier).
        /// </summary>
        public virtual bool IsCalendarSyncEnabled
        {
            get { return CalendarSyncEventMapId != null || Inner.HasCalendarSyncRecipient(); }
        }

        /// <summary>
        /// Takes the sync recipient off the appointment and forgets the event map, so the meeting
        /// is sent without calendar sync.
        /// </summary>
        public virtual void RemoveCalendarSync()
        {
            Inner.RemoveCalendarSyncRecipient();
            CalendarSyncEventMapId = null;
        }
    }
}
