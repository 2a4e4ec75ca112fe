/*
 * Reads the subject, UTC start and end, and all-day flag of each appointment in the default
 * calendar between RangeStart and RangeEnd into FoundAppointments, timing the work with Measure.
 * The range is widened to whole days and converted to UTC in place, so the properties hold the
 * adjusted values afterwards.
 */
using System;
using System.Collections.Generic;
using Ninject;
using Redemption;
using Elvilia.Data.Models;
using Elvilia.Extensions;
using Elvilia.Instrumentation.Metrics;

namespace Elvilia.Office.Contexts
{
    public class GetAppointmentsInRangeContext : RdoSessionContext
    {
        public DateTime RangeStart { get; set; }

        public DateTime RangeEnd { get; set; }

        /// <summary>
        /// Reset on every run, so after a failure it holds only the items added before the error.
        /// </summary>
        public List<AppointmentModel> FoundAppointments { get; protected set; }

        [Inject]
        public Measure Measure { get; set; }

        protected override bool PropagateErrors { get { return true; } }

        protected override void OperateOnRdoSession()
        {
            FoundAppointments = new List<AppointmentModel>();

            // DateTime.MinValue is the unset default. These checks sit outside the try below, so
            // they throw instead of being logged.
            RangeStart.ThrowInvalidOperationIf(time => time == DateTime.MinValue, "RangeStart must be supplied.");
            RangeEnd.ThrowInvalidOperationIf(time => time == DateTime.MinValue, "RangeEnd must be supplied.");

            try
            {
                Measure.Time(() =>
                {
                    // Assume RangeStart/RangeEnd are inclusive dates - RDO requires exact datetimes for exact column access.
                    RangeStart = RangeStart.Date;

                    // The end becomes the last millisecond of its day, 23:59:59.999, so the whole
                    // end date is included.
                    RangeEnd = RangeEnd.Date.AddDays(1).AddMilliseconds(-1);

                    // Make sure Start and End are in UTC - Redemption's RDOSession expects UTC.
                    if (RangeStart.Kind != DateTimeKind.Utc)
                        RangeStart = RangeStart.ToUniversalTime();
                    if (RangeEnd.Kind != DateTimeKind.Utc)
                        RangeEnd = RangeEnd.ToUniversalTime();

                    var defaultCalendar = RDOSession.GetDefaultFolder(rdoDefaultFolders.olFolderCalendar) as RDOFolder2;
                    if (defaultCalendar == null)
                    {
                        throw new InvalidOperationException("Calendar folder not in expected format");
                    }

                    Logger.Info("Getting appointment items in calendar '{0}' between {1} and {2}", defaultCalendar.Name, RangeStart, RangeEnd);

                    // Limits the table to the columns read below.
                    defaultCalendar.Items.MAPITable.Columns = "Subject, StartUTC, EndUTC, AllDayEvent";
                    var items = defaultCalendar.GetActivitiesForTimeRange(RangeStart, RangeEnd, true);
                    foreach (var item in items)
                    {
                        var appointment = item as RDOAppointmentItem;
                        if (appointment != null)
                        {
                            FoundAppointments.Add(new AppointmentModel
                            {
                                Subject = appointment.Subject,
                                StartTimeUtc = DateTime.SpecifyKind(appointment.StartUTC, DateTimeKind.Utc),
                                EndTimeUtc = DateTime.SpecifyKind(appointment.EndUTC, DateTimeKind.Utc),
                                AllDayEvent = appointment.AllDayEvent
                            });
                        }
                    }
                });
            }
            catch (Exception exception)
            {
                // Errors inside the timed block are logged and not rethrown, so callers can get an
                // empty or partial list.
                Logger.Error("Error retrieving appointments", exception);
            }
        }
    }
}
