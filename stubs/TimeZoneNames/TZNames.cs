// Stand-in for the TimeZoneNames library (not served by NuGet here): the abbreviation lookup its
// caller uses, worked out from the names the system gives the time zone.
using System;
using System.Linq;

namespace TimeZoneNames
{
    public class TimeZoneValues
    {
        public string Generic { get; set; }
        public string Standard { get; set; }
        public string Daylight { get; set; }
    }

    public static class TZNames
    {
        /// <summary>
        /// The zone's abbreviations: a name of several words ("Eastern Standard Time") gives its
        /// initials ("EST"); a one-word name is already an abbreviation and is kept. The culture is
        /// not used: the system's names are in one language only.
        /// </summary>
        public static TimeZoneValues GetAbbreviationsForTimeZone(string timeZoneId, string languageCode)
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            return new TimeZoneValues
            {
                Generic = Abbreviate(zone.StandardName.Replace(" Standard", string.Empty)),
                Standard = Abbreviate(zone.StandardName),
                Daylight = Abbreviate(zone.DaylightName)
            };
        }

        private static string Abbreviate(string name)
        {
            var words = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
                return name;
            return new string(words.Where(w => char.IsLetter(w[0])).Select(w => char.ToUpperInvariant(w[0])).ToArray());
        }
    }
}
