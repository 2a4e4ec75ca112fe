/*
 * Handles ribbon button clicks, ribbon state queries and the send event for Outlook mail and
 * meeting items. Click handlers take the Explorer or Inspector from the control context and pass
 * the action to the matching wrapper from ExplorerWrapperManager or InspectorWrapperManager.
 * PropertyChanging handlers answer the ribbon's visibility, enabled, label and checked queries
 * from SettingsManager or those wrappers, and return without an answer until _addinInitialized is
 * set. The message-format commands ask for confirmation before leaving HTML, and after a switch to
 * HTML they poll with a DispatcherTimer until tracking elements are in the body. OnItemSend sends
 * mail and meeting items through login, offline-warning, tracking-repair and calendar-sync steps,
 * and can cancel a mail send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Ninject;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Net;
using Elvilia.Office;
using Elvilia.Office.Contexts;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Outlook.Addin.Properties;
using Elvilia.Office.Presentation;
using Elvilia.Office.Wrappers;
using Elvilia.Presentation;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public partial class ElviliaAddinModule : ADXAddinModule
    {
        /// <summary>
        /// The same button serves the main window and compose windows: an Explorer context goes to
        /// its explorer wrapper, and any other context is cast to Inspector with as, so a context
        /// of another type reaches the inspector manager as null.
        /// </summary>
        private void TrackedLinkButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                var context = control.Context;

                if (context is Outlook.Explorer)
                {
                    ExplorerWrapperManager.GetExplorerWrapper(context as Outlook.Explorer)
                                          .OnTrackedLinkButtonClick();
                }
                else
                {
                    InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Outlook.Inspector)
                                           .OnTrackedLinkButtonClick();
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, so a failing click does not reach
                // Outlook's ribbon callback.
                Logger.Error("Tracked File Click Exception", exception);
            }
        }

        /// <summary>
        /// The ribbon calls this when it needs a control property. Before initialization it returns
        /// without setting e.Value, because the settings and wrappers it reads may not be ready
        /// yet.
        /// </summary>
        private void TrackedLinkButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case ADXRibbonControlPropertyType.Visible:
                        // Visible follows the link-tracking setting, and Enabled follows
                        // IsOnlineAndBodyFormatHtml for the window in e.Context. Other property
                        // types are left as the ribbon had them.
                        e.Value = SettingsManager.IsLinkTrackingEnabled;
                        break;
                    case ADXRibbonControlPropertyType.Enabled:
                        e.Value = IsOnlineAndBodyFormatHtml(e.Context);
                        break;
                }
            }
            catch (Exception exception)
            {
                // State queries log at Warn level, while failed clicks log at Error.
                Logger.Warn("Tracked Link Property Changing Exception", exception);
            }
        }

        private void InsertAvailabilityButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            Logger.Info("Insert Availability button clicked");
            try
            {
                // The availability window is resolved from the Ninject kernel, and its insert
                // event is subscribed before ShowDialog. This way times chosen while the dialog is
                // open reach the wrapper of the window that opened it.
                var availabilityWindow = Kernel.Get<InsertAvailabilityWindow>();
                var context = control.Context;

                if (context is Outlook.Explorer)
                {
                    // The lambda captures context, so the times are inserted into the explorer
                    // that was clicked, not whatever window is active later.
                    availabilityWindow.AvailabilityInsert += 
                        Safe.Wrap<AvailabilityInsertEventArgs>((s, args) => ExplorerWrapperManager.GetExplorerWrapper(context as Outlook.Explorer).InsertAvailability(args.AvailableTimes));
                    
                    // The Origin detail tells the logged event apart: "Launchpad" for the main
                    // window, "Compose_Window" for an inspector.
                    BigBrother.LogEvent(Event.InsertAvailWindowShareBtnClicked,
                        new Dictionary<string, object>
                        {
                            {EventCommonDetails.Origin.ToString(), "Launchpad"}
                        });
                }
                else
                {
                    availabilityWindow.AvailabilityInsert += 
                        Safe.Wrap<AvailabilityInsertEventArgs>((s, args) => InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Outlook.Inspector).InsertAvailability(args.AvailableTimes));
                    
                    BigBrother.LogEvent(Event.InsertAvailWindowShareBtnClicked,
                        new Dictionary<string, object>
                        {
                            {EventCommonDetails.Origin.ToString(), "Compose_Window"}
                        });
                }

                // OutlookWin32Window gives the handle of the clicked window, which is passed as
                // the dialog's owner.
                availabilityWindow.ShowDialog(new OutlookWin32Window(context).Handle);
            }
            catch (Exception exception)
            {
                Logger.Error("Insert Availability Click Exception", exception);
            }
        }
        
        private void InsertAvailabilityButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case ADXRibbonControlPropertyType.Visible:
                        e.Value = SettingsManager.IsInsertAvailabilityEnabled;
                        break;
                    case ADXRibbonControlPropertyType.Enabled:
                        e.Value = IsOnlineAndBodyFormatHtml(e.Context);
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Insert Availability Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// This button is only expected in read inspectors, so the context is always resolved
        /// through GetMailReadInspectorWrapper.
        /// </summary>
        private void LogToSalesforceReadButton_OnClick(object sender, IRibbonControl control, bool isPressed)
        {
            Logger.Info("Log to Salesforce button clicked");
            try
            {
                // The click is logged to BigBrother before the wrapper call, so it is recorded
                // even if that call throws.
                BigBrother.LogEvent(Event.SalesforceSyncClicked);

                InspectorWrapperManager
                    .GetMailReadInspectorWrapper(control.Context as Outlook.Inspector)
                    .OnLogToSalesforceButtonClick();
            }
            catch (Exception exception)
            {
                Logger.Error("Log to Salesforce Click Exception", exception);
            }
        }

        private void LogToSalesforceReadButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case ADXRibbonControlPropertyType.Visible:
                        // Visible only when all four settings agree. For example, an authenticated
                        // user whose trial has lapsed gets false and the button is hidden. Only
                        // Visible is answered here.
                        e.Value = SettingsManager.IsUserAuthenticated &&
                                  !SettingsManager.IsUserTrialLapsed &&
                                  SettingsManager.IsSalesforceActivated &&
                                  SettingsManager.HasCrmIntegrationEnabledPolicy;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Log to Salesforce Property Changing Exception", exception);
            }
        }

        private void AppointmentRibbonGroup_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case ADXRibbonControlPropertyType.Label:
                        // The group label comes from GetGroupLabel. Visibility is decided per
                        // appointment inspector by its wrapper, so two open appointments can show
                        // the group differently.
                        e.Value = GetGroupLabel();
                        break;
                    case ADXRibbonControlPropertyType.Visible:
                        e.Value = InspectorWrapperManager
                            .GetAppointmentInspectorWrapper(e.Context as Outlook.Inspector)
                            .IsAppointmentGroupVisible;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Appointment Property Changing Exception", exception);
            }
        }

        private void CalendarSyncToggleButton_OnClick(object sender, IRibbonControl control, bool isPressed)
        {
            Logger.Info("Sync appointment toggle button clicked, isPressed = {0}", isPressed);
            try
            {
                // isPressed is the toggle's new state, passed to the wrapper unchanged.
                InspectorWrapperManager.GetAppointmentInspectorWrapper(control.Context as Outlook.Inspector)
                    .OnCalendarSyncToggleButtonClick(isPressed);
            }
            catch (Exception exception)
            {
                Logger.Error("Calendar Sync Click Exception", exception);
            }
        }

        private void CalendarSyncToggleButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case ADXRibbonControlPropertyType.Visible:
                        // Visible and Checked both read the same appointment wrapper, so once the
                        // ribbon asks again after a click, the checked state shows what
                        // OnCalendarSyncToggleButtonClick stored.
                        e.Value = InspectorWrapperManager.GetAppointmentInspectorWrapper(e.Context as Outlook.Inspector)
                                                         .IsCalendarSyncToggleButtonVisible;
                        break;
                    case ADXRibbonControlPropertyType.Checked:
                        e.Value = InspectorWrapperManager.GetAppointmentInspectorWrapper(e.Context as Outlook.Inspector)
                                                         .IsCalendarSyncToggleButtonPressed;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Calendar Sync Property Changing", exception);
            }
        }

        private void AppointmentTemplatesButton_OnClick(object sender, IRibbonControl control, bool isPressed)
        {
            try
            {
                // Templates are loaded with force false before the shared ActiveTemplatesWindow is
                // shown, so the dialog has a list to offer.
                LoadTemplates(force: false);

                var context = control.Context;
                const string origin = "Meetings_Compose_Window";
                // Each insert goes into the appointment inspector captured at click time and is
                // then logged with the meetings compose origin and the view the template came
                // from.
                ActiveTemplatesWindow.TemplateInsert += 
                    Safe.Wrap<TemplateInsertEventArgs>((s, args) =>
                    {
                        InspectorWrapperManager.GetAppointmentInspectorWrapper(context as Outlook.Inspector).InsertTemplate(args.Template);
                        LogTemplatesInsertedEvent(origin, args.View);
                    });

                LogTemplatesOpenedEvent(origin);

                // The dialog is activated and owned by the clicked inspector's window handle.
                ActiveTemplatesWindow.ShowDialog(activate: true, owner: new OutlookWin32Window(context).Handle);
            }
            catch (Exception exception)
            {
                Logger.Error("Templates Click Exception", exception);
            }
        }

        /// <summary>
        /// Runs when the user chooses HTML format. Nothing happens if the mail is already HTML;
        /// otherwise the compose controls are invalidated first so their enabled state is asked for
        /// again.
        /// </summary>
        private void MessageFormatHTMLCommand_OnAction(object sender, IRibbonControl control, 
            bool isPressed, ADXCancelEventArgs e)
        {
            try
            {
                var mailItem = GetCurrentMailItem(control.Context);

                if (mailItem.BodyFormat != OlBodyFormat.olFormatHTML)
                {
                    Logger.Info("Mail item message format changing to HTML");
                    OnMessageFormatChanging();

                    // Add tracking elements manually in the case the inspector doesn't get opened after
                    // switching to HTML
                    var mailItemWrapper = MailItemWrapperManager.GetWrapper(mailItem, resetTrackKey: false);

                    // Polling starts only when the body has no tracking elements yet; if they are
                    // already present, the existing tracking is kept as is.
                    if (!mailItemWrapper.ContainsTrackingElements())
                    {
                        // Both locals are captured by the tick lambda and persist across ticks of
                        // this one timer, so each format switch has its own counter and flag.
                        var tries = 0;
                        var isBodyFormatChanged = false;

                        // Each tick takes one of three paths. Past ten tries, about five seconds
                        // at 500 ms, the ribbon controls are invalidated. Once the body was
                        // tracked by hand and tracking elements are present, compose tracking is
                        // initialized. While elements are still absent, tracking is added by hand
                        // and isBodyFormatChanged is set. The first two end the polling. A tick that
                        // fails (an inline reply has no compose window) is logged, not thrown on
                        // the UI thread.
                        EventHandler tickEventHandler = Safe.Wrap((timer, args) =>
                        {
                            // tries is incremented before the limit check, so ticks 1 to 10 take
                            // the other paths and tick 11 (tries = 11, about 5.5 s after start) is
                            // the first to give up.
                            tries++;

                            // After 10 tries, assume it's a body change.
                            if (tries > 10)
                            {
                                Logger.Warn("No tracking elements added manually");

                                // "Detect" a changed body after a certain amount of tries to detect.
                                OnMessageFormatChanging();
                                ((DispatcherTimer)timer).Stop();
                            }
                            // Only detect new tracking elements if a body update already happened
                            else if (isBodyFormatChanged && mailItemWrapper.ContainsTrackingElements())
                            {
                                // Reached only on a tick after a manual add. For example, tick 1
                                // finds no elements, adds them and sets the flag; tick 2 finds
                                // them and initializes compose tracking here.
                                var composeInspectorWrapper =
                                    InspectorWrapperManager.GetMailComposeInspectorWrapper(mailItem);
                                composeInspectorWrapper.InitializeTracking();
                                ((DispatcherTimer)timer).Stop();
                            }
                            // The tracking element has not been initialized, run the tracking function manually
                            else if (!mailItemWrapper.ContainsTrackingElements())
                            {
                                var composeInspectorWrapper =
                                    InspectorWrapperManager.GetMailComposeInspectorWrapper(mailItem);
                                // The mail wrapper's tracking is initialized before the compose
                                // wrapper adds tracking to the body. If the elements never appear,
                                // this path repeats on every tick until the limit.
                                mailItemWrapper.InitializeTracking();
                                composeInspectorWrapper.AddTracking();
                                isBodyFormatChanged = true;
                                Logger.Info("Manually updated mail item body with tracking elements");
                            }
                        });

                        // Polls every 500 ms on the dispatcher from the kernel, until the tick
                        // handler stops the timer (its sender) once compose tracking is
                        // initialized or after the tenth try.
                        var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, 
                            tickEventHandler, Kernel.Get<Dispatcher>());

                        // The local timer goes out of scope, but a started DispatcherTimer stays
                        // referenced by its dispatcher until one of the tick paths stops it.
                        timer.Start();
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Message Format Command Exception", exception);
            }
        }

        /// <summary>
        /// Runs when the user chooses plain text. Only a switch away from HTML prompts; setting
        /// e.Cancel stops Outlook's built-in command, so the body stays HTML.
        /// </summary>
        private void MessageFormatPlainTextCommand_OnAction(object sender, IRibbonControl control, 
            bool isPressed, ADXCancelEventArgs e)
        {
            try
            {
                var mailItem = GetCurrentMailItem(control.Context);

                if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
                {
                    Logger.Info("Mail item message format changing to Plain Text");
                    if (!ConfirmMessageFormatChange())
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Message Format Command Exception", exception);
            }
        }

        /// <summary>
        /// Same check as the plain-text command: leaving HTML needs confirmation, and a No answer
        /// cancels the format change.
        /// </summary>
        private void MessageFormatRichTextCommand_OnAction(object sender, IRibbonControl control,
        bool isPressed, ADXCancelEventArgs e)
        {
            try
            {
                var mailItem = GetCurrentMailItem(control.Context);

                if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
                {
                    Logger.Info("Mail item message format changing to Plain Text");
                    if (!ConfirmMessageFormatChange())
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Message Format Command Exception", exception);
            }
        }

        /// <summary>
        /// Invalidating the three compose controls makes the ribbon ask for their properties again,
        /// so they reflect the new body format. Used after a confirmed change and on the polling
        /// timeout.
        /// </summary>
        private void OnMessageFormatChanging()
        {
            TrackToggleButton.Invalidate();
            LogToSalesforceComposerToggleButton.Invalidate();
            TrackedFileButton.Invalidate();
        }

        /// <summary>
        /// Returns true only for Yes; the controls are invalidated only in that case. Any other
        /// result returns false, and the callers use false to cancel the command.
        /// </summary>
        private bool ConfirmMessageFormatChange()
        {
            var message = "Some Elvilia features are only available in HTML formatted "
                          + "messages, and will be disabled." + Environment.NewLine
                          + Environment.NewLine + "Are you sure you want to continue?";

            var result = MessageBox.Show(message, "Elvilia",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                OnMessageFormatChanging();
            }
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// e.Cancel is only set for mail items. Logged-out or lapsed users, items of other types,
        /// meeting items and exceptions all leave it unset, so the send goes ahead.
        /// </summary>
        private void OnItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            try
            {

                // Don't do anything if the user is not logged in or on trial
                if (!SettingsManager.IsUserAuthenticated || SettingsManager.IsUserTrialLapsed)
                {
                    return;
                }

                // Mail is tested before meeting items; an item that is neither falls through
                // without action.
                var mailItem = e.Item as Outlook.MailItem;
                if (mailItem != null)
                {
                    e.Cancel = OnMailItemSend(mailItem);
                    return;
                }

                var meetingItem = e.Item as Outlook.MeetingItem;
                if (meetingItem != null)
                {
                    OnMeetingItemSend(meetingItem);
                    return;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Post Item Send Exception", exception);
            }
        }

        /// <summary>
        /// Returns true to cancel Outlook's send. That happens when the user declines the offline
        /// warning, or when a non-inline HTML mail is flagged for the wrapper to close and send.
        /// Mail without a wrapper returns false at once.
        /// </summary>
        private bool OnMailItemSend(Outlook.MailItem mailItem)
        {
            bool shouldCancel = false;

            if (!MailItemWrapperManager.HasWrapper(mailItem))
            {
                return shouldCancel;
            }
            
            // Measure.Time takes a lambda, so shouldCancel is a captured local. The early return
            // inside it exits only the lambda, skipping the tracking checks and the event log, and
            // the outer return still passes the value on.
            Measure.Time(() =>
            {
                var mailItemWrapper = MailItemWrapperManager.GetWrapper(mailItem, resetTrackKey: false);
                var flags = mailItemWrapper.FeatureFlags;

                // Removes old tracking if the message has been sent before
                mailItemWrapper.RemoveOldTracking();

                // Present confirmation context to decide if email should be sent.
                var offlineContext = new WarnEmailingOfflineContext()
                {
                    OfflineEmailWindow = new Lazy<IOfflineEmailWindow>(() => new OfflineEmailWindow()),
                    LocalPreferences = SettingsManager.Preferences,
                    ActiveWindow = OutlookApp.ActiveWindow(),
                    NetworkStatusManager = Kernel.Get<INetworkStatusManager>()
                };
                // Execute decides whether to show the offline window. The send is cancelled only
                // if the window was shown and the user did not choose to send anyway.
                offlineContext.Execute();

                if (offlineContext.WasDisplayed && !offlineContext.ShouldSendAnyway)
                {
                    shouldCancel = true;
                    return;
                }

                // This check ensures the email feature flag set belongs to a tracked email item
                if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
                {
                    //this is done to check if current flags set in html body
                    //belongs to tracked email message or not. This check avoids
                    //receiving the previous tracked email message sent
                    string key = mailItemWrapper.TrackKey;
                    // The markers are matched against this wrapper's TrackKey, so elements left in
                    // the body from an earlier tracked message under another key do not count.
                    var body = mailItem.HTMLBody;
                    
                    bool hasFlagsElement = body.ContainsFeatureFlagsElement(key);
                    bool hasTrackingElements = body.ContainsTrackingElements(key);

                    // The flags element must match. Tracking elements are needed only when open
                    // tracking is on. For example, open tracking on, flags element found and
                    // tracking elements missing gives false, so an active flag set leads to a
                    // repair.
                    var hasValidTracking = (hasFlagsElement && (flags.IsOpenTrackingActive ? hasTrackingElements : true));
                        
                    if (flags.AreAnyActive() && !hasValidTracking)
                    {
                        RepairTrackedMailItem(mailItemWrapper);
                    }
                    // Every HTML mail reaches this decision, whether or not any flags are active.
                    // Non-HTML mail skips it and shouldCancel stays false.
                    shouldCancel = OnTrackedMailItemSendTriggered(mailItemWrapper);
                    Logger.Info("Mail item send triggered, feature flags = {0}", flags);
                }

                // Logged for each wrapped mail that was not stopped by the offline check, in any
                // body format. WasReply is a case-sensitive "RE:" prefix test, false for a null
                // subject; UsedMultipleTemplates needs more than one template ID.
                BigBrother.LogEvent(Event.MessageTracked, new Dictionary<string, object>
                        {
                            {"UsedTracking", flags.IsOpenTrackingActive},
                            {"UsedBccToCrm", flags.IsBccToCrmEnabled},
                            {"UsedSalesforceSync", flags.IsAutoUpdateCrmActive},
                            {"UsedLinkTracking", flags.IsLinkTrackingActive},
                            {"UsedTemplate", flags.IsCreatedWithTemplate},
                            {"UsedMultipleTemplates", mailItemWrapper.TemplateIds.Count() > 1},
                            {"UsedAttachmentTracking", flags.IsAttachmentTrackingActive},
                            {"BodyFormat", mailItem.GetBodyFormatString()},
                            {"WasReply", mailItem.Subject != null && mailItem.Subject.StartsWith("RE:")},
                            {"AttachmentsCount", mailItem.Attachments.Count},
                            {"ReadReceiptRequested", mailItem.ReadReceiptRequested},
                            {"OutlookFlaggedForFollowUp", mailItem.ReminderSet},
                            {"DeferredDeliveryTimeSet", mailItem.IsDeferredDeliveryTimeSet()}
                        });
            }, 
            "OnMailItemSend");

            return shouldCancel;
        }

        private void RepairTrackedMailItem(MailItemWrapper mailItemWrapper)
        {
            // Throws ArgumentNullException on a null wrapper; otherwise UpdateTracking rewrites
            // the tracking on the item.
            if (mailItemWrapper == null) throw new ArgumentNullException("mailItemWrapper");

            Logger.Warn("Mail item needs repairing");
            mailItemWrapper.UpdateTracking();
        }

        private bool OnTrackedMailItemSendTriggered(MailItemWrapper mailItemWrapper)
        {
            var closedWindowToSend = false;

            // Null check comes after the local is set but before any use, so a null wrapper throws
            // ArgumentNullException.
            if (mailItemWrapper == null) throw new ArgumentNullException("mailItemWrapper");

            // A mail in its own window is flagged with ShouldCloseAndSend and the method returns
            // true, so Outlook's current send is cancelled. An inline response is transformed now
            // and returns false, so Outlook sends it normally.
            if (!mailItemWrapper.IsInlineResponse)
            {
                closedWindowToSend = true;
                mailItemWrapper.ShouldCloseAndSend = true;
            }
            else
            {
                // Inline replies have to be transformed beforehand to avoid duplicate
                // quoted text being sent.
                Measure.Time(mailItemWrapper.TransformTrackedMail, "Inline reply " +
                    "TransformTrackedMail");
            }

            return closedWindowToSend;
        }

        private void OnMeetingItemSend(Outlook.MeetingItem meetingItem)
        {
            // Get the AppointmentItem from the MeetingItem
            var appointmentItem = meetingItem.GetAssociatedAppointment(false);

            // This MeetingItem might not have an associated AppointmentItem.
            // If not, then the hook isn't available from its Inspector.
            if (appointmentItem == null || appointmentItem.MeetingStatus != Outlook.OlMeetingStatus.olMeeting)
            {
                // This is not a new meeting invite. Do nothing. Earlier check in OnItemSend makes sure
                // we don't even get here unless this is a meeting request. This check catches
                // responses to meetings including declines.
                return;
            }

            // Only appointments that already have a wrapper take part; others are sent without
            // changes.
            if (!AppointmentItemWrapperManager.HasWrapper(appointmentItem))
            {
                return;
            }

            Measure.Time(() =>
            {
                var appointmentItemWrapper = AppointmentItemWrapperManager.GetWrapper(appointmentItem);

                // The sync recipient is added only when calendar sync is on for this appointment.
                // Meeting sends are never cancelled here.
                if (appointmentItemWrapper.IsCalendarSyncEnabled)
                {
                    // Add the sync recipient and modify the meetingItem to send the appropriate
                    // flags in the body of the message.
                    var context =
                        new AddCalendarSyncRecipientContext
                        {
                            MeetingItem = meetingItem,
                            AppointmentItemWrapper = appointmentItemWrapper
                        };
                    context.Execute();
                }
            }, "OnMeetingItemSend");
        }

        /// <summary>
        /// The designer components are disposed only when disposing is true; base disposal runs in
        /// both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
