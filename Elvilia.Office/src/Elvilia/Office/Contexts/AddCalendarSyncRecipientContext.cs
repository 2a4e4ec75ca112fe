/*
 * Makes sure that a meeting request and its appointment both carry the calendar sync recipient.
 * Execute checks each item on its own and adds the address from SyncAddress to whichever one lacks
 * it, then logs one of two BigBrother events depending on whether anything was added. SyncAddress
 * is built from the wrapper's event map id and the CalendarSync.Domain app setting.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using Elvilia.BigBrotherClient;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Office.Extensions;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Contexts
{
    public class AddCalendarSyncRecipientContext : ContextBase
    {
        public MeetingItem MeetingItem { get; set; }

        public AppointmentItemWrapper AppointmentItemWrapper { get; set; }

        /// <summary>
        /// Reading this with a null wrapper throws NullReferenceException, which is why Execute
        /// checks the wrapper before any use.
        /// </summary>
        private AppointmentItem AppointmentItem
        {
            get { return AppointmentItemWrapper.Inner; }
        }

        public override void Execute()
        {
            MeetingItem.ThrowInvalidOperationIfNull("MeetingItem cannot be null.");
            AppointmentItemWrapper.ThrowInvalidOperationIfNull("AppointmentItemWrapper cannot be null.");

            // Read once and reused, so both items receive the same address.
            string syncAddress = SyncAddress;

            // True if either item needed the recipient; the two checks are independent, so one
            // item can gain it while the other already had it.
            bool wasSyncEmailAdded = false;
            if (!MeetingItem.HasCalendarSyncRecipient())
            {
                wasSyncEmailAdded = true;
                MeetingItem.AddCalendarSyncRecipient(syncAddress);
            }
            if (!AppointmentItem.HasCalendarSyncRecipient())
            {
                wasSyncEmailAdded = true;
                AppointmentItem.AddCalendarSyncRecipient(syncAddress);
            }

            if (wasSyncEmailAdded)
            {
                BigBrother.Instance.LogEvent(Event.CalendarToSalesforceSyncEmailAdded, new Dictionary<string, object> { { EventCommonDetails.Source.ToString(), "Calendar_To_Salesforce" } });
                Logger.Info("Meeting request item sent, added sync to salesforce email address");
            }
            else
            {
                BigBrother.Instance.LogEvent(Event.CalendarToSalesforceSyncEmailNoAdd, new Dictionary<string, object> { { EventCommonDetails.Source.ToString(), "Calendar_To_Salesforce" } });
            }
        }

        public string SyncAddress
        {
            get
            {
                string mapId = AppointmentItemWrapper.CalendarSyncEventMapId;

                string domain = System.Configuration.ConfigurationManager.AppSettings["CalendarSync.Domain"];
                if (mapId != null) return string.Format("sync+{0}@{1}", mapId, domain);
                return string.Format("sync@{0}", domain);
            }
        }
    }
}
