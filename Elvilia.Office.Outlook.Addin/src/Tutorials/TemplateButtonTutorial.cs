/*
 * Runs a one-time tutorial that highlights the templates ribbon button, using a Stateless state
 * machine. Start moves from Default to a wait that lasts until CalloutDelay has passed since
 * install, and then recent templates are checked. If there are some, the button's icon is swapped
 * for a callout icon until the templates window is activated, which completes the tutorial. State
 * is read and written through GetState and SaveState, so only Completed survives a restart while
 * earlier states live in a static field. TemplatesWindow and TemplatesButton must be set before
 * Callout is entered, since its entry and exit actions use them.
 */
using System;
using System.Linq;
using Ninject;
using NLog;
using Stateless;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Services;
using Elvilia.Tutorials;
using System.Windows;
using Elvilia.Data.Models.Templates;
using System.Windows.Threading;
using System.Drawing;
using Elvilia.Office.Outlook.Addin.Properties;
using AddinExpress.MSO;
using System.Diagnostics.CodeAnalysis;

namespace Elvilia.Office.Outlook.Addin.Tutorials
{
    [ExcludeFromCodeCoverage]
    public class TemplateButtonTutorial : StateMachine<TemplateButtonTutorial.States, TemplateButtonTutorial.Triggers>, ITutorial
    {
        static Logger _logger;
        static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// One-shot timer for the callout delay; it is also disposed when the callout state is
        /// left.
        /// </summary>
        private System.Threading.Timer _showTimer;
        private LocalPreferences _localPreferences;

        public enum States
        {
            Default,
            AwaitingCalloutDelay,
            GettingRecentTemplates,
            Callout,
            Completed
        }

        public enum Triggers
        {
            Start,
            CalloutDelayElapsed,
            HasNoRecentTemplates,
            HasRecentTemplates,
            ButtonClicked
        }

        /// <summary>
        /// Static, so progress is shared by every instance in the process and lost on restart; a
        /// new process starts at Default.
        /// </summary>
        public static States CachedState { get; protected set; }

        // Held as object, so that the tutorial loads where WPF is absent; only the callout needs
        // the window's type.
        private object _templatesWindow;

        public Window TemplatesWindow
        {
            get { return (Window)_templatesWindow; }
            set { _templatesWindow = value; }
        }

        public ADXRibbonButton TemplatesButton { get; set; }

        /// <summary>
        /// Put back on the button when the callout is left.
        /// </summary>
        public Bitmap OriginalIcon { get; set; }

        [Inject]
        public ElviliaAddinModule AddinModule { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Counted from install time, not from Start; see CheckCalloutDelay.
        /// </summary>
        [Inject]
        public TimeSpan CalloutDelay { get; set; }

        /// <summary>
        /// The state lives in the preferences once Completed and in CachedState before that, so
        /// every instance continues where the last one got to. Start is fired again after every
        /// sign-in; a state that is already under way, or done, ignores it.
        /// </summary>
        public TemplateButtonTutorial(LocalPreferences localPreferences) :
            base(() => GetState(localPreferences), state => SaveState(localPreferences, state))
        {
            _localPreferences = localPreferences;

            // Triggers not allowed in the current state are logged instead of raising the
            // exception Stateless throws by default.
            OnUnhandledTrigger(LogUnhandledTrigger);
            OnTransitioned(LogTransition);

            Configure(States.Default)
                .Permit(Triggers.Start, States.AwaitingCalloutDelay);

            Configure(States.AwaitingCalloutDelay)
                .OnEntry(CheckCalloutDelay)
                .Ignore(Triggers.Start)
                .Permit(Triggers.CalloutDelayElapsed, States.GettingRecentTemplates);

            // Without templates there is nothing to try yet, so the machine goes back to Default
            // and the next Start (the next sign-in) looks again.
            Configure(States.GettingRecentTemplates)
                .OnEntry(GetRecentTemplates)
                .Ignore(Triggers.Start)
                .Permit(Triggers.HasRecentTemplates, States.Callout)
                .Permit(Triggers.HasNoRecentTemplates, States.Default);

            // Leaving the callout by any route restores the button's own icon.
            Configure(States.Callout)
                .OnEntry(ShowCallout)
                .OnExit(RemoveCallout)
                .Ignore(Triggers.Start)
                .Permit(Triggers.ButtonClicked, States.Completed);

            // Final state: Start is ignored and no trigger leads out.
            Configure(States.Completed)
                .Ignore(Triggers.Start);
        }

        public void Start()
        {
            Fire(Triggers.Start);
        }

        private static States GetState(LocalPreferences localPreferences)
        {
            States state;
            // A stored value counts only if it parses to Completed; anything else, including a
            // value that does not parse, falls back to the cached state.
            if (Enum.TryParse(localPreferences.LocalTutorialState.TemplateButtonTutorialState, out state))
            {
                if (state == States.Completed)
                {
                    return state;
                }
            }

            return CachedState;
        }

        private static void SaveState(LocalPreferences localPreferences, States state)
        {
            // Only Completed is written to preferences, so an unfinished tutorial restarts from
            // Default in the next process.
            if (state == States.Completed)
            {
                localPreferences.LocalTutorialState.TemplateButtonTutorialState = state.ToString();
                localPreferences.Save();
            }

            CachedState = state;
        }

        private void CheckCalloutDelay()
        {
            DateTime? installTime = _localPreferences.InstallTime;

            // Without an install time no timer is created, so the machine stays in
            // AwaitingCalloutDelay, which ignores Start, for the rest of the process.
            if (!installTime.HasValue)
            {
                Logger.Error("InstallTime not set, cannot start tutorial.");
                return;
            }

            // Remaining wait is CalloutDelay minus the time since install, measured against
            // UtcNow. Example: a 3-day delay with an install 1 day ago gives 2 days; an install 5
            // days ago gives minus 2 days, which is clamped to zero so the next step runs at once.
            TimeSpan dueTime = CalloutDelay - (DateTime.UtcNow - installTime.Value);
            if (dueTime <= TimeSpan.Zero)
            {
                dueTime = TimeSpan.Zero;
            }

            AwaitCalloutDelay(dueTime);
        }

        private void AwaitCalloutDelay(TimeSpan dueTime)
        {
            // One-shot timer (period -1); it disposes itself in the callback before firing, and
            // the callback runs on a thread-pool thread. It is started only once the field holds
            // it, since a due time of zero may run the callback at once.
            _showTimer = new System.Threading.Timer(o =>
            {
                try
                {
                    _showTimer.Dispose();
                    Fire(Triggers.CalloutDelayElapsed);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }, null, System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
            _showTimer.Change(dueTime, System.Threading.Timeout.InfiniteTimeSpan);
        }

        private void GetRecentTemplates()
        {
            try
            {
                var recentTemplateService = new RecentTemplateService();
                // Blocks until the service returns; an exception here is logged and leaves the
                // machine in GettingRecentTemplates, which also ignores Start.
                RecentTemplate[] recentTemplates = recentTemplateService.GetRecentTemplates().Result;
                if (recentTemplates.Any())
                {
                    Fire(Triggers.HasRecentTemplates);
                }
                else
                {
                    Fire(Triggers.HasNoRecentTemplates);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void ShowCallout()
        {
            BigBrother.Instance.LogEvent(Event.TutorialTemplateStepShown);
            // Activation of the templates window counts as the button click: its handler fires
            // ButtonClicked.
            TemplatesWindow.Activated += TemplatesWindow_OnActivated;

            // The glyph change is marshalled to the injected Dispatcher, because this entry action
            // can run on the timer's thread-pool thread through the chain of transitions it fires.
            Safe.Invoke(Dispatcher, delegate
            {
                TemplatesButton.Glyph = Resources.try_templates;
            });
        }

        private void RemoveCallout()
        {
            // Unhooked first so that a later window activation cannot fire ButtonClicked outside
            // the callout state.
            TemplatesWindow.Activated -= TemplatesWindow_OnActivated;
            try
            {
                // The timer has normally already disposed itself in its callback; disposing it
                // again is harmless, and any error is swallowed.
                _showTimer.Dispose();
            }
            catch { }

            Safe.Invoke(Dispatcher, delegate
            {
                TemplatesButton.Glyph = OriginalIcon;
            });
        }

        private void TemplatesWindow_OnActivated(object sender, EventArgs args)
        {
            try
            {
                // Raised from the window's Activated event; errors from the transition are logged
                // so they do not reach the window's event handling.
                Fire(Triggers.ButtonClicked);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private static void LogUnhandledTrigger(States state, Triggers trigger)
        {
            Logger.Error("Bad transition state='{0}' trigger='{1}'", state, trigger);
        }

        private static void LogTransition(Transition transition)
        {
            Logger.Info("Transitioned from \"{0}\" to \"{1}\"", transition.Source, transition.Destination);
        }
    }
}
