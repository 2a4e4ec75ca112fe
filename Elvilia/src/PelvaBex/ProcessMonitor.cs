using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using NLog;
using Elvilia.Helpers;

namespace PelvaBex
{
    /// <summary>
    /// Polls a process-open check on each tick of the supplied observable and raises ProcessOpened
    /// or ProcessClosed only when the result differs from the previous check.
    /// </summary>
    public class ProcessMonitor
    {
        private static Logger _logger;

        private readonly object _processLock = new object();
        private readonly AutoResetEvent _stopSignal = new AutoResetEvent(false);

        private readonly IObservable<long> _checkObservable;
        private readonly Func<bool> _checkProcessOpen;
        private readonly string _processName;
        private readonly int? _maxChecks;

        private int _currentChecks;

        private bool? _processOpenOnLastCheck;

        #region Properties

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public string ProcessName
        {
            get { return _processName; }
        }

        #endregion

        public event EventHandler ProcessClosed;
        public event EventHandler ProcessOpened;

        /// <summary>
        /// The observable is subscribed again after every check, so it should yield one tick per
        /// interval, such as a single-shot timer. A null maxChecks means checks continue until
        /// Stop.
        /// </summary>
        internal ProcessMonitor(IObservable<long> observable, Func<bool> checkProcessOpen, string processName, int? maxChecks)
        {
            _checkObservable = observable;
            _checkProcessOpen = checkProcessOpen;
            _processName = processName;
            _maxChecks = maxChecks;
        }

        /// <summary>
        /// Watches for a process of the given name (without ".exe"), checking once per interval.
        /// </summary>
        public ProcessMonitor(TimeSpan interval, string processName)
            : this(Observable.Timer(interval), () => Process.GetProcessesByName(processName).Length > 0, processName, null)
        {
        }

        /// <summary>
        /// Start the monitor
        /// </summary>
        public virtual void Start()
        {
            CheckProcess();
        }

        /// <summary>
        /// Stop the monitor
        /// </summary>
        public virtual void Stop()
        {
            // This only blocks the next subscription, so a tick already scheduled still runs one
            // more check. Being an AutoResetEvent, the signal is cleared by the check that reads
            // it.
            _stopSignal.Set();
        }

        /// <summary>
        /// Check the inner process
        /// </summary>
        /// <param name="force">if true will force the check even when max checks reached</param>
        private void CheckProcess(bool force = false)
        {
            try
            {
                bool? lastCheckResult;
                bool checkResult;

                // The count and both results are taken under the lock, so a check on another
                // thread sees this one whole and each change raises its event once.
                lock (_processLock)
                {
                    _currentChecks++;

                    // Captured before the new check so the comparison below sees the previous
                    // result. The first check has nothing to compare against and raises no event.
                    lastCheckResult = _processOpenOnLastCheck;
                    _processOpenOnLastCheck = checkResult = _checkProcessOpen();
                }

                // Check if we have a previous result
                if (lastCheckResult != null)
                {
                    if (lastCheckResult.Value && !checkResult)
                        // process was open and is now closed
                        ProcessClosed.Fire(this, EventArgs.Empty);
                    else if (!lastCheckResult.Value && checkResult) 
                        // process was closed and is now open
                        ProcessOpened.Fire(this, EventArgs.Empty);
                }

                Logger.Trace("Process \"{0}\" status checked. Result: {1}", _processName, _processOpenOnLastCheck);
            }
            catch (Exception ex)
            {
                Logger.Error("Error checking process status", ex);
            }

            // Reconfigure timer if we're not stopped and still under the check count
            if (!force && (_maxChecks == null || (_currentChecks < _maxChecks.Value)) &&
                _stopSignal.WaitOne(0) == false)
                _checkObservable.Subscribe(o => { CheckProcess(); });
        }

        /// <summary>
        /// Does a blocking call to check if the process is open
        /// and returns the result.
        /// </summary>
        public bool IsProcessOpen
        {
            get
            {
                // A forced check still counts toward maxChecks but never schedules another check,
                // so reading this property does not start a second polling chain.
                CheckProcess(true);
                return _processOpenOnLastCheck ?? false;
            }
        }

    }
}
