using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NLog;

namespace Elvilia.Helpers
{
    /// <summary>
    /// Runs callbacks so that an exception in one is logged instead of reaching the caller (an
    /// event source, a timer, the host program), and marshals work onto a dispatcher.
    /// </summary>
    public static class Safe
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public static Action Wrap(Action action)
        {
            return () => Run(action);
        }

        public static EventHandler Wrap(EventHandler handler)
        {
            return (sender, args) => Run(() => handler(sender, args));
        }

        public static EventHandler<T> Wrap<T>(EventHandler<T> handler)
        {
            return (sender, args) => Run(() => handler(sender, args));
        }

        /// <summary>
        /// Raises the event when it has handlers; an exception from a handler is logged.
        /// </summary>
        public static void Fire(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler != null)
                Run(() => handler(sender, args));
        }

        public static void Fire(RoutedEventHandler handler, object sender, RoutedEventArgs args)
        {
            if (handler != null)
                Run(() => handler(sender, args));
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it; inline when there is no
        /// dispatcher or this is already its thread. What the action throws is logged on the
        /// dispatcher's thread. The action is queued and waited for here rather than through
        /// Dispatcher.Invoke, which under Mono never returns to a caller on another thread.
        /// </summary>
        public static void Invoke(Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                Run(action);
                return;
            }

            var done = new ManualResetEventSlim();
            try
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    Run(action);
                    done.Set();
                }));
            }
            catch (Exception e)
            {
                Logger.Error("Unhandled exception in a wrapped callback", e);
                return;
            }
            // As Dispatcher.Invoke does, gives up once the dispatcher shuts down.
            while (!done.Wait(100) && !dispatcher.HasShutdownStarted)
            {
            }
        }

        /// <summary>
        /// As Invoke, returning the function's result, or the type's default when it throws.
        /// </summary>
        public static T Invoke<T>(Dispatcher dispatcher, Func<T> function)
        {
            var result = default(T);
            Invoke(dispatcher, () => { result = function(); });
            return result;
        }

        /// <summary>
        /// Queues the action on the dispatcher's thread without waiting for it.
        /// </summary>
        public static void BeginInvoke(Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null)
                Run(action);
            else
                dispatcher.BeginInvoke(DispatcherPriority.Normal, Wrap(action));
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.Error("Unhandled exception in a wrapped callback", e);
            }
        }
    }
}
