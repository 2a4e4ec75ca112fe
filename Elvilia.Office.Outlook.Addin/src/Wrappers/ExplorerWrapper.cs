/*
 * Connects one Outlook explorer window to the add-in: after construction, Initialize stores the
 * explorer, subscribes to inline-response and network-status events, and installs a window hook
 * that throttles redraws. Inline-response open and close events are filtered to this explorer.
 * While a reply is open, its mail item, a per-reply ribbon state and its mail item wrapper back
 * the tracking and Salesforce toggles. Ribbon actions (template, tracked file, tracked link,
 * availability) build context objects that act on the open reply, and template insertion opens a
 * new compose window when none is open. OnExplorerClose removes the subscriptions and the hook.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using AddinExpress.MSO;
using NLog;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Net;
using Elvilia.Office.Contexts;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Presentation;
using Elvilia.Office.Ribbons;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Word       = Microsoft.Office.Interop.Word;

    [ExcludeFromCodeCoverage]
    /// <summary>
    /// Contains event handlers and other objects associated with an explorer.
    /// </summary>
    public partial class ExplorerWrapper : WrapperBase, IExplorerWrapper
    {
        /// <summary>
        /// The explorer this wrapper serves; it is set by Initialize, and inline-response events
        /// whose source is a different explorer are ignored.
        /// </summary>
        public Outlook.Explorer Inner { get; private set; }

        /// <summary>
        /// The mail item of the reply currently open inline in this explorer, or null when none is
        /// open; the toggle properties read false and ignore writes while it is null.
        /// </summary>
        public Outlook.MailItem ActiveInlineResponse { get; private set; }

        /// <summary>
        /// Handle returned by the event hook; it stays IntPtr.Zero until the dispatched setup in
        /// ApplyWindowHooks succeeds, and non-zero stops a second setup.
        /// </summary>
        private IntPtr _windowHook;

        /// <summary>
        /// Ribbon toggle state for the open inline reply, replaced with a new object each time a
        /// reply opens in this explorer.
        /// </summary>
        private MailComposeRibbonState InlineResponseRibbonState { get; set; }

        private ElviliaAddinModule ElviliaAddinModule { get; set; }

        private INetworkStatusManager NetworkStatusManager { get; set; }

        private System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        private SettingsManager SettingsManager { get; set; }

        private MailItemWrapperManager MailItemWrapperManager { get; set; }

        private InspectorWrapperManager InspectorWrapperManager { get; set; }

        /// <summary>
        /// Set by the first OnExplorerActivate so later activations return early.
        /// </summary>
        private bool IsActivated { get; set; }

        /// <summary>
        /// Only stores the collaborators; no events are wired until Initialize is called with the
        /// explorer.
        /// </summary>
        public ExplorerWrapper
            (
                ElviliaAddinModule elviliaAddinModule,
                INetworkStatusManager networkStatusManager,
                System.Windows.Threading.Dispatcher dispatcher,
                SettingsManager settingsManager,
                MailItemWrapperManager mailItemWrapperManager,
                InspectorWrapperManager inspectorWrapperManager
            )
        {
            ElviliaAddinModule = elviliaAddinModule;
            NetworkStatusManager = networkStatusManager;
            Dispatcher = dispatcher;
            SettingsManager = settingsManager;
            MailItemWrapperManager = mailItemWrapperManager;
            InspectorWrapperManager = inspectorWrapperManager;
        }

        public void Initialize(Outlook.Explorer explorer)
        {
            // Inner must be assigned before WireEvents, because the hook setup looks up the window
            // handle of Inner and the inline-response handlers compare event sources against it.
            Inner = explorer;

            WireEvents();
            // Refreshes the network-dependent explorer controls once, so they match the current
            // status before any change event arrives.
            InvalidateExplorerNetworkStatusAffectedControls();
        }

        [SuppressMessage("Elvilia.Gendarme.Rules", "AlwaysWrapDelegateInEventSubscriptionRule")]
        private void WireEvents()
        {
            WireInlineResponseEvents();
            // Hook installation is dispatched and may finish after WireEvents returns.
            ApplyWindowHooks();

            NetworkStatusManager.NetworkStatusChanged += OnNetworkStatusChanged;
        }

        private void UnwireEvents()
        {
            UnwireInlineResponseEvents();
            // Tears down what WireEvents set up, so the closed explorer stops getting app-wide
            // inline-response and network events.
            UnhookWindowEvents();

            NetworkStatusManager.NetworkStatusChanged -= OnNetworkStatusChanged;
        }

        private void WireInlineResponseEvents()
        {
            // These are application-wide events raised for every explorer, so each handler checks
            // that the event's source is Inner.
            ElviliaAddinModule.OutlookAppEvents.ExplorerInlineResponseEx += OnInlineResponse;
            ElviliaAddinModule.OutlookAppEvents.ExplorerInlineResponseCloseEx += OnInlineResponseClose;
        }

        private void UnwireInlineResponseEvents()
        {
            ElviliaAddinModule.OutlookAppEvents.ExplorerInlineResponseEx -= OnInlineResponse;
            ElviliaAddinModule.OutlookAppEvents.ExplorerInlineResponseCloseEx -= OnInlineResponseClose;
        }

        private void ApplyWindowHooks()
        {
            // Once a hook exists, later calls do nothing; the guard only sees a handle after the
            // dispatched setup below has run.
            if (_windowHook != IntPtr.Zero)
            {
                return;
            }

            // The handle lookup and hook registration are passed as a callback to Safe.BeginInvoke
            // with the current thread's dispatcher, and any failure inside is logged as a warning,
            // not thrown to the caller.
            Safe.BeginInvoke(System.Windows.Threading.Dispatcher.CurrentDispatcher, () =>
                {
                    try
                    {
                        var hwnd = ElviliaAddinModule.GetOutlookWindowHandle(Inner);

                        // Starting the timer at setup time means an uncloak event within the first
                        // 500 ms after hooking triggers no redraw.
                        var lastRedraw = DateTime.Now;
                        _windowHook = Win32Helper.SetWinEventHook(
                            hwnd,
                            Win32Helper.WinEvent.EVENT_OBJECT_UNCLOAKED,
                            window =>
                            {
                                // Have to throttle redraws or the foreground window scrolls to the bottom
                                // when being simulatenously manipulated by user and addin (via show window)
                                // request
                                var now = DateTime.Now;
                                // Strictly more than 500 ms must pass between redraws: with
                                // lastRedraw at 0 ms, events at 300 ms and 500 ms are skipped, one
                                // at 600 ms redraws and moves lastRedraw to 600, and the next
                                // redraw needs an event after 1100 ms.
                                if (now - lastRedraw > TimeSpan.FromMilliseconds(500))
                                {
                                    Win32Helper.RedrawWindow(window);
                                    lastRedraw = now;
                                }
                            });
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Could not set window hooks", e);
                    }
                });
        }

        private void UnhookWindowEvents()
        {
            // Releases the hook handle recorded by ApplyWindowHooks.
            Win32Helper.UnhookWindowsEvent(_windowHook);
        }

        /// <summary>
        /// Only the first activation is logged; IsActivated is never cleared in this class, so
        /// repeated activations return at once.
        /// </summary>
        public void OnExplorerActivate()
        {
            try
            {
                if (IsActivated)
                {
                    return;
                }

                IsActivated = true;
                Logger.Info("Explorer window activated");
            }
            catch (Exception e)
            {
                this.HandleWrapperException(e);
                Logger.Error("Error while activating explorer", e);
            }
        }

        /// <summary>
        /// Exceptions from unwiring are logged through the wrapper exception path and not rethrown.
        /// </summary>
        public void OnExplorerClose()
        {
            try
            {
                UnwireEvents();
                Logger.Info("Explorer window closed");
            }
            catch (Exception e)
            {
                this.HandleWrapperException(e);
                Logger.Error("Error while closing explorer", e);
            }
        }

        #region Network status event handling

        /// <summary>
        /// The handler runs through Safe.Invoke on the dispatcher given at construction, and its
        /// exceptions are logged, not rethrown.
        /// </summary>
        private void OnNetworkStatusChanged(object sender, NetworkStatusChangedEventArgs eventArgs)
        {
            Safe.Invoke(Dispatcher, () =>
            {
                try
                {
                    InvalidateExplorerNetworkStatusAffectedControls();

                    // Inline-reply buttons are refreshed only while a reply is open; the
                    // explorer's mail merge menu is refreshed on every status change.
                    if (ActiveInlineResponse != null)
                    {
                        InvalidateInlineResponseNetworkStatusAffectedControls();
                    }
                }
                catch (Exception e)
                {
                    this.HandleWrapperException(e);
                    Logger.Error("Error while handling network status event in explorer", e);
                }
            });
        }

        /// <summary>
        /// Each ribbon control is null-checked because the module may not have created it yet.
        /// </summary>
        private void InvalidateInlineResponseNetworkStatusAffectedControls()
        {
            if (ElviliaAddinModule.TrackInlineReplyToggleButton != null)
            {
                ElviliaAddinModule.TrackInlineReplyToggleButton.Invalidate();
            }

            if (ElviliaAddinModule.LogToSalesforceInlineReplyToggleButton != null)
            {
                ElviliaAddinModule.LogToSalesforceInlineReplyToggleButton.Invalidate();
            }

            if (ElviliaAddinModule.TrackedFileInlineReplyButton != null)
            {
                ElviliaAddinModule.TrackedFileInlineReplyButton.Invalidate();
            }
        }

        private void InvalidateExplorerNetworkStatusAffectedControls()
        {
            if (ElviliaAddinModule.MailMergeMenu != null)
            {
                ElviliaAddinModule.MailMergeMenu.Invalidate();
            }
        }

        #endregion

        #region Inline response handling

        /// <summary>
        /// Runs for inline responses opened in any explorer; the source must be an Outlook.Explorer
        /// and, compared by reference, the same one as Inner.
        /// </summary>
        private void OnInlineResponse(object sender, object item, object source)
        {
            try
            {
                var explorer = source as Outlook.Explorer;

                if (explorer == null)
                {
                    Logger.Warn("Inline response opened with non-explorer source");
                    return;
                }

                if (explorer != Inner)
                {
                    Logger.Info("Event not intended for this explorer wrapper -- should be handled by another one");
                    return;
                }

                // The reply item is read through a late-bound call on the explorer; if it comes
                // back null, the handler stops with a warning, and no ribbon state is created.
                ActiveInlineResponse = ((dynamic)source).ActiveInlineResponse;

                if (ActiveInlineResponse == null)
                {
                    Logger.Warn("Inline response opened with non-mail item");
                    return;
                }

                Logger.Info("Inline response opened");

                // The ribbon state is created before the controls are invalidated and tracking is
                // updated, because the toggle getters and UpdateTracking read it.
                InitializeInlineResponseRibbonState();
                InvalidateInlineResponseNetworkStatusAffectedControls();
                ActiveInlineResponseWrapper.UpdateTracking();

                // Invalidates the rest of the add-in UI after the inline-specific controls.
                ElviliaAddinModule.TryInvalidateUI();
            }
            catch (Exception e)
            {
                this.HandleWrapperException(e);
                Logger.Error("Error initializing inline reply", e);
            }
        }

        /// <summary>
        /// Mirrors OnInlineResponse: events from another explorer, or a close with no reply
        /// recorded, leave state unchanged.
        /// </summary>
        private void OnInlineResponseClose(object sender, object source)
        {
            try
            {
                var explorer = source as Outlook.Explorer;

                if (explorer == null)
                {
                    Logger.Warn("Inline response opened with non-explorer source");
                    return;
                }

                if (explorer != Inner)
                {
                    Logger.Info("Event not intended for this explorer wrapper -- should be handled by another one");
                    return;
                }

                if (ActiveInlineResponse == null)
                {
                    return;
                }

                // Remove the inline response mail item wrapper, but avoid removing non-inline composing
                // wrappers that use the same mail item.
                if (!InspectorWrapperManager.MailItemHasInspectorWrapper(ActiveInlineResponse))
                {
                    MailItemWrapperManager.RemoveWrapper(ActiveInlineResponse);
                }

                // Clearing the reply makes both toggle properties read false and ignore writes
                // until another reply opens.
                ActiveInlineResponse = null;
                Logger.Info("Inline response closed");
            }
            catch (Exception e)
            {
                this.HandleWrapperException(e);
                Logger.Error("Error while closing inline reply", e);
            }
        }

        /// <summary>
        /// Late-bound read of the explorer's inline Word editor; the as-cast yields null if the
        /// result is not a Word document.
        /// </summary>
        private Word.Document ActiveInlineResponseWordEditor
        {
            get { return ((dynamic)Inner).ActiveInlineResponseWordEditor as Word.Document; }
        }

        /// <summary>
        /// The state receives the current preferences, and any earlier reply's state object is
        /// replaced.
        /// </summary>
        private void InitializeInlineResponseRibbonState()
        {
            InlineResponseRibbonState = new MailComposeRibbonState
            {
                Preferences = SettingsManager.Preferences
            };
        }

        private void InsertTemplateInternal
        (
            Template template,
            Outlook.MailItem mailItem,
            Elvilia.Office.Wrappers.MailItemWrapper mailItemWrapper,
            Word.Document wordEditor
        )
        {
            // Non-HTML messages only get a message box; nothing is inserted, and the caller is not
            // told.
            if (mailItem.BodyFormat != Outlook.OlBodyFormat.olFormatHTML)
            {
                MessageBox.Show("You need to set your message format to HTML!", "Bad Message Format");
                return;
            }

            var userModel = SettingsManager.User;

            // The context calls EnableTracking to turn tracking on for whichever window holds the
            // mail item.
            var context = new InsertTemplateContext
            {
                MailItemWrapper = mailItemWrapper,
                Preferences = SettingsManager.Preferences,
                Template = template,
                TrackId = userModel.TrackId,
                EnableTracking = () =>
                {
                    // Reference comparison picks the target: the inline reply's toggle here,
                    // otherwise the toggle of the compose inspector wrapper found for this mail
                    // item.
                    if (mailItem == ActiveInlineResponse) IsTrackEmailToggleButtonPressed = true;
                    else InspectorWrapperManager.GetMailComposeInspectorWrapper(mailItem).IsTrackEmailToggleButtonPressed = true;
                }
            };

            context.Execute();

            Logger.Info("Mail item inserted template HTML with ID '{0}'", template.TemplateId);
        }

        /// <summary>
        /// Selection lookup is delegated to an extension on the explorer.
        /// </summary>
        public Outlook.MailItem GetSelectedMailItem()
        {
            return Inner.GetSelectedMailItem();
        }

        #endregion

        #region UI events

        /// <summary>
        /// Reads false when no reply is open, so InlineResponseRibbonState is only read once a
        /// reply has set it up.
        /// </summary>
        public bool IsTrackEmailToggleButtonPressed
        {
            get
            {
                return ActiveInlineResponse != null && InlineResponseRibbonState.IsTrackingChecked;
            }

            set
            {
                // Ignored when no inline reply is open; template insertion into a new compose window
                // turns on that window's toggle instead.
                if (ActiveInlineResponse == null)
                {
                    return;
                }

                // Order matters: the state changes first, then the button is invalidated so it
                // redraws from the new value, then tracking on the reply wrapper is recalculated.
                InlineResponseRibbonState.IsTrackingChecked = value;
                Logger.Info("Tracking toggle pressed state changed: {0}", value);

                if (ElviliaAddinModule.TrackInlineReplyToggleButton != null)
                {
                    ElviliaAddinModule.TrackInlineReplyToggleButton.Invalidate();
                }

                ActiveInlineResponseWrapper.UpdateTracking();
            }
        }

        /// <summary>
        /// Same rules as the tracking toggle: false without an open reply, and writes ignored then.
        /// </summary>
        public bool IsLogToSalesforceToggleButtonPressed
        {
            get
            {
                return ActiveInlineResponse != null && InlineResponseRibbonState.IsLogToSalesforceChecked;
            }

            set
            {
                if (ActiveInlineResponse == null)
                {
                    return;
                }

                // The state is updated before the button invalidation and the tracking update,
                // which both use the new value.
                InlineResponseRibbonState.IsLogToSalesforceChecked = value;
                Logger.Info("Log to salesforce toggle pressed state changed: {0}", value);

                if (ElviliaAddinModule.LogToSalesforceInlineReplyToggleButton != null)
                {
                    ElviliaAddinModule.LogToSalesforceInlineReplyToggleButton.Invalidate();
                }

                ActiveInlineResponseWrapper.UpdateTracking();
            }
        }

        public void OnTrackEmailToggleButtonClick(bool isPressed)
        {
            try
            {
                // The property setter does the work; errors are logged through the wrapper
                // exception path.
                IsTrackEmailToggleButtonPressed = isPressed;
            }
            catch (Exception e)
            {
                this.HandleWrapperException(e);
                Logger.Error("Error while clicking inline reply track toggle button", e);
            }
        }

        public void OnLogToSalesforceToggleButtonClick(bool isPressed)
        {
            try
            {
                // Two analytics events are logged before the state change; for example, pressing
                // the button logs UserActivatedInlineReplyLogToSalesforce and
                // UserLoggedToSalesforceFromInlineReply, and releasing it logs the deactivated and
                // didn't-log pair.
                BigBrother.Instance.LogEvent(isPressed ? Event.UserActivatedInlineReplyLogToSalesforce : Event.UserDeactivatedInlineReplyLogToSalesforce);
                BigBrother.Instance.LogEvent(isPressed ? Event.UserLoggedToSalesforceFromInlineReply : Event.UserDidntLogToSalesforceFromInlineReply);

                IsLogToSalesforceToggleButtonPressed = isPressed;
            }
            catch (Exception e)
            {
                this.HandleWrapperException(e);
                Logger.Error("Error while clicking inline reply log to Salesforce toggle button", e);
            }
        }

        /// <summary>
        /// With a reply open, the template goes straight into it; otherwise a new mail item is
        /// created and displayed, and the template goes into that compose window.
        /// </summary>
        public void InsertTemplate(Template template)
        {
                var mailItem = ActiveInlineResponse;

            if (mailItem == null)
            {
                // Creating and showing the new mail item is queued on the dispatcher, so
                // InsertTemplate returns before anything is inserted.
                Safe.BeginInvoke(Dispatcher, () =>
                {
                    mailItem = ElviliaAddinModule.OutlookApp.CreateItem(Outlook.OlItemType.olMailItem) as Outlook.MailItem;

                    // Display(false) opens the compose window without blocking this callback.
                    mailItem.Display(false);
                    
                    // The wrapper lookup and insertion are queued again instead of running right
                    // after Display, so they happen in a separate dispatcher callback after the
                    // window has been shown.
                    Safe.BeginInvoke(Dispatcher, () =>
                    {
                        var mailItemWrapper = MailItemWrapperManager.GetWrapper(mailItem, false);
                        var wordEditor = mailItemWrapper.WordEditor;

                        InsertTemplateInternal(template, mailItem, mailItemWrapper, wordEditor);
                    });
                });
            }
            else
            {
                var mailItemWrapper = ActiveInlineResponseWrapper;
                var wordEditor = ActiveInlineResponseWordEditor;

                InsertTemplateInternal(template, mailItem, mailItemWrapper, wordEditor);
            }
        }

        public void OnAttachTrackedFileButtonClick()
        {
            // The progress helper is given this wrapper's dispatcher before any progress window is
            // created below.
            ProgressWindowHelper.Dispatcher = Dispatcher;
            var userModel = SettingsManager.User;

            var context = new CreateTrackedAttachmentContext
            {
                ExplorerWrapper = this,
                MailItemWrapper = ActiveInlineResponseWrapper,
                TrackId = userModel.TrackId,
                CapabilitySet = userModel.CapabilitySet,
            };

            var dialog = new OpenFileDialog();
            var result = dialog.ShowDialog();
            // FileName is read before Dispose, and the file is only used when the dialog returned
            // OK; cancelling leaves the context unused.
            var fileName = dialog.FileName;
            dialog.Dispose();

            if (result == DialogResult.OK)
            {
                context.FileInfo = new FileInfo(fileName);

                // Presentations go through the options window only when the user's capability set
                // enables presentation tracking; every other file is attached directly behind a
                // progress window.
                if (userModel.CapabilitySet.IsPresentationTrackingEnabled() && context.IsPresentation())
                {
                    new PresentationOptionsWindow { CreateTrackedAttachmentContext = context }.ShowDialog();
                }
                else
                {
                    var progressWindowHelper = new ProgressWindowHelper { Message = "Attaching tracked file..." };

                    // ContinueWith runs whether the attach task succeeds, faults or is cancelled,
                    // so the progress helper is disposed in every case.
                    context.ExecuteAsync().ContinueWith(finished =>
                    {
                        progressWindowHelper.Dispose();
                    });

                    // The progress dialog is shown after the task starts, so the continuation may
                    // run while the dialog is still opening.
                    progressWindowHelper.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Builds the link context for the open inline reply and shows the link window modally.
        /// </summary>
        public void OnTrackedLinkButtonClick()
        {
            var userModel = SettingsManager.User;

            var context = new CreateTrackedLinkContext
            {
                TrackId = userModel.TrackId,
                MailItemWrapper = this.ActiveInlineResponseWrapper,
                ExplorerWrapper = this,
                Index = this.ActiveInlineResponseWordEditor.Hyperlinks.Count
            };

            var window = new TrackedLinkWindow(context);

            window.ShowDialog();
        }
        #endregion

        /// <summary>
        /// A null array is logged and ignored; any other array, even an empty one, goes to the
        /// availability context for the open inline reply.
        /// </summary>
        public void InsertAvailability(AppointmentModel[] availableTimes)
        {
            if (availableTimes == null)
            {
                Logger.Warn("InsertAvailability called with null availableTimes.");
                return;
            }

            var context = new InsertAvailabilityContext
            {
                MailItemWrapper = this.ActiveInlineResponseWrapper,
                AvailableTimes = availableTimes
            };

            context.Execute();
        }
    }
}
