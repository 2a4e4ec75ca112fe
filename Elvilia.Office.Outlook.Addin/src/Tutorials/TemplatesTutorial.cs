/*
 * Runs a guided walkthrough in an Outlook compose window as a Stateless state machine. Its
 * position lives in the static StoredState, so every instance built with the parameterless
 * constructor shares it. Start moves from Default, Cancelled or Completed into WaitForInspector,
 * where a 200 ms dispatcher timer polls for an active inspector until it can call HookEvents and
 * fire InspectorShown. Each later state shows one overlay on entry (a tooltip, an attention dot or
 * a good-job card) and removes it on exit. Callbacks on those overlays fire the triggers that move
 * the flow along, and triggers the current state does not permit are logged as errors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Ninject;
using NLog;
using Stateless;
using TestStack.White.UIItems.Finders;
using Elvilia.BigBrotherClient;
using Elvilia.Coachmarks.Presentation;
using Elvilia.Helpers;
using Elvilia.Office.Outlook.Addin.Tutorials.Presentation;
using Elvilia.Tutorials;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin.Tutorials
{
    [ExcludeFromCodeCoverage]
    public partial class TemplatesTutorial : StateMachine<TemplatesTutorial.States, TemplatesTutorial.Triggers>,
                                 ITutorial
    {
        #region Types

        /// <summary>
        /// States are listed in the order the tutorial moves through them; Cancelled and Completed
        /// both permit Start again, so the tutorial can be rerun.
        /// </summary>
        public enum States
        {
            Default,
            WaitForInspector,
            RecipientTooltip,
            RecipientGlow,
            SendGlow,
            Sending,
            GoodJobPopup,
            Cancelled,
            Completed
        }

        /// <summary>
        /// Cancel is permitted only from RecipientTooltip, RecipientGlow and SendGlow; in any other
        /// state it reaches the unhandled-trigger log.
        /// </summary>
        public enum Triggers
        {
            Start,
            InspectorShown,
            TooltipDismissed,
            RecipientFilled,
            EmailSent,
            InspectorClosed,
            GoodJobDismissed,
            Cancel
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created lazily by the Logger property on first use.
        /// </summary>
        private static Logger _logger;

        private AttentionDot _sendGlow;
        private AttentionDot _recipientGlow;

        private TutorialTooltip _tooltip;

        /// <summary>
        /// Polls for the inspector during WaitForInspector; StopTimer halts it when that state is
        /// left.
        /// </summary>
        private DispatcherTimer _watchTimer;

        /// <summary>
        /// Fires InspectorClosed once, one second after Sending is entered.
        /// </summary>
        private DispatcherTimer _goodJobTimer;

        private CardWindow _goodJobWindow;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private Microsoft.Office.Interop.Outlook.Inspector _inspector;
        private IntPtr _windowHandle;
        private IntPtr _parentWindowHandle;

        #endregion

        #region Properties

        [Inject]
        public ElviliaAddinModule AddinModule { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Its initial value is Default, the enum's first member, so a fresh process starts the
        /// tutorial from Default.
        /// </summary>
        public static States StoredState { get; protected set; }

        public MailItem MailItem { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// This overload lets a caller supply its own state storage, but it adds no Configure
        /// calls, transition logging or unhandled-trigger handler of its own.
        /// </summary>
        public TemplatesTutorial(Func<States> stateAccessor, Action<States> stateMutator) :
            base(stateAccessor, stateMutator)
        {
        }

        public TemplatesTutorial() :
            base(() => StoredState, s => StoredState = s)
        {
            // Stateless throws by default on a trigger the current state does not permit; with
            // this handler such triggers are only logged.
            OnUnhandledTrigger((state, trigger) =>
                Logger.Error("Bad transition state='{0}' trigger='{1}'", state, trigger));

            OnTransitioned(transition => Logger.Info("Transitioned from \"{0}\" to \"{1}\"", transition.Source, transition.Destination));

            Configure(States.Default)
                .Permit(Triggers.Start, States.WaitForInspector);

            // The exit action stops the polling timer however the state is left.
            Configure(States.WaitForInspector)
                .OnEntry(WaitForInspector)
                .OnExit(StopTimer)
                .Permit(Triggers.InspectorShown, States.RecipientTooltip);

            // RecipientFilled goes straight to SendGlow; TooltipDismissed first passes through
            // RecipientGlow, which waits for the same RecipientFilled trigger.
            Configure(States.RecipientTooltip)
                .OnEntry(ShowRecipientTooltip)
                .OnExit(RemoveTooltip)
                .Permit(Triggers.TooltipDismissed, States.RecipientGlow)
                .Permit(Triggers.RecipientFilled, States.SendGlow)
                .Permit(Triggers.Cancel, States.Cancelled);

            Configure(States.RecipientGlow)
                .OnEntry(ShowRecipientGlow)
                .OnExit(RemoveRecipientGlow)
                .Permit(Triggers.RecipientFilled, States.SendGlow)
                .Permit(Triggers.Cancel, States.Cancelled);

            Configure(States.SendGlow)
                .OnEntry(ShowSendGlow)
                .OnExit(RemoveSendGlow)
                .Permit(Triggers.EmailSent, States.Sending)
                .Permit(Triggers.Cancel, States.Cancelled);

            // Sending and GoodJobPopup take no Cancel, so once the email is sent the flow can only
            // run on to Completed.
            Configure(States.Sending)
                .OnEntry(WaitForInspectorClose)
                .Permit(Triggers.InspectorClosed, States.GoodJobPopup);

            Configure(States.GoodJobPopup)
                .OnEntry(ShowGoodJob)
                .Permit(Triggers.GoodJobDismissed, States.Completed);

            Configure(States.Cancelled)
                .Permit(Triggers.Start, States.WaitForInspector);

            Configure(States.Completed)
                .Permit(Triggers.Start, States.WaitForInspector);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the tutorial
        /// </summary>
        public void Start()
        {
            Fire(Triggers.Start);
        }

        /// <summary>
        /// The found flag delays hooking by one tick. The tick that first sees a non-null
        /// ActiveInspector only records it; the next tick, about 200 ms later, stops the timer,
        /// calls HookEvents and fires InspectorShown. Any exception stops polling, and the machine
        /// stays in WaitForInspector.
        /// </summary>
        private void WaitForInspector()
        {
            var found = false;

            _watchTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);

            _watchTimer.Interval = TimeSpan.FromMilliseconds(200);
            
            _watchTimer.Tick += (sender, args) =>
                {
                    try
                    {
                        if (found)
                        {
                            ((DispatcherTimer) sender).Stop();
                            
                                HookEvents();

                                Fire(Triggers.InspectorShown);
                            
                        }
                        else
                        {
                            // Reassigned on every tick until a non-null inspector is returned.
                            _inspector = AddinModule.OutlookApp.ActiveInspector();

                            if (_inspector != null)
                            {
                                found = true;   
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ((DispatcherTimer) sender).Stop();
                        Logger.Error(e);
                    }
                };

            _watchTimer.Start();
        }

        /// <summary>
        /// The timer stops itself on its first tick, so InspectorClosed fires exactly once.
        /// </summary>
        private void WaitForInspectorClose()
        {
            _goodJobTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);

            _goodJobTimer.Interval = TimeSpan.FromSeconds(1);

            _goodJobTimer.Tick += Safe.Wrap((sender, args) =>
                {
                    ((DispatcherTimer) sender).Stop();

                        Fire(Triggers.InspectorClosed);
                    
                });

            _goodJobTimer.Start();
        }

        private void ShowRecipientTooltip()
        {
            // The tooltip is owned by the window at _windowHandle, which keeps it above that
            // window and tied to it.
            _tooltip = new TutorialTooltip("Enter a recipient for the email");

            var interopHelper = new WindowInteropHelper(_tooltip);

            interopHelper.Owner = _windowHandle;

            // Filling adds a fixed recipient to MailItem and logs the event, but fires no trigger
            // here.
            _tooltip.OnFill += (sender, args) =>
                {
                    try
                    {
                        BigBrother.Instance.LogEvent(Event.TutorialRecipientFilled);

                        MailItem.Recipients.Add("test@example.com");
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                };


            // Dismissing moves to RecipientGlow; leaving RecipientTooltip runs RemoveTooltip,
            // which closes this tooltip.
            _tooltip.OnDismiss += (sender, args) =>
                {
                    try
                    {
                        BigBrother.Instance.LogEvent(Event.TutorialRecipientDismissed);

                        Fire(Triggers.TooltipDismissed);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                };

            // These search criteria match the ones ShowRecipientGlow uses, so the tooltip and the
            // later dot target the same control.
            _tooltip.AttachToControl(_windowHandle, SearchCriteria.ByAutomationId("4099").AndByClassName("RichEdit20WPT"));

            BigBrother.Instance.LogEvent(Event.TutorialRecipientShown);
        }

        private void ShowRecipientGlow()
        {
            _recipientGlow = new AttentionDot();

            // The dot is pinned at the top-left of the same control the tooltip pointed at, and
            // RemoveRecipientGlow closes it when RecipientFilled or Cancel leaves the state.
            _recipientGlow.AttachToControl(Dispatcher,
                _windowHandle,
                SearchCriteria.ByAutomationId("4099").AndByClassName("RichEdit20WPT"),
                AttentionDot.Alignment.TopLeft);
        }

        private void ShowSendGlow()
        {
            _sendGlow = new AttentionDot();

            // Pinned at the top middle of the control found by automation id 4256 and class
            // Button.
            _sendGlow.AttachToControl(Dispatcher,
                _windowHandle,
                SearchCriteria.ByAutomationId("4256").AndByClassName("Button"),
                AttentionDot.Alignment.TopMiddle);

            BigBrother.Instance.LogEvent(Event.TutorialSendGlow);
        }

        private void ShowGoodJob()
        {
            // The card is owned by _parentWindowHandle, not by the inspector window that the
            // tooltip and dots use.
            _goodJobWindow = new CardWindow(new GoodJobControl());

            var interopHelper = new WindowInteropHelper(_goodJobWindow);

            interopHelper.Owner = _parentWindowHandle;

            _goodJobWindow.Show();

            // Closing the card fires GoodJobDismissed, which moves the machine to Completed.
            _goodJobWindow.Closed += Safe.Wrap((sender, args) => Fire(Triggers.GoodJobDismissed));
        }

        /// <summary>
        /// Null-guarded in case the timer was never created.
        /// </summary>
        private void StopTimer()
        {
            if (_watchTimer != null)
                _watchTimer.Stop();
        }

        private void RemoveTooltip()
        {
            // Skips a tooltip that was never created or is not loaded.
            if (_tooltip != null && _tooltip.IsLoaded)
                _tooltip.Close();
        }

        private void RemoveRecipientGlow()
        {
            // Same guard as RemoveTooltip, applied to the recipient dot.
            if (_recipientGlow != null && _recipientGlow.IsLoaded)
                _recipientGlow.Close();
        }

        private void RemoveSendGlow()
        {
            if (_sendGlow != null && _sendGlow.IsLoaded)
                _sendGlow.Close();
        }
        #endregion
    }
}
