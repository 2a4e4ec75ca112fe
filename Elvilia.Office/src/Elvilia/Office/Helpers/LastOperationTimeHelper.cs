using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// Keeps the time an operation last ran in a stream, such as a small file in the settings
    /// folder, so the next run can start from there. The time is stored in UTC and read back with
    /// Kind Utc, so a local, UTC or unspecified (COM) value all come back as the same instant.
    /// </summary>
    public class LastOperationTimeHelper
    {
        private readonly Stream _stream;

        /// <summary>
        /// The stream stays the caller's: it is read and rewritten on every call but never closed
        /// here, so one helper can serve a long-running loop.
        /// </summary>
        public LastOperationTimeHelper(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            _stream = stream;
        }

        /// <summary>
        /// The stored time, or DateTime.MinValue when nothing (or nothing readable) is stored yet.
        /// </summary>
        public DateTime CalculateLastOperationTime()
        {
            _stream.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(_stream, Encoding.UTF8, false, 1024, true))
            {
                DateTime lastOperationTime;
                return DateTime.TryParse(reader.ReadToEnd().Trim(), CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out lastOperationTime)
                    ? lastOperationTime.ToUniversalTime()
                    : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Replaces the stored time. Unspecified values are taken as local time, which is what COM
        /// dates such as ReceivedTime are; null leaves the stored time as it is.
        /// </summary>
        public void UpdateLastOperationTime(DateTime? lastOperationTime)
        {
            if (!lastOperationTime.HasValue)
                return;

            var text = lastOperationTime.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);

            _stream.Seek(0, SeekOrigin.Begin);
            _stream.SetLength(0);
            using (var writer = new StreamWriter(_stream, new UTF8Encoding(false), 1024, true))
            {
                writer.Write(text);
            }
            _stream.Flush();
        }
    }
}
