/*
 * Times a piece of work from construction to disposal and writes a debug log entry at each end,
 * the closing one carrying the elapsed milliseconds; wrapping work in a using block brackets it
 * with both entries.
 */
using System;
using System.Diagnostics;
using NLog;

namespace Elvilia.Helpers
{
    public class TaskHelper : IDisposable
    {
        private static Logger _logger;

        private static Logger Logger
        {
            // The logger is created on first use and cached in the static field, shared by all
            // instances.
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public bool IsDisposed { get; private set; }
        public Stopwatch Stopwatch { get; private set; }
        public string Description { get; private set; }

        public TaskHelper(string description)
        {
            Description = description;
            Stopwatch = new Stopwatch();
            Stopwatch.Start();

            Logger.Debug("Task \"{0}\" starting", description);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // A repeated Dispose call returns here, so the stopping entry is logged at most once.
            if (IsDisposed)
                return;

            // The public Dispose passes true, which stops timing and logs the stopping entry.
            if (isDisposing)
            {
                Stopwatch.Stop();
                Logger.Debug("Task \"{0}\" stopping, {1:N0} ms elapsed", Description, Stopwatch.ElapsedMilliseconds);
            }

            IsDisposed = true;
        }
    }
}
