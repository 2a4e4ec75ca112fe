using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Elvilia.BigBrotherClient;

namespace Elvilia.Contexts
{
    /// <summary>
    /// Runs Action once right away, then again after each timer tick. The timer is subscribed again
    /// only after each run, so the interval counts from when the previous run finished.
    /// </summary>
    public class LoopedActionContext : ContextBase
    {
        public readonly string Name;

        public Action Action { get; private set; }
        public Func<IObservable<long>> TimerInterval { get; private set; }
        public TimeSpan? RetryTimeLoop { get; private set; }

        /// <summary>
        /// Static and keyed by Name, so across all instances only one loop per name can run until
        /// Stop removes it.
        /// </summary>
        private static readonly List<string> _startedLoops = new List<string>();
        private IDisposable _currentSubscription;
        private bool _stopped;

        internal LoopedActionContext(Action action, Func<IObservable<long>> timerInterval, string name)
        {
            Name = name;
            Action = action;
            TimerInterval = timerInterval;
        }

        /// <summary>
        /// A loop that waits the interval between the end of one run and the start of the next.
        /// </summary>
        public LoopedActionContext(Action action, TimeSpan interval, string name)
            : this(action, () => Observable.Timer(interval), name)
        {
            RetryTimeLoop = interval;
        }

        /// <summary>
        /// Execute the action after a certain <see cref="TimerInterval"/>. The action is performed
        /// in try/catch statement to keep the loop going if there's some error.
        /// </summary>
        public override void Execute()
        {
            // A duplicate name does not run the action even once. The list is locked, since loops
            // start on pool threads.
            lock (_startedLoops)
            {
                if (_startedLoops.Contains(Name))
                {
                    Logger.Warn("Loop name='{0}' has already been started", Name);
                    return;
                }

                _startedLoops.Add(Name);
                _stopped = false;
            }

            Logger.Info("Start loop name='{0}'", Name);

            try
            {
                Action();
            }
            catch (Exception ex)
            {
                LogActionException(ex);
            }
            finally
            {
                // Declared as null first so the lambda can pass itself on for the next
                // subscription.
                Action<long> timerCallbackAction = null;
                timerCallbackAction = time =>
                {
                    InvokeAndSubscribe(timerCallbackAction);
                };
                lock (_startedLoops)
                    if (!_stopped)
                        _currentSubscription = TimerInterval().Subscribe(timerCallbackAction);
            }
        }

        private void InvokeAndSubscribe(Action<long> timerCallbackAction)
        {
            try
            {
                Logger.Info("Invoking action of loop name='{0}'", Name);

                Action();
            }
            catch (Exception ex)
            {
                LogActionException(ex);
            }

            // The timer is subscribed again even after a failed run, which keeps the loop going,
            // unless Stop was called while the action ran, even if a new loop has taken the name
            // since. Only the newest subscription is kept for Stop to dispose.
            lock (_startedLoops)
                if (!_stopped)
                    _currentSubscription = TimerInterval().Subscribe(timerCallbackAction);
        }

        private void LogActionException(Exception e)
        {
            var message = String.Format("Exception executing name='{0}'; retry_time='{1}", Name ?? "unnamed action",
                RetryTimeLoop.HasValue ? RetryTimeLoop.ToString() : "unknown");

            Logger.Error(message, e);
        }

        public void Stop()
        {
            lock (_startedLoops)
            {
                _stopped = true;
                if (_currentSubscription != null)
                    _currentSubscription.Dispose();

                // Freeing the name lets a later Execute with the same name start again.
                _startedLoops.Remove(Name);
            }
        }
    }
}
