// Stand-in for Add-in Express, the add-in's host inside Outlook, which cannot be had here. Its own
// log: the module's start-up, shutdown and the errors it routes, kept in memory (the last
// messages) and, when a file is set, written to it.
using System;
using System.Collections.Generic;
using System.IO;

namespace AddinExpress.OL.Stuff
{
    public static class Log
    {
        private static readonly object Sync = new object();
        private static readonly Queue<string> Messages = new Queue<string>();
        private static int _count = 100;

        /// <summary>The file messages are written to; none when null.</summary>
        public static string LogFileByDefault { get; set; }

        /// <summary>Whether each message goes to the file as it is added (else only by SaveToFile).</summary>
        public static bool SaveLogToFilebyDefaultAfterAddingEachMessage { get; set; }

        /// <summary>How many of the latest messages are kept; 0 keeps none.</summary>
        public static void SetCountLastMessages(int count)
        {
            lock (Sync)
            {
                _count = Math.Max(0, count);
                while (Messages.Count > _count)
                    Messages.Dequeue();
            }
        }

        public static string[] LastMessages
        {
            get { lock (Sync) return Messages.ToArray(); }
        }

        public static void AddMessage(string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
            lock (Sync)
            {
                if (_count > 0)
                {
                    Messages.Enqueue(line);
                    while (Messages.Count > _count)
                        Messages.Dequeue();
                }
                if (SaveLogToFilebyDefaultAfterAddingEachMessage && !string.IsNullOrEmpty(LogFileByDefault))
                    File.AppendAllText(LogFileByDefault, line + Environment.NewLine);
            }
        }

        /// <summary>Writes the kept messages to the file given (LogFileByDefault when null).</summary>
        public static void SaveToFile(string path = null)
        {
            path = path ?? LogFileByDefault;
            if (string.IsNullOrEmpty(path))
                return;
            lock (Sync) File.AppendAllLines(path, Messages);
        }
    }
}
