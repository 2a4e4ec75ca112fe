/*
 * Wraps an Outlook inspector that is composing mail and drives the add-in's composer ribbon for
 * it. Initialize hooks network status changes and starts a one-shot 3-second timer that forces
 * activation if Outlook has not yet activated the inspector. It then builds the ribbon state from
 * user preferences and refreshes the network-dependent buttons. The first activation, real or
 * forced, cancels the timer and, unless the user's trial has lapsed, switches the body to HTML and
 * updates tracking. Ribbon handlers and insert actions build context objects from the current item
 * wrapper and user settings, and closing unhooks the network handler and timer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Elvilia.BigBrotherClient;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Net;
using Elvilia.Office.Contexts;
using Elvilia.Office.Helpers;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Presentation;
using Elvilia.Office.Ribbons;
using Elvilia.Office.Wrappers;
using Exception = System.Exception;
using Template = Elvilia.Data.Models.Templates.Template;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;


namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    /// <summary>
    /// Wraps the outlook inspector for a composing inspector and handles events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MailComposeInspectorWrapper : MailInspectorWrapper, IMailComposeInspectorWrapper
    {
        /// <summary>
        /// First-activation flag: 0 until the first activation, then 1 for good, since nothing
        /// shown resets it. It is an int because Interlocked.CompareExchange works on int.
        /// </summary>
        private int _isActivated;
        /// <summary>
        /// Set only by the timer callback just before it calls OnInspectorActivate. It changes
        /// nothing but which log line the first activation writes.
        /// </summary>
        private bool _activationForced;
        /// <summary>
        /// A cold timer: each subscription starts its own 3-second countdown on the task pool,
        /// emits one value and completes. The countdown begins in WireForceActivationEvent.
        /// </summary>
        private readonly IObservable<long> _activateTimer = Observable.Timer(TimeSpan.FromSeconds(3), TaskPoolScheduler.Default);

        /// <summary>
        /// Null if the timer subscription could not be set up. It is disposed on first activation
        /// or on close, whichever comes first.
        /// </summary>
        private CompositeDisposable _activateSubscription;

        private MailComposeRibbonState RibbonState { get; set; }
        private Dispatcher Dispatcher { get; set; }
        private INetworkStatusManager NetworkStatusManager { get; set; }
        private SettingsManager SettingsManager { get; set; }

        public MailComposeInspectorWrapper(ElviliaAddinModule elviliaAddinModule, Dispatcher dispatcher, SettingsManager settingsManager, INetworkStatusManager networkStatusManager, MailItemWrapperManager mailItemWrapperManager)
            : base(elviliaAddinModule, mailItemWrapperManager)
        {
            Dispatcher = dispatcher;
            NetworkStatusManager = networkStatusManager;
            SettingsManager = settingsManager;
        }

        /// <summary>
        /// Calling WireEvents starts the 3-second countdown. RibbonState stays null until
        /// InitializeRibbonState runs, which ApplyRibbonState tolerates but the toggle properties
        /// do not.
        /// </summary>
        public override void Initialize(Inspector inspector)
        {
            base.Initialize(inspector);
            WireEvents();
            InitializeRibbonState();
            InvalidateNetworkStatusAffectedControls();
        }

        [SuppressMessage("Elvilia.Gendarme.Rules", "AlwaysWrapDelegateInEventSubscriptionRule")]
        private void WireEvents()
        {
            NetworkStatusManager.NetworkStatusChanged += OnNetworkStatusChanged;
            WireForceActivationEvent();
        }

        private void UnwireEvents()
        {
            NetworkStatusManager.NetworkStatusChanged -= OnNetworkStatusChanged;
            // A forced activation still pending must not reach the closed inspector.
            if (_activateSubscription != null) _activateSubscription.Dispose();
        }

        private void InitializeRibbonState()
        {
            // Make sure our controls reflect the user's preferences.
            RibbonState = new MailComposeRibbonState
                              {
                                  Preferences = SettingsManager.Preferences
                              };
        }

        private void WireForceActivationEvent()
        {
            // If the subscription fails, only a warning is logged, and activation then depends
            // solely on Outlook raising the real event.
            try
            {
                // Subscribe returns a plain IDisposable; the CompositeDisposable around it gives
                // OnInspectorActivate the IsDisposed it checks.
                _activateSubscription = new CompositeDisposable(_activateTimer.Subscribe(
                    time =>
                    Safe.Invoke(Dispatcher, () =>
                    {
                        // The flag is set before the call so the first-activation block can log
                        // that it was forced.
                        _activationForced = true;
                        OnInspectorActivate();
                    })));
            }
            catch (Exception e)
            {
                Logger.Warn("Error setting up forced activation timer subscription", e);
            }
        }


        /// <summary>
        /// Called by ONLY the wrapper event handler responsible for notifying our inspector wrappers
        /// when an inspector has activated. So when the inspector was selected from another (such as the explorer).
        /// </summary>
        public override void OnInspectorActivate()
        {
            base.OnInspectorActivate();

            try
            {

                // The hash is used only to correlate log lines for the same inspector.
                int inspectorHashCode = Inner.GetHashCode();

                // Process the very first activation event because this is the only time that the
                // inspector is smart enough to be initialized properly...
                if (Interlocked.CompareExchange(ref _isActivated, 1, 0) == 0)
                {

                    // Whichever activation arrives first wins the CompareExchange. For example, a
                    // real activation at 1s flips the flag from 0 to 1 and disposes the timer, so
                    // the 3s callback never runs. If the timer fires first, any later real
                    // activations skip this block, while base.OnInspectorActivate still runs each
                    // time.
                    if (_activateSubscription != null && !_activateSubscription.IsDisposed)
                    {
                        _activateSubscription.Dispose();
                    }

                    if (_activationForced)
                    {
                        Logger.Warn("event='mail composer OnInspectorActivate forced' inspector_hash='{0}'", inspectorHashCode);
                    }
                    else
                    {
                        Logger.Info("event='mail composer OnInspectorActivate' hash='{0}'", inspectorHashCode);
                    }

                    // With a lapsed trial, neither the HTML switch nor the tracking update
                    // happens. Because the flag is already 1, later activations do not retry them.
                    if (SettingsManager.IsUserTrialLapsed == false)
                    {
                        ChangeBodyFormatToHtml();
                        UpdateMailItemTracking();
                    }
                }
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error activating mail compose inspector", e);
            }
        }

        public override void OnInspectorClose()
        {
            try
            {
                // Detaches from the long-lived network manager so it holds no reference to this
                // closed wrapper, and cancels the forced activation. Base cleanup runs afterwards
                // even if unwiring fails.
                UnwireEvents();
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error closing mail compose inspector", e);
            }

            base.OnInspectorClose();
        }

        /// <summary>
        /// The handler hands its work to Safe.Invoke with the Dispatcher. The try/catch sits inside
        /// the delegate, so errors raised where the delegate runs are handled and logged there.
        /// </summary>
        private void OnNetworkStatusChanged(object sender, NetworkStatusChangedEventArgs eventArgs)
        {
            Safe.Invoke(Dispatcher, () =>
            {
                try
                {
                    InvalidateNetworkStatusAffectedControls();
                }
                catch(Exception e)
                {
                    HandleWrapperException(e);
                    Logger.Error("Error while handling network status event in mail compose inspector", e);
                }
            });
        }

        /// <summary>
        /// These buttons live on the shared add-in module and may not exist yet. Each button that
        /// exists is invalidated, and missing ones are skipped.
        /// </summary>
        private void InvalidateNetworkStatusAffectedControls()
        {
            if (ElviliaAddinModule.TrackToggleButton != null)
            {
                ElviliaAddinModule.TrackToggleButton.Invalidate();
            }
            if (ElviliaAddinModule.TrackedFileButton != null)
            {
                ElviliaAddinModule.TrackedFileButton.Invalidate();
            }
            if(ElviliaAddinModule.LogToSalesforceComposerToggleButton != null)
            {
                ElviliaAddinModule.LogToSalesforceComposerToggleButton.Invalidate();
            }
        }

        /// <summary>
        /// Null when WordEditor is not a Word Document, because of the "as" cast.
        /// OnTrackedLinkButtonClick dereferences it without a check.
        /// </summary>
        private Document CurrentItemWordEditor
        {
            get { return (Inner.WordEditor as Document); }
        }

        /// <summary>
        /// Null until Initialize has built the ribbon state; the flags keep their values then.
        /// </summary>
        protected override void ApplyRibbonState(FeatureFlags featureFlags)
        {
            if (RibbonState != null)
            {
                RibbonState.ApplyTo(featureFlags, SettingsManager);
            }
        }

        public void UpdateMailItemTracking ()
        {
            CurrentItemWrapper.UpdateTracking();
        }

        private void ChangeBodyFormatToHtml()
        {
            // An item already in HTML format is left alone, so no ribbon command is executed.
            if(CurrentItem.BodyFormat != OlBodyFormat.olFormatHTML)
            {
                Logger.Info("Changing mail item body format to HTML");
                // This prevents the item from prompting
                Inner.CommandBars.ExecuteMso("MessageFormatHtml");
            }
        }

        public void InsertTemplate(Template template)
        {
            MailItem mailItem = CurrentItem;
            // Unlike activation, which converts the format, this refuses a non-HTML item: it shows
            // a message box and inserts nothing.
            if (mailItem.BodyFormat != OlBodyFormat.olFormatHTML)
            {
                MessageBox.Show("You need to set your message format to HTML!", "Bad Message Format");
                return;
            }

            UserModel user = SettingsManager.User;

            // EnableTracking goes through the property setter, so when the context turns tracking
            // on, the ribbon state, the toggle button and the item's tracking all update together.
            var insertTemplateContext = new InsertTemplateContext
            {
                MailItemWrapper = CurrentItemWrapper,
                Preferences = SettingsManager.Preferences,
                Template = template,
                TrackId = user.TrackId,
                EnableTracking = () => IsTrackEmailToggleButtonPressed = true,
            };
            insertTemplateContext.Execute();
            
            Logger.Info(string.Format("Mail item inserted template HTML with ID '{0}'", template.TemplateId));
        }

        /// <summary>
        /// Both accessors need RibbonState, so they must not be used before Initialize. The setter
        /// keeps ribbon state, the toggle's display and the item wrapper's tracking in step.
        /// </summary>
        public bool IsTrackEmailToggleButtonPressed
        {
            get
            {
                return RibbonState.IsTrackingChecked;
            }
            set
            {
                RibbonState.IsTrackingChecked = value;

                Logger.Info("Tracking toggle pressed state changed: {0}", value);

                if (ElviliaAddinModule.TrackToggleButton != null)
                {
                    ElviliaAddinModule.TrackToggleButton.Invalidate();
                }

                UpdateMailItemTracking();
            }
        }

        public bool IsLogToSalesforceToggleButtonPressed
        {
            get
            {
                return RibbonState.IsLogToSalesforceChecked;
                
            }
            set
            {
                RibbonState.IsLogToSalesforceChecked = value;

                Logger.Info("Log to salesforce toggle pressed state changed: {0}", value);

                if(ElviliaAddinModule.LogToSalesforceComposerToggleButton != null)
                {
                    ElviliaAddinModule.LogToSalesforceComposerToggleButton.Invalidate();
                }
                UpdateMailItemTracking();
            }
        }

        /// <summary>
        /// Errors from the setter are caught here so a ribbon click is only logged and handled
        /// rather than thrown to the caller.
        /// </summary>
        public void OnTrackEmailToggleButtonClick( bool isPressed)
        {
            try
            {
                IsTrackEmailToggleButtonPressed = isPressed;
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while clicking track toggle button", e);
            }
        }

        public void OnLogToSalesforceToggleButtonClick(bool isPressed)
        {
            try
            {
                // Two analytics events are sent per click: pressed sends
                // ComposeTrackingOptionTurnedOn and LogSend, and unpressed sends
                // ComposeTrackingOptionTurnedOff and TrackSend. Both are sent before the state
                // changes, so they go out even if the setter throws.
                BigBrother.Instance.LogEvent(isPressed ? Event.ComposeTrackingOptionTurnedOn : Event.ComposeTrackingOptionTurnedOff);
                BigBrother.Instance.LogEvent(isPressed ? Event.LogSend : Event.TrackSend);

                IsLogToSalesforceToggleButtonPressed = isPressed;
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while clicking log to Salesforce toggle button", e);
            }
        }

        public void OnAttachTrackedFileButtonClick()
        {
            // The static dispatcher is set before any ProgressWindowHelper is created further
            // down.
            ProgressWindowHelper.Dispatcher = Dispatcher;

            // Create context
            UserModel user = SettingsManager.User;

            // The context is built before the file dialog, so it is created even when the user
            // cancels.
            var context = new CreateTrackedAttachmentContext
            {
                InspectorWrapper = this,
                MailItemWrapper = CurrentItemWrapper,
                TrackId = user.TrackId,
                CapabilitySet = user.CapabilitySet,
            };

            // Prompt the user to open a file
            var dialog = new OpenFileDialog();
            // FileName is read before Dispose so the chosen path survives disposal of the dialog.
            var dialogResult = dialog.ShowDialog();
            var fileName = dialog.FileName;
            dialog.Dispose();

            // Any result other than OK ends the click with nothing attached.
            if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                context.FileInfo = new FileInfo(fileName);

                // Show a dialog for presentations
                if (user.CapabilitySet.IsPresentationTrackingEnabled() && context.IsPresentation() )
                {
                    // Presentations, when the user's capability set allows presentation tracking,
                    // go through the options window, which receives the context. All other files
                    // are attached directly.
                    var presentationOptionsWindow = new PresentationOptionsWindow
                    {
                        CreateTrackedAttachmentContext = context,
                    };
                    presentationOptionsWindow.ShowDialog();
                }
                else
                {
                    // Attach file in a worker thread
                    var progressWindowHelper = new ProgressWindowHelper {Message = "Attaching tracked file..."};
                    // ContinueWith runs whether the task succeeds or faults, so the progress
                    // helper is disposed either way. ShowDialog is called only after the task has
                    // started.
                    context.ExecuteAsync().ContinueWith(finished => progressWindowHelper.Dispose());
                    progressWindowHelper.ShowDialog();
                }
            }
        }

        public void OnTrackedLinkButtonClick()
        {
            var user = SettingsManager.User;

            // Index is the Word editor's current hyperlink count; for example, a body with 2 links
            // gives an index of 2.
            var context = new CreateTrackedLinkContext
                              {
                                  TrackId = user.TrackId,
                                  MailItemWrapper = CurrentItemWrapper,
                                  InspectorWrapper = this,
                                  Index = CurrentItemWordEditor.Hyperlinks.Count,
                              };

            var trackedLinkWindow = new TrackedLinkWindow(context);
            trackedLinkWindow.ShowDialog();
        }

        public void InsertAvailability(AppointmentModel[] availableTimes)
        {
            // A null array is logged and ignored. An empty array is not rejected here and passes
            // straight to the context.
            if (availableTimes == null)
            {
                Logger.Warn("InsertAvailability called with null availableTimes.");
                return;
            }

            var insertAvailabilityContext = new InsertAvailabilityContext
            {
                MailItemWrapper = CurrentItemWrapper,
                AvailableTimes = availableTimes
            };

            insertAvailabilityContext.Execute();
        }
    }
}
