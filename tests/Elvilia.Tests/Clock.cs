using System;

namespace Elvilia.Tests
{
    /// <summary>
    /// The machine's clock as a user in another time zone has it.
    /// </summary>
    internal static class Clock
    {
        /// <summary>Runs the action with the machine's local time zone set to that one.</summary>
        public static void InTimeZone(string name, Action action)
        {
            var before = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", name);
            TimeZoneInfo.ClearCachedData();
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", before);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
