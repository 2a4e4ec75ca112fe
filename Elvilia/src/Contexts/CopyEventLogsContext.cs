using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using Elvilia.Helpers;
using EventLogLevel = Elvilia.Helpers.EventLogHelper.LogLevel;

namespace Elvilia.Contexts
{
    /// <summary>
    /// Writes Critical, Error and Warning event records from the last NumHours hours to a text file
    /// at LogFilePath.
    /// </summary>
    public class CopyEventLogsContext : ContextBase
    {
        /// <summary>
        /// Always kept negative so AddHours moves back in time.
        /// </summary>
        private int _numHours = -2;

        /// <summary>
        /// The NumHours property represents the time period in which to fetch and log
        /// event log records. If passed a positive or negative value, the time period 
        /// from NumHours hours ago to now will be used. A value of 0 will result in
        /// a default time period of 2 hours.
        /// </summary>
        public int NumHours
        {
            get
            {
                return _numHours;
            }

            set
            {
                // Examples: 0 gives -2, 5 gives -5, -3 stays -3.
                if (value == 0)
                    _numHours = -2;
                else if (value > 0)
                    _numHours = value * -1;
                else
                    _numHours = value;
            }
        }

        public string LogFilePath { get; set; }

        /// <summary>
        /// Get the most recent event records from the Outlook Event Log and write
        /// the formatted contents to a temp file.
        /// </summary>
        public override void Execute()
        {
            // The generated temp path is stored back, so after Execute the caller can read
            // LogFilePath to find the file.
            if (String.IsNullOrEmpty(LogFilePath))
                LogFilePath = PathHelper.GetTempFileNameWithExtension(".xml");

            WriteRecentOutlookEventRecordsToFile();
        }

        private void WriteRecentOutlookEventRecordsToFile()
        {
            using (var eventLogHelper = new EventLogHelper())
            {
                // copy all error, critical, and warning messages from Outlook event logs in the last 
                //  two hours (unless the NumHours property is set)
                var targetLogLevels = new List<EventLogLevel> { EventLogLevel.Critical, EventLogLevel.Error, EventLogLevel.Warning };

                // With NumHours -2 at 12:00 UTC, this covers 10:00 to 12:00 UTC.
                IEnumerable<EventRecord> records = eventLogHelper.QueryEventLog(DateTime.UtcNow.AddHours(NumHours), DateTime.UtcNow, targetLogLevels);

                // The StreamWriter(string) constructor overwrites an existing file rather than
                // appending.
                using (var stream = new StreamWriter(LogFilePath))
                {
                    foreach (var record in records)
                    {
                        stream.WriteLine("-------------------------------------------------");
                        TryToWrite(() => record.Id.ToString(), "Event ID", stream);
                        TryToWrite(() => record.ProviderName, "Publisher", stream);
                        TryToWrite(() => record.LevelDisplayName, "Level", stream);

                        // Records with no creation time get no time line. The time is converted to
                        // local time and printed with its offset, for example ending in
                        // "GMT+01:00".
                        if (record.TimeCreated != null)
                            stream.WriteLine("Time Created: {0}", record.TimeCreated.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss \"GMT\"zzz"));
                        
                        try
                        {
                            // Unlike the TryToWrite lines, a failing description leaves no line at
                            // all for that record.
                            stream.WriteLine("Description: {0}", record.FormatDescription());
                        }
                        catch (EventLogException)
                        {
                            // seems to be pretty common...system messages seem to fall in this group often
                        }
                        
                        TryToWrite(() => record.ToXml(), "Raw XML", stream);
                        record.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Sometimes a property getter will just throw a bullshit exception.
        /// So this method handles offering the public accessor up for calling
        /// and catching any exceptions that may be thrown in calling it.
        /// 
        /// This way if EventRecord.ProviderName() throws an EventLogNotFoundException,
        /// we'll still get all the other data.
        /// </summary>
        /// <param name="getter"></param>
        /// <param name="propName"></param>
        /// <param name="sw"></param>
        private static void TryToWrite(Func<string> getter, string propName, StreamWriter sw)
        {
            try
            {
                // The getter runs inside the try, so an exception thrown by the record property is
                // caught here instead of ending the whole file.
                sw.WriteLine("{0}: {1}", propName, getter());
            }
            catch (Exception ex)
            {
                // {0} is used twice, for example "Publisher: Exception thrown while trying to
                // access Publisher: ...".
                sw.WriteLine("{0}: Exception thrown while trying to access {0}: {1}", propName, ex);
            }
        }

    }
}
