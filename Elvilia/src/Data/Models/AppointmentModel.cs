using System;
using System.Text;
using Newtonsoft.Json;
using TimeZoneNames;
using Elvilia.Extensions;

namespace Elvilia.Data.Models
{
    public class AppointmentModel
    {
        /// <summary>
        /// Subject line of appointment
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// Start time of appointment in UTC
        /// </summary>
        [JsonProperty("start_time_utc")]
        public DateTime StartTimeUtc { get; set; }

        /// <summary>
        /// End time of appointment in UTC
        /// </summary>
        [JsonProperty("end_time_utc")]
        public DateTime EndTimeUtc { get; set; }

        /// <summary>
        /// When true, it is an all day appointment
        /// StartTimeUtc and EndTimeUtc should ignore the time offset and be based on UTC itself
        /// i.e. If an appointment starts at 12:00AM-1:00AM (local time) but is not all day, the StartTimeUtc and EndTimeUtc values would reflect the local time
        ///		 and not UTC - EST would be EndTimeUtc = {1/1/13 00:00:00}, EST would be EndTimeUtc = {1/1/13 01:00:00}, but in the lcoal timezone(EST) it is still 12-1AM
        /// </summary>
        [JsonProperty("all_day_event")]
        public bool AllDayEvent { get; set; }

        public string GetRangeDisplayText()
        {
            StringBuilder returnValue = new StringBuilder();
            DateTime localStartTime, localEndTime;
            TimeZoneValues tzValues;

            // ToLocalTime treats Unspecified kinds as UTC and converts them; a Local kind is
            // returned unchanged. All-day dates carry no offset, so they are not converted.
            localStartTime = AllDayEvent ? StartTimeUtc : StartTimeUtc.ToLocalTime();
            localEndTime = AllDayEvent ? EndTimeUtc : EndTimeUtc.ToLocalTime();

            // All-day events show dates only, and the end date only when it falls on a different
            // local day.
            if (AllDayEvent)
            {
                returnValue.Append(localStartTime.ToString("dddd MMMM d"));
                if (localStartTime.Date != localEndTime.Date)
                {
                    returnValue.AppendFormat(" - {0}", localEndTime.ToString("dddd MMMM d"));
                }
            }
            else
            {
                // Abbreviations come from the current culture; daylight or standard is chosen from
                // the start time only, even if the end crosses a transition.
                tzValues = TimeZoneNames.TZNames.GetAbbreviationsForTimeZone(TimeZoneInfo.Local.Id, System.Globalization.CultureInfo.CurrentCulture.Name);

                returnValue.Append(localStartTime.ToString("dddd MMMM d, h:mm tt"));
                // The end shows just its time when on the same local day, otherwise its full date,
                // followed by the zone abbreviation.
                returnValue.AppendFormat(" - {0} ({1})", (localStartTime.Date == localEndTime.Date ? localEndTime.ToString("h:mm tt") : localEndTime.ToString("dddd MMMM d, h:mm tt")), (localStartTime.IsDaylightSavingTime() ? tzValues.Daylight : tzValues.Standard));
            }

            return returnValue.ToString();
        }
    }
}
