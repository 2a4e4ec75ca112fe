using System;
using System.Reactive.Linq;
using System.Diagnostics.CodeAnalysis;
using NLog;

namespace Elvilia.Helpers
{

    /// <summary>
    /// Runs Process on an Rx timer chain. Each run schedules the next one, so runs never overlap,
    /// and Interval is read again after every run.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class BackgroundProcessor
    {
        /// <summary>
        /// By default we don't need an interval. Subclasses must specify a way to determine interval
        /// if one is required/desired.
        /// </summary>
        public abstract TimeSpan? Interval { get; }
        /// <summary>
        /// Named after the concrete subclass so log lines show which processor wrote them.
        /// </summary>
        protected Logger Logger { get; private set; }
        public abstract void Process();           

        protected BackgroundProcessor()
        {
            Logger = LogManager.GetLogger(GetType().Name);
        }

        private bool _isStopped;

        /// <summary>
        /// Public accessor for stopped state used to halt activities. IsStopped == true means 
        /// run() callbacks will not occur.
        /// </summary>
        public bool IsStopped
        {
            get { return _isStopped; }
            protected set 
            {
                Logger.Info("Setting stopped state='{0}'", value);
                _isStopped = value; 
            }
        }

        private bool _backgroundWorkerStarted;

        /// <summary>
        /// Counts the chains started, so a timer left from a chain that Stop ended does not go on
        /// beside a newer one.
        /// </summary>
        private int _chain;

        /// <summary>
        /// Does nothing when Interval is null. Calling it again while the worker is running only
        /// clears the stopped state.
        /// </summary>
        public void StartBackgroundWorker()
        {
            // check if we have an interval to use
            if (Interval.HasValue)
            {
                Logger.Info("Starting background worker with initial Interval " + Interval.Value);
                if (IsStopped)
                {
                    IsStopped = false;
                }

                // initial execution of background logic
                if (!_backgroundWorkerStarted)
                {
                    // The first run waits a full interval; it does not fire at once.
                    var chain = ++_chain;
                    Observable.Timer(Interval.Value).Subscribe(time => DoProcess(chain));

                    // Guards against starting a second timer chain.
                    _backgroundWorkerStarted = true;
                }
            }
        }

        private void DoProcess(int chain)
        {
            // Checked before each run; once stopped or restarted, no further timer is scheduled.
            if (!IsStopped && chain == _chain)
            {
                // A failed run is logged, and the next one is still scheduled.
                try
                {
                    Process();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                // Interval is read again here, so a subclass that changes it during Process sets
                // the next delay. A null value ends the chain.
                if (Interval.HasValue)
                {
                    Observable.Timer(Interval.Value).Subscribe(time => DoProcess(chain));    
                }
            }
            
        }

        /// <summary>
        /// A timer that is already pending still fires, but it sees IsStopped, or after a restart
        /// that its chain is no longer the newest, and does nothing. Clearing the started flag lets
        /// StartBackgroundWorker begin a new chain.
        /// </summary>
        public void Stop()
        {
            IsStopped = true;
            _backgroundWorkerStarted = false;
        }
    }
}
