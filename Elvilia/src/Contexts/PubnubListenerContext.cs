/*
 * Connects push messages to a handler context. After Execute subscribes to the client's events, a
 * message whose Notify value is in the handler's set runs the handler, unless the handler reports
 * it is already processing. When the client enters its error state and the handler allows polling,
 * the listener runs the handler at once and again after each timer tick. This continues while the
 * client stays in error and the listener is not stopped. Stop detaches both event handlers, and
 * any polling chain then ends at its next tick.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using NLog;
using Elvilia.Net;
using Elvilia.Extensions;

namespace Elvilia.Contexts
{
    public abstract class PubnubMessageHandlerContext : ContextBase
    {
        public abstract System.Collections.Generic.HashSet<string> PubnubMessages { get; }
        public abstract bool IsAlreadyProcessing { get; }
        public abstract bool AllowsPolling { get; }
    }

    public class PubnubListenerContext : ContextBase
    {
        [Ninject.Inject]
        public PubnubClient PubnubClient { get; set; }

        public PubnubMessageHandlerContext MessageHandlerContext { get; set; }
        public Func<IObservable<long>> PollingTimerProvider { get; set; }
        public bool IsStopped { get; protected set; }
        public bool IsPolling { get; protected set; }
        public Action<long> PollingCallback { get; protected set; }

        public override void Execute()
        {
            // Refuses to start without a handler, before any event subscription is made.
            ExceptionExtension.ThrowInvalidOperationIfNull(MessageHandlerContext, "MessageHandlerContext cannot be null.");

            IsStopped = false;

            // Each Execute adds one more subscription to both events, so every call must be
            // matched by Stop, or the handler runs more than once per message.
            PubnubClient.MessageReceived += OnMessageReceived;
            PubnubClient.OnChangeToErrorState += OnChangeToErrorState;
        }

        public void Stop()
        {
            PubnubClient.MessageReceived -= OnMessageReceived;
            PubnubClient.OnChangeToErrorState -= OnChangeToErrorState;

            IsStopped = true;
        }

        private void OnChangeToErrorState(object sender, EventArgs args)
        {
            try
            {
                // IsPolling keeps repeated error-state events from starting a second polling chain
                // while one is already running.
                if (MessageHandlerContext.AllowsPolling && !IsPolling)
                {
                    IsPolling = true;
                    RunPollingInterval();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception at pubnub message received", e);
            }
        }

        private void OnMessageReceived(object sender, PubnubMessageEventArgs args)
        {
            try
            {
                if (MessageHandlerContext.PubnubMessages.Contains(args.Message.Notify)
                    && !MessageHandlerContext.IsAlreadyProcessing)
                {
                    MessageHandlerContext.Execute();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Exception at pubnub message received", e);
            }
        }

        private void RunPollingInterval()
        {
            if (PollingTimerProvider == null)
            {
                // Defaults to a one-shot five-minute timer, while a provider set by the caller is
                // kept. Every poll subscribes to a fresh observable from the provider.
                PollingTimerProvider = () => Observable.Timer(TimeSpan.FromMinutes(5));
            }

            ExecutePoll();
        }

        private void ExecutePoll()
        {
            // When the client has left its error state or Stop was called, the chain ends here.
            // IsPolling is cleared so that a later error state can start polling again.
            if (PubnubClient.InErrorState && !IsStopped)
            {
                Logger.Info(string.Format("Executing poll for {0} message handler",
                                            MessageHandlerContext.PubnubMessages.FirstOrDefault()));

                // The first poll runs immediately when the error state begins; later ones wait for
                // the timer. A failed poll is logged, and the next one is still scheduled.
                try
                {
                    MessageHandlerContext.Execute();
                }
                catch (Exception e)
                {
                    Logger.Error("Exception at pubnub poll", e);
                }

                // Each tick calls ExecutePoll again, which re-checks the state and subscribes
                // anew. The subscription is never disposed, so this check alone ends polling.
                PollingCallback = (time) =>
                {
                    ExecutePoll();
                };

                PollingTimerProvider().Subscribe(PollingCallback);
            }
            else
            {
                IsPolling = false;
            }
        }
    }
}
