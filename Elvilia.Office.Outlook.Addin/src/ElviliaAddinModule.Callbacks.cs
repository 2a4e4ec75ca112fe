/*
 * Handles the add-in's Outlook ribbon callbacks. Click handlers open web pages, dialogs, mail
 * drafts or sidebar panels, and PropertyChanging handlers decide, control by control, whether a
 * button is visible, enabled or checked and what screentip it shows. Click handlers usually record
 * a usage event through BigBrother first. They then either build a URL from UrlConfig, mostly with
 * the user's OAuth access token, or route the action to the explorer or inspector wrapper that
 * matches control.Context. PropertyChanging handlers read their answers from SettingsManager and
 * do nothing until _addinInitialized is set. Each handler wraps its work in a try block and only
 * logs failures, so exceptions never escape to the ribbon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using NLog;
using Ninject;
using Elvilia.BigBrotherClient;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Data.Models.MailMerge;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Diagnostics;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Office.Outlook.Addin.Builders;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Outlook.Addin.Presentation;
using Elvilia.Office.Properties;
using Elvilia.Office.Presentation.Preferences;
using Elvilia.Presentation;
using Elvilia.Services;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using MessageBox = System.Windows.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Resources = Elvilia.Office.Properties.Resources;
using Task = System.Threading.Tasks.Task;
using Window = System.Windows.Window;

namespace Elvilia.Office.Outlook.Addin
{
    public partial class ElviliaAddinModule : AddinExpress.MSO.ADXAddinModule
    {
        #region Callbacks

        /// <summary>
        /// handle click of the account link ribbon
        /// button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void MyAccountButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            // BigBrother.LogEvent runs before the URL is built, so the event is recorded even if
            // building the URL or starting the browser fails afterwards; any such failure lands in
            // the catch below and is only logged.
            try
            {
                BigBrother.LogEvent(Event.MyAccount);

                // GatewayUrl combines the current OAuth access token with the account page
                // address; if SettingsManager.User or its OAuth object is null, the resulting
                // NullReferenceException is caught and logged and no page opens.
                var url = UrlConfig.GatewayUrl(SettingsManager.User.OAuth.AccessToken, UrlConfig.AccountUrl);
                // Process.Start with a URL string hands it to the shell, which opens it in the
                // user's default browser; the handler neither waits for nor keeps that process.
                Process.Start(url);
            }
            catch (Exception e)
            {
                Logger.Error("Account Click Exception", e);
            }
        }

        /// <summary>
        /// handle click of the My Reports link ribbon
        /// button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void MyReportsButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                BigBrother.LogEvent(Event.MyReports);

                // Same pattern as the account button: the access token and the tracking reports
                // address are merged by GatewayUrl into the single URL that gets opened.
                var url = UrlConfig.GatewayUrl(SettingsManager.User.OAuth.AccessToken, UrlConfig.TrackingReportsUrl);
                Process.Start(url);
            }
            catch (Exception e)
            {
                Logger.Error("My Reports Click Exception", e);
            }
        }

        /// <summary>
        /// handle click of the preferences ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="pressed"></param>
        private void PreferencesButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            try
            {
                BigBrother.LogEvent(Event.PreferencesOpen);
                // The view model is resolved from the Ninject kernel, so the container supplies
                // its dependencies instead of this handler building them.
                var model = Kernel.Get<PreferencesViewModel>();
                var preferencesView = new PreferencesWindow
                                          {
                                              DataContext = model
                                          };
                // ShowDialog is modal, so this handler does not return until the preferences
                // window is closed.
                preferencesView.ShowDialog();
            }
            catch (Exception e)
            {
                Logger.Error("Preferences Click Exception", e);
            }
        }

        /// <summary>
        /// Opens the account completion window of the onboarding flow after logging the Get Started
        /// event.
        /// </summary>
        private void GetStartedButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            try
            {
                BigBrother.LogEvent(Event.GetStartedClicked);

                // Resolving the builder and showing the window both happen inside the delegate
                // passed to Invoke rather than directly in the click handler.
                Invoke(() =>
                {
                    var onboardingWindowBuilder = Kernel.Get<OnboardingWindowBuilder>();

                    onboardingWindowBuilder.ShowAccountCompletionWindow();
                });
            }
            catch (Exception e)
            {
                Logger.Error("Get Started Click Exception", e);
            }
        }

        /// <summary>
        /// Answers the ribbon's property queries for the Get Started button; only Visible is
        /// handled, and any other property keeps the value already in e.Value.
        /// </summary>
        private void GetStartedButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            // Before initialization has finished, SettingsManager is not consulted at all and the
            // ribbon keeps whatever value it proposed.
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // All three must hold; for example, an authenticated user whose trial has
                        // lapsed fails the second test, and short-circuiting skips the policy
                        // check, giving false.
                        e.Value = SettingsManager.IsUserAuthenticated
                            && !SettingsManager.IsUserTrialLapsed
                            && SettingsManager.HasMailTrackingEnabledPolicy;
                        break;
                }
            }
            catch (Exception exception)
            {
                // Visibility failures are logged as warnings, whereas the click handlers log
                // errors.
                Logger.Warn("Get Started Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// handle get C2C in SFDC button button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="pressed"></param>
        private void GetClickToCallInSalesforceButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control,
            bool pressed)
        {
            try
            {
                // The event is logged first, so it is recorded even if opening the page then
                // fails.
                BigBrother.LogEvent(Event.GetClickToCallInSalesforceClicked);

                // Unlike the account and reports pages, this URL comes straight from UrlConfig and
                // carries no access token.
                Process.Start(UrlConfig.GetClickToCallInSalesforceUrl);
            }
            catch (Exception e)
            {
                Logger.Error("Get C2C in SFDC Click Exception", e);
            }
        }

        /// <summary>
        /// Visibility for the click-to-call button, the most restrictive rule in this file.
        /// </summary>
        private void GetClickToCallInSalesforceButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Six conditions must all be true, the last being the
                        // "c2c_in_sfdc_for_outlook" availability; for example, a user with
                        // IsSalesforceActivated true but IsMicrosoftGraphAuthenticated false never
                        // sees the button, whatever the policy and availability say.
                        e.Value = SettingsManager.IsUserAuthenticated
                                  && !SettingsManager.IsUserTrialLapsed
                                  && SettingsManager.IsMicrosoftGraphAuthenticated
                                  && SettingsManager.IsSalesforceActivated
                                  && SettingsManager.HasShowSalesforceClickToCallEnabledPolicy
                                  && SettingsManager.HasThisAvailability("c2c_in_sfdc_for_outlook");
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Get C2C in SFDC Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// handle click of the invite colleagues ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void InviteColleaguesButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                BigBrother.LogEvent(Event.Referral);

                // Built like the other gateway links: the OAuth access token plus
                // UrlConfig.ReferralUrl.
                var url = UrlConfig.GatewayUrl(SettingsManager.User.OAuth.AccessToken, UrlConfig.ReferralUrl);
                Process.Start(url);
            }
            catch (Exception e)
            {
                Logger.Error("Invite Colleagues Click Exception", e);
            }
        }

        /// <summary>
        /// handle click of the help ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void HelpButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                BigBrother.LogEvent(Event.Help);
                
                // The help page skips GatewayUrl, so it opens even when no user or token is
                // present.
                Process.Start(UrlConfig.HelpUrl);
            }
            catch (Exception e)
            {
                Logger.Error("Help Click Exception", e);
            }
        }

        /// <summary>
        /// handle click of the logout ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void LogoutButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // The prompt text is the LogoutPromptFormat resource with the user's email
                // substituted into its format placeholder.
                var message = string.Format(Resources.LogoutPromptFormat, SettingsManager.User.Email);
                var result = MessageBox.Show(message, "Elvilia", MessageBoxButton.OKCancel);

                // Only an explicit OK logs out; Cancel, or closing the box (which MessageBox
                // reports as Cancel), leaves the session as it is.
                if (result == MessageBoxResult.OK)
                {
                    Logout();
                }

            }
            catch (Exception e)
            {
                Logger.Error("Logout Click Exception", e);
            }
        }

        /// <summary>
        /// Visibility of the logout button meant for lapsed trials.
        /// </summary>
        private void LapsedLogoutButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Only IsUserTrialLapsed is tested, so this button appears exactly when
                        // the trial has lapsed, which is the state in which several other buttons
                        // here are hidden.
                        e.Value = SettingsManager.IsUserTrialLapsed;
                        break;
                }
            }
            catch (Exception exception)
            {
                // This handler logs at error level, while the neighbouring visibility handlers use
                // warnings.
                Logger.Error("Lapsed Logout Button Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// handle click of the feedback ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void FeedbackButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // CreateItem returns a plain object; the as cast yields null instead of throwing
                // when the item is not a MailItem, and the next check turns that case into an
                // exception.
                var mailItem = OutlookApp.CreateItem(OlItemType.olMailItem)
                    as MailItem;

                if (mailItem == null)
                {
                    // Throwing here sends control to the catch below, so the failure is logged and
                    // no draft appears.
                    throw new InvalidOperationException("Could not create feedback mail item.");
                }

                mailItem.Recipients.Add("outlook-feedback@vendor.example");
                mailItem.Subject = "Feedback about Elvilia for Outlook";
                mailItem.Body = Resources.FeedbackEmailBody;

                // A log-collection context is taken from the kernel and configured before it is
                // asked for files.
                var uploadLogsContext = Kernel.Get<UploadLogsContext>();
                // This is set before GetLogFilesToUpload is called, so that call already sees the
                // request to include Windows event logs.
                uploadLogsContext.IncludeWindowsEventLogs = true;
                
                // Where and Select are deferred, so file existence is checked only when
                // AttachFilesAsZip enumerates the sequence; listed files that are missing by then
                // are dropped instead of breaking the attachment.
                var files = uploadLogsContext.GetLogFilesToUpload()
                                .Where(f => f.Exists)
                                .Select(f => f.FullName);

                mailItem.AttachFilesAsZip(files);
                
                // Display(false) opens the draft non-modally; the user reviews and sends it, and
                // nothing is sent by this handler.
                mailItem.Display(false);
            }
            catch (Exception e)
            {
                Logger.Error("Feedback Click Exception", e);
            }
        }

        /// <summary>
        /// handle click of the connect Salesforce ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void ConnectSalesforceButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // Free-plan users go to the Salesforce panel of the unified sidebar; every other
                // user gets the onboarding authentication window instead.
                if (SettingsManager.IsUserOnFreePlan)
                {
                    var sidebarForm = GetUnifiedSidebarForm();
                    // When no sidebar form is available, the click does nothing and nothing is
                    // logged.
                    if (sidebarForm != null)
                    {
                        sidebarForm.ShowSalesforce();
                    }
                }
                else
                {
                    var onboardingWindowBuilder = Kernel.Get<OnboardingWindowBuilder>();
                    onboardingWindowBuilder.ShowSalesforceAuthenticationWindow();
                }
                
            }
            catch (Exception e)
            {
                Logger.Error("Connect Salesforce Click Exception", e);
            }
        }

        /// <summary>
        /// handle click of the sidebar ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void SidebarButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // The same sidebar lookup as the connect button; a null form makes the click a
                // silent no-op.
                var sidebarForm = GetUnifiedSidebarForm();
                if (sidebarForm != null)
                {
                    sidebarForm.ToggleSidebar();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Sidebar Click Exception", e);
            }
        }

        /// <summary>
        /// Visibility of the sidebar toggle button.
        /// </summary>
        private void SidebarButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // This depends only on authentication, not on trial state or policy, so
                        // the button stays visible after a trial lapses.
                        e.Value = SettingsManager.IsUserAuthenticated;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Sidebar Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// Visibility of the connect button, which is meant to show only while Salesforce is not
        /// yet connected.
        /// </summary>
        private void ConnectSalesforceButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Example: an authenticated free-plan user with no lapsed trial, no CRM
                        // API integration and the CRM policy enabled sees the button; once
                        // IsSalesforceActivated becomes true it disappears, and the Log to
                        // Salesforce explorer button, which requires activation, can appear
                        // instead.
                        e.Value = SettingsManager.IsUserAuthenticated
                            && !SettingsManager.IsUserTrialLapsed
                            && !SettingsManager.IsSalesforceActivated
                            && (SettingsManager.HasCrmApiIntegration
                                                || SettingsManager.IsUserOnFreePlan)
                            && SettingsManager.HasCrmIntegrationEnabledPolicy;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Connect Salesforce Property Changing Exception", exception);
            }
        }

        private void LogToSalesforceExplorerButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            // This info line is written before the try block, so it is recorded even when
            // everything after it fails.
            Logger.Info("Log to Salesforce button clicked");
            try
            {
                var sidebarForm = GetUnifiedSidebarForm();
                if (sidebarForm != null)
                {
                    // The usage event is logged only when a sidebar exists, so attempts that find
                    // no sidebar are not counted.
                    BigBrother.LogEvent(Event.LogToSalesforce);

                    // The Salesforce panel is shown first and only then is SalesforceControl asked
                    // to create a task, so the panel is already visible when task creation starts.
                    sidebarForm.ShowSalesforce();
                    sidebarForm.SalesforceControl.SalesforceCreateTask();
                }
                else
                {
                    Logger.Error("unifiedSidebarItem was null. Cannot log to salesforce.");
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Log to Salesforce Click Exception", exception);
            }
        }

        /// <summary>
        /// Visibility of the explorer's Log to Salesforce button.
        /// </summary>
        private void LogToSalesforceExplorerButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // This mirrors the connect button: the same authentication, trial and
                        // policy checks, but IsSalesforceActivated must be true rather than false,
                        // so the two buttons are never visible together.
                        e.Value = SettingsManager.IsUserAuthenticated
                            && !SettingsManager.IsUserTrialLapsed
                            && SettingsManager.IsSalesforceActivated
                            && SettingsManager.HasCrmIntegrationEnabledPolicy;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Log to Salesforce Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// handle click of the templates ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void TemplatesExplorerButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // control.Context will return the Explorer window of the sender.
                // We will use that to open the template into that window.
                var explorer = control.Context;
                // LoadTemplates runs before ActiveTemplatesWindow is touched, and the subscription
                // below attaches to whatever window that property returns afterwards.
                LoadTemplates();

                var origin = "Launchpad";
                // The lambda captures explorer and origin, so an inserted template goes into the
                // Explorer whose button was clicked and is logged with the Launchpad origin; the
                // lambda passes through Safe.Wrap before being attached to TemplateInsert.
                ActiveTemplatesWindow.TemplateInsert += Safe.Wrap<TemplateInsertEventArgs>((s, args) =>
                {
                    ExplorerWrapperManager.GetExplorerWrapper(explorer as Explorer).InsertTemplate( args.Template);
                    LogTemplatesInsertedEvent(origin, args.View);
                });
                // The opened event is logged before the templates window is shown.
                LogTemplatesOpenedEvent(origin);
                // The Explorer is wrapped in OutlookWin32Window to obtain its window handle, which
                // ShowDialog receives along with true.
                ActiveTemplatesWindow.ShowDialog(true,
                    new OutlookWin32Window(explorer).Handle);
            }
            catch (Exception exception)
            {
                Logger.Error("Templates Click Exception", exception);
            }
        }

        /// <summary>
        /// Visibility of the explorer templates button.
        /// </summary>
        private void TemplatesExplorerButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Templates need only an authenticated user whose trial has not lapsed; no
                        // policy flag is checked.
                        e.Value = SettingsManager.IsUserAuthenticated
                            && !SettingsManager.IsUserTrialLapsed;
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Templates Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// Dynamically create the mail merge menu controls according to current campaigns
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MailMergeMenu_OnCreate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            try
            {
                BigBrother.LogEvent(Event.MailMergeMenuOpen,
                    new Dictionary<string, object> 
                    {
                        { EventCommonDetails.Origin.ToString(), "Launchpad" }
                    });

                // This starts as null and stays null if fetching fails, in which case the menu
                // builder below is still called with null.
                CampaignsSummary campaignsSummary = null;

                try
                {
                    // Result blocks this ribbon callback until the campaigns request finishes; a
                    // faulted task surfaces here as an AggregateException.
                    campaignsSummary = new MailMergeService().GetCampaignsSummary().Result;
                }
                catch (AggregateException aggregateException)
                {
                    // Flatten unwraps nested aggregates, so each underlying failure is logged as
                    // its own entry.
                    foreach (var exception in aggregateException.Flatten().InnerExceptions)
                    {
                        Logger.Error(exception);
                    }
                }
                catch (Exception exception)
                {
                    // Any other exception is also logged and swallowed, so the menu is still built
                    // without campaign data.
                    Logger.Error(exception);
                }

                // The builder turns the summary, or null, into the list of ribbon controls for the
                // menu.
                var dynamicMenuBuilder = Kernel.Get<MailMergeDynamicMenuBuilder>();
                var controls = dynamicMenuBuilder.BuildMenuControls(campaignsSummary);
                
                // Clear empties the menu's controls before the new ones are added, so each opening
                // shows only the freshly built controls instead of piling them on top of earlier
                // ones.
                e.Clear();
                
                foreach (var control in controls)
                {
                    e.AddControl(control);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Mail Merge Menu Create Exception", exception);
            }
        }

        /// <summary>
        /// Answers Enabled, Visible and Screentip for the mail merge menu; other property types
        /// keep their proposed value.
        /// </summary>
        private void MailMergeMenu_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Enabled:
                        // Enabled depends only on IsOnline and is separate from visibility, so a
                        // visible menu can still be disabled while offline.
                        e.Value = IsOnline();
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Example: an authenticated user with a non-lapsed trial and the mail
                        // merge policy on, but without HasMailMergeCapability, does not see the
                        // menu.
                        e.Value = SettingsManager.IsUserAuthenticated
                                  && !SettingsManager.IsUserTrialLapsed
                                  && SettingsManager.HasMailMergeEnabledPolicy
                                  && SettingsManager.HasMailMergeCapability;
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Screentip:
                        // The screentip is computed by GetMailMergeMenuScreentip each time the
                        // ribbon asks for it.
                        e.Value = GetMailMergeMenuScreentip();
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Mail Merge Menu Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// Opens the URL to start a new mail merge
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        public void StartNewMailMergeButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                BigBrother.LogEvent(Event.MailMergeButtonClick,
                    new Dictionary<string, object> 
                    {
                        { EventCommonDetails.Origin.ToString(), "Launchpad" },
                        { EventCommonDetails.ActionType.ToString(), "New_Mail_Merge" }
                    });

                // A new BrowserWindow is created on every click and shown with the non-blocking
                // Show, so several can be open at once.
                var browserWindow = new BrowserWindow
                    {
                        Title = "Create Mail Merge"
                    };

                // The create URL is built from the access token and _currentVersion, and
                // navigation starts before the window is shown.
                browserWindow.Navigate(UrlConfig.CreateMailMergeUrl(SettingsManager.User.OAuth.AccessToken, _currentVersion));
                browserWindow.Show();
            }
            catch (Exception exception)
            {
                Logger.Error("Start New Mail Merge Click Exception", exception);
            }
        }

        /// <summary>
        /// Opens the URL with all the campaigns
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        public void AllMailMergesButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                BigBrother.LogEvent(Event.MailMergeButtonClick,
                    new Dictionary<string, object> 
                    {
                        { EventCommonDetails.Origin.ToString(), "Launchpad" },
                        { EventCommonDetails.ActionType.ToString(), "Mail_Merges" }
                    });

                var browserWindow = new BrowserWindow
                    {
                        Title = "Elvilia Mail Merge"
                    };


                // Same as the create button, but pointing at the list of all campaigns.
                browserWindow.Navigate(UrlConfig.AllMailMergesUrl(SettingsManager.User.OAuth.AccessToken, _currentVersion));
                browserWindow.Show();
            }
            catch (Exception exception)
            {
                Logger.Error("All Mail Merges Click Exception", exception);
            }
        }

        /// <summary>
        /// Opens the URL with the details of a given mail merge campaign
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        public void CampaignButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // The clicked menu entry arrives as sender; if it is not an
                // ADXRibbonCustomControl, the click is ignored and no event is logged.
                var campaignButton = sender as AddinExpress.MSO.ADXRibbonCustomControl;

                if (campaignButton != null)
                {
                    BigBrother.LogEvent(Event.MailMergeButtonClick,
                        new Dictionary<string, object> 
                        {
                            { EventCommonDetails.Origin.ToString(), "Launchpad" },
                            { EventCommonDetails.ActionType.ToString(), "Specific_Mail_Merge" }
                        });

                    var browserWindow = new BrowserWindow
                        {
                            Title = "Elvilia Mail Merge"
                        };

                    // The button's Tag is the value handed to MailMergeDetailsUrl to select which
                    // campaign's details page opens.
                    browserWindow.Navigate(UrlConfig.MailMergeDetailsUrl(SettingsManager.User.OAuth.AccessToken, campaignButton.Tag, _currentVersion));
                    browserWindow.Show();
                }

            }
            catch (Exception exception)
            {
                Logger.Error("Campaign Click Exception", exception);
            }
        }

        /// <summary>
        /// Forwards a click of the tracking toggle to the wrapper of the window it was clicked in.
        /// </summary>
        private void TrackToggleButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // control.Context is the window hosting the ribbon: an Explorer is handled by its
                // explorer wrapper, and anything else is treated as a compose Inspector.
                var context = control.Context;

                if (context is Explorer)
                {
                    // isPressed is the toggle's new state after the click and is forwarded
                    // unchanged.
                    ExplorerWrapperManager.GetExplorerWrapper(context as Explorer).OnTrackEmailToggleButtonClick(isPressed);
                }
                else
                {
                    InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Inspector).OnTrackEmailToggleButtonClick(isPressed);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Track Click Exception", exception);
            }
        }

        /// <summary>
        /// Answers Enabled, Checked, Visible and Screentip for the tracking toggle, each evaluated
        /// against the window in e.Context.
        /// </summary>
        private void TrackToggleButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Enabled:
                        // The toggle is enabled only when IsBodyFormatHtml reports an HTML body
                        // for this context.
                        e.Value = IsBodyFormatHtml(e.Context);
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Checked:
                        // Answering Checked also swaps the button image: pressed shows the checked
                        // glyph, and unpressed restores the image stored under
                        // "TrackToggleButton.Glyph" in the component resources.
                        var pressed = IsTrackEmailToggleButtonPressed(e.Context);
                        e.Value = pressed;

                        UpdateToggleGlyph(sender as AddinExpress.MSO.ADXRibbonButton, pressed, ComponentResourceManager.GetObject("TrackToggleButton.Glyph"));

                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Visibility follows IsEmailTrackingEnabled alone, without the
                        // authentication or trial checks used by other buttons.
                        e.Value = SettingsManager.IsEmailTrackingEnabled;
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Screentip:
                        e.Value = GetTrackToggleButtonScreentip(e.Context);
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Track Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// Sets a toggle button's image to match its state: toggle_checked when pressed, otherwise
        /// the unpressedGlyph the caller read from the component resources. A null button, which is
        /// what callers pass when sender is not an ADXRibbonButton, makes this a no-op.
        /// </summary>
        private static void UpdateToggleGlyph(AddinExpress.MSO.ADXRibbonButton button, bool isPressed, object unpressedGlyph)
        {
            if (button == null) return;
            button.Glyph = isPressed
                ? Properties.Resources.toggle_checked
                : unpressedGlyph;
        }

        /// <summary>
        /// Forwards a click of the compose Log to Salesforce toggle, routed by window type like the
        /// tracking toggle.
        /// </summary>
        private void LogToSalesforceToggleButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                var context = control.Context;
                if (context is Explorer)
                {
                    ExplorerWrapperManager.GetExplorerWrapper(context as Explorer).OnLogToSalesforceToggleButtonClick(isPressed);
                }
                else
                {
                    InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Inspector).OnLogToSalesforceToggleButtonClick(isPressed);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Log to Salesforce Click Exception", exception);
            }
        }

        /// <summary>
        /// Property answers for the Log to Salesforce toggle; the structure matches the tracking
        /// toggle, but visibility depends on the Salesforce state.
        /// </summary>
        private void LogToSalesforceToggleButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Enabled:
                        e.Value = IsBodyFormatHtml(e.Context);
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Checked:
                        // As with tracking, the Checked query also updates the glyph, here
                        // restoring "LogToSalesforceComposerToggleButton.Glyph" when unpressed.
                        var pressed = IsLogToSalesforceComposerToggleButtonPressed(e.Context);
                        e.Value = pressed;

                        UpdateToggleGlyph(sender as AddinExpress.MSO.ADXRibbonButton, pressed, ComponentResourceManager.GetObject("LogToSalesforceComposerToggleButton.Glyph"));
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // These are the same four conditions as the explorer Log to Salesforce
                        // button, so both appear and disappear together.
                        e.Value = SettingsManager.IsUserAuthenticated
                            && !SettingsManager.IsUserTrialLapsed
                            && SettingsManager.IsSalesforceActivated
                            && SettingsManager.HasCrmIntegrationEnabledPolicy;
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Screentip:
                        e.Value = GetLogToSalesforceToggleButtonScreentip(e.Context);
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Log to Salesforce Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// handle click of the templates ribbon button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="control"></param>
        /// <param name="isPressed"></param>
        private void TemplatesButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                // Templates are loaded before control.Context is examined, so
                // ActiveTemplatesWindow is prepared for either branch.
                LoadTemplates();
                    // control.Context will return the Inspector window of the sender.
                    // We will use that to open the template into that window.
                var context = control.Context;
                // The branch depends on where the button was clicked: an Explorer inserts through
                // its explorer wrapper and logs origin Launchpad, and any other context is taken
                // as a compose Inspector and logs origin Compose_Window.
                if (context is Explorer)
                {
                    var origin = "Launchpad";
                    ActiveTemplatesWindow.TemplateInsert += Safe.Wrap<TemplateInsertEventArgs>((s, args) =>
                    {
                        ExplorerWrapperManager.GetExplorerWrapper(context as Explorer).InsertTemplate( args.Template);
                        LogTemplatesInsertedEvent(origin, args.View);
                    });
                    LogTemplatesOpenedEvent(origin);
                    ActiveTemplatesWindow.ShowDialog(true,
                        new OutlookWin32Window(context).Handle);
                }
                else
                {
                    var origin = "Compose_Window";
                    ActiveTemplatesWindow.TemplateInsert += Safe.Wrap<TemplateInsertEventArgs>((s, args) =>
                    {
                        // The Inspector captured from this click receives the inserted template
                        // through its compose wrapper.
                        InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Inspector).InsertTemplate( args.Template);
                        LogTemplatesInsertedEvent(origin, args.View);
                    });
                    LogTemplatesOpenedEvent(origin);
                    ActiveTemplatesWindow.ShowDialog(true,
                        new OutlookWin32Window(context).Handle);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Templates Click Exception", exception);
            }
        }

        /// <summary>
        /// Visibility for templates buttons; the sender's Id selects which rule applies.
        /// </summary>
        private void TemplatesButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }
            
            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        var button = sender as AddinExpress.MSO.ADXRibbonButton;
                        if (button != null && button.Id == "TemplatesAppointmentRibbonButton")
                        {  // meeting ribbon template button
                            // The button with Id "TemplatesAppointmentRibbonButton" ignores
                            // authentication and trial state and follows IsMeetingTemplatesEnabled
                            // alone.
                            e.Value = SettingsManager.IsMeetingTemplatesEnabled;
                        }
                        else
                        {  // default templates button
                            // Every other templates button uses the same rule as the explorer
                            // templates button.
                            e.Value = SettingsManager.IsUserAuthenticated
                                && !SettingsManager.IsUserTrialLapsed;
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Templates Property Changing Exception", exception);
            }
        }

        /// <summary>
        /// Forwards a click of the tracked-file button to the explorer or compose wrapper; unlike
        /// the toggles, no pressed state is passed.
        /// </summary>
        private void TrackedFileButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool isPressed)
        {
            try
            {
                var context = control.Context;
                if (context is Explorer)
                {
                    ExplorerWrapperManager.GetExplorerWrapper(context as Explorer).OnAttachTrackedFileButtonClick();
                }
                else
                {
                    InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Inspector).OnAttachTrackedFileButtonClick();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Tracked File Click Exception", exception);
            }
        }

        /// <summary>
        /// Property answers for the tracked-file button: Enabled, Visible and Screentip.
        /// </summary>
        private void TrackedFileButton_PropertyChanging(object sender, AddinExpress.MSO.ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
            {
                return;
            }

            try
            {
                switch (e.PropertyType)
                {
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Enabled:
                        // Enabled needs both a connection and an HTML body, checked together by
                        // IsOnlineAndBodyFormatHtml for this context.
                        e.Value = IsOnlineAndBodyFormatHtml(e.Context);
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Visible:
                        // Visibility follows IsAttachmentTrackingEnabled alone, with no
                        // authentication or trial check here.
                        e.Value = SettingsManager.IsAttachmentTrackingEnabled;
                        break;
                    case AddinExpress.MSO.ADXRibbonControlPropertyType.Screentip:
                        e.Value = GetTrackedFileButtonScreentip(e.Context);
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Tracked File Property Changing Exception", exception);
            }
        }
        
        #endregion
    }
}
