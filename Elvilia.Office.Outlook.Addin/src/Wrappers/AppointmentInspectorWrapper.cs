/*
 * Wraps an Outlook appointment inspector to drive the calendar-sync toggle and template insertion
 * in the appointment ribbon. Initialize stores the typed AppointmentItem, wires events and seeds
 * the toggle from the item's wrapper in AppointmentItemWrapperManager; closing unwires the events
 * and removes that wrapper. IsCalendarSyncEnabled is the one flag behind the ribbon's pressed
 * state: changing it invalidates the toggle button and shows or hides the calendar sync form. A
 * meeting-status change to non-meeting forces the flag off, and the visibility getters read
 * SettingsManager's authentication, trial, Salesforce and policy flags.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Word;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.BigBrotherClient;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Office.Contexts;
using Elvilia.Office.Outlook.Addin.Presentation;
using Elvilia.Office.Wrappers;
using Application = Microsoft.Office.Interop.Outlook.Application;
using AppointmentItem = Microsoft.Office.Interop.Outlook.AppointmentItem;
using Event = Elvilia.BigBrotherClient.Event;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using OlFormRegionMode = Microsoft.Office.Interop.Outlook.OlFormRegionMode;
using OlFormRegionSize = Microsoft.Office.Interop.Outlook.OlFormRegionSize;
using OlMeetingStatus = Microsoft.Office.Interop.Outlook.OlMeetingStatus;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    [ExcludeFromCodeCoverage]
    public partial class AppointmentInspectorWrapper : InspectorWrapper
    {
        /// <summary>
        /// Starts false, so seeding it with false in InitializeRibbonState changes nothing and
        /// opens no form.
        /// </summary>
        private bool _isCalendarSyncEnabled;

        private SettingsManager SettingsManager { get; set; }

        /// <summary>
        /// Hides the base object-typed CurrentItem; it is null when the inspector's item is not an
        /// AppointmentItem.
        /// </summary>
        public new AppointmentItem CurrentItem { get; private set; }

        private AppointmentItemWrapperManager AppointmentItemWrapperManager { get; set; }

        public AppointmentInspectorWrapper(ElviliaAddinModule elviliaAddinModule, SettingsManager settingsManager, AppointmentItemWrapperManager appointmentItemWrapperManager)
            : base(elviliaAddinModule)
        {
            SettingsManager = settingsManager;
            AppointmentItemWrapperManager = appointmentItemWrapperManager;
        }

        public override void Initialize(Inspector inspector)
        {
            base.Initialize(inspector);

            // Set after base.Initialize and before InitializeRibbonState, which looks up the
            // wrapper by this item.
            CurrentItem = inspector.CurrentItem as AppointmentItem;
            WireEvents();
            InitializeRibbonState();
        }

        private void InitializeRibbonState()
        {
            var currentItemWrapper = AppointmentItemWrapperManager.GetWrapper(CurrentItem);
            // Goes through the setter, so a true value opens the calendar sync form as the
            // inspector opens.
            IsCalendarSyncEnabled = currentItemWrapper.IsCalendarSyncEnabled;
        }

        public override void OnInspectorClose()
        {
            try
            {
                UnwireEvents();

                // Drops the item's wrapper from the manager once the inspector closes.
                AppointmentItemWrapperManager.RemoveWrapper(CurrentItem);

                Logger.Info("Appointment inspector closed");
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while closing appointment inspector", e);
            }
            // Runs even when the cleanup above fails.
            base.OnInspectorClose();
        }

        private void OnCurrentItemPropertyChange(string name)
        {
            try
            {
                // Only MeetingStatus changes are handled; both ribbon elements are invalidated so
                // their visibility getters run again.
                if (name == "MeetingStatus")
                {
                    ElviliaAddinModule.AppointmentRibbonGroup.Invalidate();
                    ElviliaAddinModule.CalendarSyncToggleButton.Invalidate();

                    // Disable calendar sync if the appointment is no longer a meeting
                    if (CurrentItem.MeetingStatus == OlMeetingStatus.olNonMeeting)
                    {
                        // Turning a meeting into a plain appointment turns sync off through the
                        // setter, which hides the form; unlike an unpress of the button, this path
                        // does not call RemoveCalendarSync.
                        IsCalendarSyncEnabled = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.ToString());
            }
        }

        #region Ribbon Properties

        public bool IsAppointmentGroupVisible
        {
            get
            {
                // For example, an authenticated user whose trial has not lapsed sees the group on
                // a plain appointment only if the "meeting_templates" availability is present,
                // since the toggle is hidden there.
                return SettingsManager.IsUserAuthenticated
                       && !SettingsManager.IsUserTrialLapsed
                       && (IsCalendarSyncToggleButtonVisible
                           || SettingsManager.HasThisAvailability("meeting_templates"));
            }
        }

        public bool IsCalendarSyncToggleButtonVisible
        {
            get
            {
                // Requires Salesforce activation, the CRM-integration policy and an item that is a
                // meeting.
                return SettingsManager.IsSalesforceActivated
                       && SettingsManager.HasCrmIntegrationEnabledPolicy
                       && CurrentItem.MeetingStatus != OlMeetingStatus.olNonMeeting;
            }
        }

        #endregion Ribbon Properties

        #region Outlook Wrappers

        private Document CurrentItemWordEditor
        {
            // Null when the inspector's Word editor is not a Word Document.
            get { return Inner.WordEditor as Document; }
        }

        #endregion

        public void InsertTemplate(Template template)
        {
            // Delegates to InsertAppointmentTemplateContext with the item's wrapper; the log line
            // runs only if Execute returns without throwing.
            var context = new InsertAppointmentTemplateContext
            {
                AppointmentItemWrapper = CurrentItemWrapper,
                Template = template
            };
            context.Execute();

            Logger.Info(string.Format("Appointment item inserted template with ID '{0}'", template.TemplateId));
        }

        #region AppointmentItem Calendar Sync Edits

        /// <summary>
        /// Ribbon Calendar Sync button state
        /// </summary>
        public bool IsCalendarSyncEnabled
        {
            get { return _isCalendarSyncEnabled; }
            set
            {
                try
                {
                    // Only a real change does work. Going from false to true invalidates the
                    // button and shows the form, while setting true again does nothing. Failures
                    // go to HandleWrapperException and the log and are not rethrown.
                    if (_isCalendarSyncEnabled != value)
                    {
                        _isCalendarSyncEnabled = value;
                        ElviliaAddinModule.CalendarSyncToggleButton.Invalidate();

                        if (value)
                        {
                            ShowCalendarSyncTaskPane();
                        }
                        else
                        {
                            HideCalendarSyncTaskPane();
                        }
                    }
                }
                catch (Exception e)
                {
                    HandleWrapperException(e);
                    Logger.Error("Error while setting calendar sync enabled/disabled", e);
                }
            }
        }

        /// <summary>
        /// Ribbon Button "pressed" state for Calendar Sync Button
        /// </summary>
        public bool IsCalendarSyncToggleButtonPressed
        {
            // The pressed state is just another view of IsCalendarSyncEnabled, so reads and writes
            // go through the same setter.
            get { return IsCalendarSyncEnabled; }
            set { IsCalendarSyncEnabled = value; }
        }

        public void OnCalendarSyncToggleButtonClick(bool isPressed)
        {
            try
            {
                // Logs the on or off event and updates the flag; only an unpress also removes sync
                // from the item wrapper.
                BigBrother.Instance.LogEvent(isPressed ? Event.CalendarSyncButtonToggled : Event.CalendarSyncButtonToggledOff);
                IsCalendarSyncToggleButtonPressed = isPressed;
                if (!isPressed)
                {
                    CurrentItemWrapper.RemoveCalendarSync();
                }
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while toggling calendar sync button", e);
            }
        }

        private void ShowCalendarSyncTaskPane()
        {
            // GetCurrentForm can return null, in which case nothing is shown.
            var calendarSyncForm = ElviliaAddinModule.CalendarSyncItem.GetCurrentForm();
            if (calendarSyncForm != null)
                calendarSyncForm.Show();
        }

        private void HideCalendarSyncTaskPane()
        {
            var calendarSyncForm = ElviliaAddinModule.CalendarSyncItem.GetCurrentForm();
            // Hides the form only if it exists and is visible.
            if (calendarSyncForm != null && calendarSyncForm.Visible)
                calendarSyncForm.Hide();
        }
        #endregion AppointmentItem Calendar Sync Edits
    }
}
