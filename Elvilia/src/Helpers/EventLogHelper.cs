using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

namespace Elvilia.Helpers
{
    /// <summary>
    /// Reads from and writes to the Windows Application event log.
    /// </summary>
    public class EventLogHelper : IDisposable
    {
        private const string LogName = "Application";

        /// <summary>
        /// The event levels as Windows numbers them.
        /// </summary>
        public enum LogLevel
        {
            Critical = 1,
            Error = 2,
            Warning = 3,
            Information = 4,
            Verbose = 5
        }

        private readonly List<IDisposable> _opened = new List<IDisposable>();

        /// <summary>
        /// The Application log records of the given levels created between the two UTC times,
        /// oldest first. Records are read as the result is enumerated.
        /// </summary>
        public IEnumerable<EventRecord> QueryEventLog(DateTime fromUtc, DateTime toUtc, List<LogLevel> levels)
        {
            var levelFilter = string.Join(" or ", levels.Select(l => "Level=" + (int)l));
            var query = string.Format(
                "*[System[({0}) and TimeCreated[@SystemTime>='{1:o}' and @SystemTime<='{2:o}']]]",
                levelFilter, fromUtc.ToUniversalTime(), toUtc.ToUniversalTime());

            var reader = new EventLogReader(new EventLogQuery(LogName, PathType.LogName, query));
            _opened.Add(reader);

            return ReadAll(reader);
        }

        private static IEnumerable<EventRecord> ReadAll(EventLogReader reader)
        {
            EventRecord record;
            while ((record = reader.ReadEvent()) != null)
                yield return record;
        }

        /// <summary>
        /// Writes an entry to the Application log under the source, registering the source first
        /// when it is new.
        /// </summary>
        public void WriteEntry(string message, string source, LogLevel level)
        {
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, LogName);

            var log = new EventLog(LogName) { Source = source };
            _opened.Add(log);
            log.WriteEntry(message, ToEntryType(level));
        }

        private static EventLogEntryType ToEntryType(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Critical:
                case LogLevel.Error:
                    return EventLogEntryType.Error;
                case LogLevel.Warning:
                    return EventLogEntryType.Warning;
                default:
                    return EventLogEntryType.Information;
            }
        }

        public void Dispose()
        {
            foreach (var item in _opened)
                item.Dispose();
            _opened.Clear();
        }
    }
}
