/*
 * Runs a short tutorial state machine that prompts the user, waits for a tracked test email to be
 * sent, then shows a fake feed event with a notification box. Its state is held in the static
 * StoredState. Start enters StartPrompt, whose message box fires CreateButtonClicked on OK, and
 * EmailCompose runs CreateTestEmail on entry. In EmailCompose the send and close handlers fire
 * TrackedEmailSent or Cancel. Notification waits three seconds on a timer thread, inserts the fake
 * event and marshals a message box onto the dispatcher; dismissing it completes the tutorial, and
 * leaving the state removes the fake event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Ninject;
using NLog;
using Stateless;
using Timer = System.Timers.Timer;
using Exception = System.Exception;
using Elvilia.Helpers;
using Elvilia.Office.Outlook.Addin.Presentation;
using Elvilia.Tutorials;

namespace Elvilia.Office.Outlook.Addin.Tutorials
{
    [ExcludeFromCodeCoverage]
    public partial class TrackingTutorial : StateMachine<TrackingTutorial.States, TrackingTutorial.Triggers>,
                                ITutorial
    {
        #region Types

        /// <summary>
        /// Completed is never configured, so a Start fired after completion only reaches the
        /// unhandled-trigger log.
        /// </summary>
        public enum States
        {
            Default,
            StartPrompt,
            EmailCompose,
            Notification,
            Completed
        }

        public enum Triggers
        {
            Start,
            CreateButtonClicked,
            TrackedEmailSent,
            NotificationDismissed,
            Cancel
        }

        #endregion Types

        #region Fields

        /// <summary>
        /// Used both as the timer interval and as the value passed to InsertFakeEvent.
        /// </summary>
        private static readonly TimeSpan NotificationDelay = TimeSpan.FromSeconds(3);

        private static Logger _logger;

        #endregion Fields

        #region Properties

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        [Inject]
        public ElviliaAddinModule AddinModule { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        public EventsFeedControl EventsFeedControl { get; set; }

        /// <summary>
        /// Static, so the parameterless constructor's accessor and mutator share one position
        /// across instances.
        /// </summary>
        public static States StoredState { get; protected set; }

        #endregion Properties

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "stateless dependency")]
        public TrackingTutorial(Func<States> stateAccessor, Action<States> stateMutator) :
            base(stateAccessor, stateMutator)
        {
        }

        /// <summary>
        /// Unlike the template tutorial, this one registers no transition logging.
        /// </summary>
        public TrackingTutorial() :
            base(() => StoredState, s => StoredState = s)
        {
            OnUnhandledTrigger((state, trigger) =>
                Logger.Error("Bad transition state='{0}' trigger='{1}'", state, trigger));

            Configure(States.Default)
                .Permit(Triggers.Start, States.StartPrompt);

            // Cancel returns to Default instead of a separate Cancelled state, so Start can run
            // the tutorial again.
            Configure(States.StartPrompt)
                .OnEntry(ShowStartPrompt)
                .Permit(Triggers.CreateButtonClicked, States.EmailCompose)
                .Permit(Triggers.Cancel, States.Default);

            Configure(States.EmailCompose)
                .OnEntry(CreateTestEmail)
                .Permit(Triggers.TrackedEmailSent, States.Notification)
                .Permit(Triggers.Cancel, States.Default);

            Configure(States.Notification)
                .OnEntry(ShowNotification)
                .OnExit(RemoveNotification)
                .Permit(Triggers.NotificationDismissed, States.Completed);
        }

        /// <summary>
        /// Starts the tutorial
        /// </summary>
        public void Start()
        {
            Fire(Triggers.Start);
        }

        private void ShowStartPrompt()
        {
            // Only an OK result advances; any other result leaves the machine waiting in
            // StartPrompt.
            if (MessageBox.Show("Woohoo! You're going to save so much time.\r\n\r\n" +
                         "Send a test email to see how tracking works.\r\n" +
                         "We'll create an email for you to save time") == MessageBoxResult.OK)
            {
                Fire(Triggers.CreateButtonClicked);
            }
        }
        
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the message box and Fire
        /// run on Dispatcher through Safe.BeginInvoke. Closing the timer after its first tick makes
        /// it fire once, three seconds after the state is entered.
        /// </summary>
        private void ShowNotification()
        {
            var timer = new Timer();

            timer.Interval = NotificationDelay.TotalMilliseconds;

            timer.Elapsed += (sender, args) =>
                {
                    try
                    {
                        // Runs on the timer thread before the message box is queued.
                        EventsFeedControl.InsertFakeEvent("Yeti <test@example.com>", "Test", NotificationDelay);

                        Safe.BeginInvoke(Dispatcher, () =>
                                {
                                    if (MessageBox.Show("Hey look, a notification!") == MessageBoxResult.OK)
                                    {
                                        Fire(Triggers.NotificationDismissed);
                                    }
                                });
                        ((Timer) sender).Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                };
            timer.Start();
        }

        private void RemoveNotification()
        {
            // Exit action of Notification, so the fake event is removed once NotificationDismissed
            // moves to Completed.
            EventsFeedControl.RemoveFakeEvent();
        }

        /// <summary>
        /// Every send fires TrackedEmailSent and cancel is left unchanged, so the send goes ahead;
        /// the trigger is permitted only in EmailCompose.
        /// </summary>
        private void OnTestEmailSend(ref bool cancel)
        {
            try
            {
                Fire(Triggers.TrackedEmailSent);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Closing cancels only while still composing; after a send the machine is already in
        /// Notification, so the close changes nothing.
        /// </summary>
        private void OnTestEmailClose(ref bool cancel)
        {
            try
            {
                if (IsInState(States.EmailCompose))
                {
                    Fire(Triggers.Cancel);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
