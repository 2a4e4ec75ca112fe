/*
 * Runs a caller-supplied action on queued items one at a time on a single long-running background
 * task. Enqueue adds items under a lock and signals a wake-up event when the queue was empty,
 * while the worker loop dequeues and processes items or else waits up to MaxWait ms for that
 * signal. _processingState moves between -1 idle, 1 running and 0 stopping through interlocked
 * operations in Start, StopAsync and the worker's exit, so the queue can be started again after it
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Elvilia.Extensions;

namespace Elvilia.Helpers
{
    public class ProcessingQueue<T>
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// Upper bound in ms on an idle wait, so the worker rechecks the stop event at least this
        /// often even without a signal.
        /// </summary>
        private const int MaxWait = 3000;        

        private readonly Queue<T> _queue;

        // Process Delegate
        private readonly Action<T> _process;

        private readonly AutoResetEvent _stopEvent;
        private readonly AutoResetEvent _continueEvent;
        private readonly object _queueLock;

        private int _processingState;

        public ProcessingQueue(Action<T> processAction)
        {
            processAction.ThrowArgumentNullIfNull("processAction");
            _process = processAction;

            _queue = new Queue<T>();
            _queueLock = new object();
            _stopEvent = new AutoResetEvent(false);
            _continueEvent = new AutoResetEvent(false);

            _processingState = -1;
        }

        public virtual void Enqueue(T item)
        {
            // Save if queued processing thread may be sleeping...
            bool wasEmpty;
            lock (_queueLock)
            {
                // Only the change from empty to non-empty signals; while items are waiting the
                // worker is still draining and finds the new one without a wake-up.
                wasEmpty = (_queue.Count == 0);
                _queue.Enqueue(item);
            }
            // wake up processing thread
            if (wasEmpty)
                _continueEvent.Set();
        }

        public virtual bool Start()
        {
            // Only the change from -1 to 1 starts a worker, so a repeated Start while running
            // returns false and never creates a second task.
            if (Interlocked.CompareExchange(
                ref _processingState, 1, -1) == -1)
            {
                // LongRunning asks the default scheduler for a dedicated thread, since Process
                // blocks for the whole life of the queue.
                System.Threading.Tasks.Task.Factory.StartNew(Process, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual bool StopAsync()
        {
            if (Interlocked.CompareExchange(
                ref _processingState, 0, 1) == 1)
            {
                // The stop event is set first, then continueEvent wakes a worker blocked in its
                // idle wait so it sees the stop at once rather than after up to MaxWait.
                _stopEvent.Set();
                _continueEvent.Set();
                return true;
            }
            else
            {
                return false;
            }

        }
        
        public virtual void Stop()
        {
            StopAsync();
            // Polls every 100 ms until the worker's closing Interlocked.Exchange sets the state
            // back to -1; if the queue was never started the state is already -1 and this returns
            // at once. Items still queued stay there for a later Start.
            while (_processingState == 0)
            {
                Thread.Sleep(100);
            }
        }

        // Processing function, gets called async
        private void Process()
        {
            //"do forever" loop
            while (!_stopEvent.WaitOne(0))
            {
                bool gotNext = false;
                T next = default(T);

                if (_queue.Count > 0)
                {
                    //queue not empty, get next object
                    gotNext = true;
                    lock (_queueLock)
                    {
                        next = _queue.Dequeue();
                    }
                }

                if (gotNext)
                {   // do process
                    try
                    {
                        // Exceptions from the action are logged and swallowed, so one bad item
                        // does not end the worker.
                        _process.Invoke(next);
                    } 
                    catch(Exception e)
                    {
                        Logger.Warn("Error processing queue item.",e);
                    }
                }
                else
                {   // wait for work
                    // The result is ignored: signalled or timed out, the loop goes back to check
                    // the stop event and the queue.
                    _continueEvent.WaitOne(MaxWait);
                }
            }
            // the task has completed its work
            Interlocked.Exchange(ref _processingState, -1);
        }
    }
}
