/*
 * Converts a DateTime to Unix milliseconds, to a relative English phrase measured in UTC, or to
 * the start of its week.
 */
using System;

namespace Elvilia.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double UnixTimestampMillis(this DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
        }

        public static string FriendlyDate(this DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            var utcNow = DateTime.UtcNow;
            var inFuture = utcNow < dateTime;
            var ts = inFuture ? dateTime.Subtract(utcNow) : utcNow.Subtract(dateTime);

            // Bounds are tested smallest first, so the first one the gap is under picks the
            // phrase: 50 minutes gives "an hour ago" and 30 hours gives "yesterday".
            if (ts < TimeSpan.FromMinutes(1))
                return "right now";
            if (ts < TimeSpan.FromMinutes(2))
                return string.Format("a minute {0}", inFuture ? "from now" : "ago");
            if (ts < TimeSpan.FromMinutes(45))
                return string.Format("{0} minutes {1}", ts.Minutes, inFuture ? "from now" : "ago");
            if (ts < TimeSpan.FromMinutes(90))
                return string.Format("an hour {0}", inFuture ? "from now" : "ago");
            if (ts < TimeSpan.FromHours(24))
                return string.Format("{0} hours {1}", ts.Hours, inFuture ? "from now" : "ago");
            if (ts < TimeSpan.FromHours(42))
                return inFuture ? "tomorrow" : "yesterday";

            // Gaps of 42 hours or more show only the UTC month and day, without past or future
            // wording.
            return dateTime.ToString("MMM dd");
        }
        public static DateTime StartOfWeek(this DateTime dt)
        {
            // DayOfWeek counts Sunday as 0, so a Wednesday steps back 3 days and weeks start on
            // Sunday at midnight.
            int diff = (int)dt.DayOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }
            return dt.AddDays(-1 * diff).Date;
        }
    }
}
