/*
 * Holds the event handlers and helpers of the Outlook add-in module. Ribbon callbacks set the
 * label, visibility and screentips of controls from SettingsManager state, network status and the
 * body format of the current mail item. Start-up helpers resolve services from the Ninject Kernel
 * and start background listeners, processors and loops. After sign-in, OnAuthenticated runs the
 * Initialize* steps in a fixed order, and ReinitializeUser reaches it through a one-shot
 * UserModelUpdated handler followed by UpdateUser. A 401 response during a user update clears
 * stored user data and shows authentication again. UI work goes through Invoke onto the Dispatcher
 * taken from the Kernel, and fields such as _ribbon, _addinInitialized and the listener fields are
 * shared across these methods.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using AddinExpress.MSO;
using AddinExpress.OL;
using AddinExpress.OL.Stuff;
using NLog;
using Ninject;
using Ninject.Parameters;
using Stateless;
using Elvilia.BigBrotherClient;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Data;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Net;
using Elvilia.Office.Contexts;
using Elvilia.Office.Manager;
using Elvilia.Office.Outlook.Addin.Builders;
using Elvilia.Office.Outlook.Addin.Contexts;
using Elvilia.Office.Outlook.Addin.Contexts.Update;
using Elvilia.Office.Outlook.Addin.Contexts.Diagnostics;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Outlook.Addin.Presentation;
using Elvilia.Presentation;
using Elvilia.StateMachine;

namespace Elvilia.Office.Outlook.Addin
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public partial class ElviliaAddinModule : ADXAddinModule
    {
        #region Methods

        #region ElviliaAddinModule_OnError

        /// <summary>
        /// Runs MemoryUsageTestContext.Execute on a 60-minute interval under the name
        /// MemoryMonitorLoop. The installation flag is set on the context before the loop is
        /// created, so every run sees it.
        /// </summary>
        private void StartMemoryUsageLoop()
        {
            var context = Kernel.Get<MemoryUsageTestContext>();
            // A deployment that is not network deployed is treated as an MSI installation.
            context.IsMsiInstallation = !IsNetworkDeployed();

            var workContext = new LoopedActionContext(context.Execute, TimeSpan.FromMinutes(60), "MemoryMonitorLoop");
            workContext.ExecuteAsync();
        }

        /// <summary>
        /// Every module-level error is logged and then marked as handled, so the default error
        /// handling for it is suppressed.
        /// </summary>
        private void ElviliaAddinModule_OnError(ADXErrorEventArgs e)
        {
            Logger.Error("Unhandled ADX Module exception", e.ADXError);
            e.Handled = true;
        }

        #endregion

        #region ElviliaAddinModule_OnRibbonBeforeLoad

        /// <summary>
        /// Only the mail compose and mail read ribbons are rewritten; every other ribbon id passes
        /// through unchanged. If the rewrite throws, the error is logged and e.Xml keeps its
        /// original value, so ribbon loading goes on with the unmodified XML.
        /// </summary>
        private void ElviliaAddinModule_OnRibbonBeforeLoad(object sender, ADXRibbonBeforeLoadEventArgs e)
        {
            try
            {
                if (e.RibbonId == "Microsoft.Outlook.Mail.Compose")
                    e.Xml = ReplaceGetVisibleAttribute(MailComposeRibbonTab, e.Xml);
                else if (e.RibbonId == "Microsoft.Outlook.Mail.Read")
                    e.Xml = ReplaceGetVisibleAttribute(MailReadRibbonTab, e.Xml);
            }
            catch (Exception ex)
            {
                Logger.Error("Ribbon Exception", ex);
            }
        }

        #endregion

        #region ElviliaAddinModule_OnRibbonLoaded

        /// <summary>
        /// Keeps the IRibbonUI so that later calls can make Office re-query the control callbacks.
        /// Until this runs, _ribbon is null, which TryInvalidateUI checks for.
        /// </summary>
        private void ElviliaAddinModule_OnRibbonLoaded(object sender, IRibbonUI ribbon)
        {
            _ribbon = ribbon;
            Logger.Info("Ribbon loaded");
        }

        #endregion

        #region FormsManager_OnError

        /// <summary>
        /// Like the module error handler, each forms manager exception is logged and marked handled
        /// so it goes no further.
        /// </summary>
        private void FormsManager_OnError(object sender, AddinExpress.OL.ErrorEventArgs args)
        {
            Logger.Error("Unhandled forms manager exception", args.Exception);
            args.Handled = true;
        }

        #endregion

        #region InitializeTasks

        #region InitializeTokenRefresh

        /// <summary>
        /// Any earlier processor is stopped before the field is replaced, so signing in again does
        /// not leave the previous worker running. A new instance is resolved on each call.
        /// </summary>
        private void InitializeTokenRefresh()
        {
            if (_tokenRefreshProcessor != null)
                _tokenRefreshProcessor.Stop();

            _tokenRefreshProcessor = Kernel.Get<TokenRefreshProcessor>();
            _tokenRefreshProcessor.StartBackgroundWorker();
        }

        #endregion

        #region InitializeTrialStartedListener

        /// <summary>
        /// The listener is resolved and wired to its trial handler only on the first call. Later
        /// calls reuse the same instance and call Execute on it again.
        /// </summary>
        private void InitializeTrialStartedListener()
        {
            if (_trialStartedListener == null)
            {
                _trialStartedListener = Kernel.Get<PubnubListenerContext>();
                _trialStartedListener.MessageHandlerContext = Kernel.Get<HandleTrialChangedContext>();
            }

            _trialStartedListener.Execute();
        }

        #endregion

        /// <summary>
        /// Follows the same create-once, execute-every-call pattern as the trial listener, with the
        /// contract-changed handler.
        /// </summary>
        private void InitializeContractChangedListener()
        {
            if (_contractChangedListener == null)
            {
                _contractChangedListener = Kernel.Get<PubnubListenerContext>();
                _contractChangedListener.MessageHandlerContext = Kernel.Get<HandleContractChangedContext>();
            }

            _contractChangedListener.Execute();
        }

        #region InitializeEventNotificationScheduler

        /// <summary>
        /// The event-notification listener runs only while the mail tracking policy is on and the
        /// trial has not lapsed. Otherwise an existing listener is stopped but kept in the field,
        /// so a later call can Execute it again without rebuilding it. For example, with the policy
        /// on and the trial active it is created on the first call and executed; after the trial
        /// lapses, the next call stops it.
        /// </summary>
        private void InitializeEventNotificationScheduler()
        {
            if (SettingsManager.HasMailTrackingEnabledPolicy && !SettingsManager.IsUserTrialLapsed)
            {
                if (_eventNotificationScheduler == null)
                {
                    _eventNotificationScheduler = Kernel.Get<PubnubListenerContext>();
                    _eventNotificationScheduler.MessageHandlerContext = Kernel.Get<ProcessEventNotificationsContext>();
                }

                _eventNotificationScheduler.Execute();
                return;
            }

            if (_eventNotificationScheduler != null)
                _eventNotificationScheduler.Stop();
        }

        #endregion

        #region InitializeFolders

        /// <summary>
        /// The folder name comes from the ApplicationFolderName app setting and is created under
        /// the roaming AppData path. It is also created under the local AppData path when
        /// UseLocalDbDirectory is set. Directory.CreateDirectory succeeds when the folder already
        /// exists, so this can run on every start.
        /// </summary>
        private static void InitializeFolders()
        {
            var appFolder = Path.Combine(
                                         Environment.GetFolderPath(
                                                                   Environment.SpecialFolder.ApplicationData),
                                         ConfigurationManager.AppSettings["ApplicationFolderName"]);
            Directory.CreateDirectory(appFolder);

            if (SettingsManager.UseLocalDbDirectory)
            {
                var localAppFolder = Path.Combine(
                                         Environment.GetFolderPath(
                                                                   Environment.SpecialFolder.LocalApplicationData),
                                         ConfigurationManager.AppSettings["ApplicationFolderName"]);
                Directory.CreateDirectory(localAppFolder);
            }
        }
        #endregion

        #region InitializeAdxLog

        private static void InitializeAdxLog()
        {
            // In diagnostic mode the ADX log goes to the diagnostic log file and is saved after
            // each message. Otherwise the count of kept last messages is set to 0.
            if (SettingsManager.IsDiagnostic)
            {
                Log.LogFileByDefault = PathHelper.GetAdxDiagnosticLogFilePath();
                Log.SaveLogToFilebyDefaultAfterAddingEachMessage = true;
            }
            else
            {
                Log.SetCountLastMessages(0);
            }
        }
        #endregion

        #region InitializeMailMergeScheduler

        /// <summary>
        /// Unlike the trial and contract listeners, the mail merge listener is stopped and replaced
        /// by a new instance on every call. When the trial has lapsed, the old one is stopped and
        /// no new one is started, and the field keeps the stopped instance.
        /// </summary>
        private void InitializeMailMergeScheduler()
        {
            if (_mailMergeProcessor != null)
                _mailMergeProcessor.Stop();

            if (SettingsManager.IsUserTrialLapsed)
                return;

            _mailMergeProcessor = Kernel.Get<PubnubListenerContext>();
            _mailMergeProcessor.MessageHandlerContext = Kernel.Get<ProcessMailMergeContext>();
            _mailMergeProcessor.Execute();

        }
        #endregion

        #region InitializePubnub

        /// <summary>
        /// The client is initialized before any listener starts. The four listeners are then
        /// started in this order each time the user authenticates.
        /// </summary>
        private void InitializePubnub()
        {
            var client = Kernel.Get<PubnubClient>();
            client.Initialize();

            InitializeTrialStartedListener();
            InitializeContractChangedListener();
            InitializeEventNotificationScheduler();
            InitializeMailMergeScheduler();
        }

        #endregion

        #region InitializeReplySync

        /// <summary>
        /// Reply sync is set up only for users whose trial is active, and only when multiprocess
        /// mode is off.
        /// </summary>
        private void InitializeReplySync()
        {
            if (SettingsManager.IsUserTrialLapsed)
                return;

            if (!SettingsManager.IsMultiprocessEnabled)
            {
                _replySyncInitializer = Kernel.Get<ReplySyncInitializer>();
                _replySyncInitializer.Initialize();
            }
        }
        #endregion

        #region InitializeRetryProcessor

        /// <summary>
        /// The retry job worker is started in this process only when multiprocess mode is off.
        /// </summary>
        private void InitializeRetryProcessor()
        {
            if (!SettingsManager.IsMultiprocessEnabled)
                Kernel.Get<IRetryJobProcessor>().StartBackgroundWorker();
        }

        #endregion

        #region InitializeMetrics

        /// <summary>
        /// Starts consuming metrics for the session; each call resolves the tracer from the Kernel.
        /// </summary>
        private void InitializeMetrics()
        {
            Kernel.Get<MetricTracer>().BeginConsume();
        }
        #endregion

        #region InitializeTrialNotifications

        private void InitializeTrialNotifications()
        {
            Kernel.Get<TrialNotificationsManager>().Initialize();
        }

        #endregion

        #region InitializeAgent

        /// <summary>
        /// A running agent is always stopped first. A fresh AgentManager is started only when
        /// multiprocess mode is on, which is the opposite condition to reply sync and the retry
        /// processor. The flag is read through SettingsManager.Instance here, not through the
        /// static property.
        /// </summary>
        private void InitializeAgent()
        {
            if (_agentManager != null)
            {
                _agentManager.StopAgent();
            }

            if (!SettingsManager.Instance.IsMultiprocessEnabled)
                return;

            _agentManager = Kernel.Get<AgentManager>();
            _agentManager.StartAgent();
        }

        #endregion

        /// <summary>
        /// For MSI installs, the update check runs on a background task, and the version read after
        /// it is handed to the BigBrother initializer, which then starts on its own task. For other
        /// installs, _currentVersion is used and initialization is started directly. In the MSI
        /// branch the caller does not wait for the update check.
        /// </summary>
        private void StartUpdaterAndInitializeBigBrotherClient()
        {
            var initializer = Kernel.Get<InitializeBigBrotherContext>();
            var isMsiInstallation = IsMSINetworkDeployed();

            Logger.Info("msg='IsMsiNetworkDeployed'  value='{0}'", isMsiInstallation);

            if (isMsiInstallation)
            {
                Task.Factory.StartNew(() =>
                {
                    var updateContext = Kernel.Get<UpdateContext>();
                    updateContext.CheckNewerVersion();

                    // The version is read after CheckNewerVersion, so the initializer gets the
                    // version known once the check has finished.
                    initializer.ApplicationVersion = updateContext.GetCurrentVersionSafe();
                    Task.Factory.StartNew("initialize big-brother client", initializer.Initialize);
                });
            }
            else
            {
                initializer.ApplicationVersion = _currentVersion;
                Task.Factory.StartNew("initialize big-brother client", initializer.Initialize);
            }
        }

        #endregion

        /// <summary>
        /// Applies the same registry setting for the Office registry versions 14.0 and 15.0. Each
        /// version has its own try block, so a missing or failing one does not stop the other.
        /// </summary>
        private void EnsureImageReferencesAllowed()
        {
            EnsureImageReferencesAllowed("14.0");
            EnsureImageReferencesAllowed("15.0");
        }

        /// <summary>
        /// Opens the Office version key under HKCU for writing and returns quietly when that
        /// version has no key. Otherwise it creates or opens Outlook\Options\Mail and sets Send
        /// Pictures With Document to 0, stored as a DWORD because an int is passed. Any registry
        /// error is logged and swallowed.
        /// </summary>
        private void EnsureImageReferencesAllowed(string officeVersion)
        {
            try
            {
                using (var reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    $@"Software\Microsoft\Office\{officeVersion}", true))
                {
                    if (reg == null)
                        return;

                    using (var options = reg.CreateSubKey(@"Outlook\Options\Mail"))
                    {
                        if (options != null)
                            options.SetValue("Send Pictures With Document", 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("State Exception", ex);
            }
        }

        #region Actions

        #region IsBodyFormatHtml

        /// <summary>
        /// Returns false when there is no current mail item, for example an explorer with no inline
        /// response, or an inspector showing an item that is not a mail item.
        /// </summary>
        private bool IsBodyFormatHtml(object context)
        {
            var mailItem = GetCurrentMailItem(context);

            return mailItem != null && mailItem.BodyFormat == Outlook.OlBodyFormat.olFormatHTML;
        }

        #endregion

        #region IsLogToSalesforceComposerToggleButtonPressed

        /// <summary>
        /// An explorer context reads the toggle state from its explorer wrapper. Any other context
        /// is treated as an inspector and read from its mail compose wrapper.
        /// </summary>
        private bool IsLogToSalesforceComposerToggleButtonPressed(object context)
        {
            if (context is Outlook.Explorer)
            {
                var explorerWrapper = ExplorerWrapperManager.GetExplorerWrapper(context as Outlook.Explorer);

                return explorerWrapper.IsLogToSalesforceToggleButtonPressed;
            }

            var inspectorWrapper = InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Outlook.Inspector);

            return inspectorWrapper.IsLogToSalesforceToggleButtonPressed;
        }

        #endregion

        #region IsOnline

        private bool IsOnline()
        {
            return NetworkStatusManager.IsOnline;
        }

        #endregion

        #region IsOnlineAndBodyFormatHtml

        /// <summary>
        /// Because of short-circuit evaluation, the mail item is not looked up at all while
        /// offline.
        /// </summary>
        private bool IsOnlineAndBodyFormatHtml(object context)
        {
            return IsOnline() && IsBodyFormatHtml(context);
        }

        #endregion

        #region IsTrackEmailToggleButtonPressed

        /// <summary>
        /// Uses the same explorer-or-inspector split as the other toggle-state check, reading the
        /// tracking toggle instead.
        /// </summary>
        private bool IsTrackEmailToggleButtonPressed(object context)
        {
            if (context is Outlook.Explorer)
            {
                var explorerWrapper = ExplorerWrapperManager.GetExplorerWrapper(context as Outlook.Explorer);

                return explorerWrapper.IsTrackEmailToggleButtonPressed;
            }

            var inspectorWrapper = InspectorWrapperManager.GetMailComposeInspectorWrapper(context as Outlook.Inspector);

            return inspectorWrapper.IsTrackEmailToggleButtonPressed;
        }

        #endregion

        #endregion

        #region Helpers

        #region EnableSidebar

        /// <summary>
        /// OutlookApp is checked before dispatching and again inside the action, because the action
        /// may run later on the dispatcher thread and the value can change in between. The sidebar
        /// item is enabled and applied to the active explorer only while it is disabled, so
        /// repeated calls only re-render the current form.
        /// </summary>
        private void EnableSidebar()
        {
            if (OutlookApp == null)
                return;

            Invoke(() =>
            {
                if (OutlookApp == null)
                    return;

                if (!UnifiedSidebarItem.Enabled)
                {
                    UnifiedSidebarItem.Enabled = true;
                    UnifiedSidebarItem.ApplyTo(OutlookApp.ActiveExplorer());
                }

                var sidebarForm = GetUnifiedSidebarFormHelper();
                if (sidebarForm != null)
                    sidebarForm.Render();
            });
        }

        #endregion

        #region HandleUserUpdateException

        /// <summary>
        /// Unwraps AggregateException recursively and handles each inner exception. An
        /// HttpException, either direct or as the inner exception, with status 401 clears stored
        /// user data, refreshes the ribbon and starts authentication again. For example, an
        /// AggregateException holding an exception whose InnerException is a 401 HttpException goes
        /// through one recursion and then into re-authentication. Exceptions of any other type are
        /// logged.
        /// </summary>
        private void HandleUserUpdateException(Exception exception)
        {
            if (exception is AggregateException)
            {
                ((AggregateException)exception).Handle(innerException =>
                {
                    HandleUserUpdateException(innerException);
                    return true;
                });
            }
            else if (exception is HttpException || exception.InnerException is HttpException)
            {
                var httpException = (exception as HttpException) ?? (exception.InnerException as HttpException);
                if (httpException.GetHttpCode() == (int)HttpStatusCode.Unauthorized)
                {
                    Logger.Error("Unauthorized exception found; starting re-authentication flow");

                    // Errors during re-authentication are logged here, so they do not escape from
                    // inside an AggregateException.Handle callback.
                    try
                    {
                        SettingsManager.RemoveUserData();
                        TryInvalidateUI();
                        StartAuthentication();
                    }
                    catch (Exception reauthenticationException)
                    {
                        Logger.Error("Reauthentication Flow Exception", reauthenticationException);
                    }
                }
            }
            else
            {
                Logger.Error("User Update Exception", exception);
            }
        }

        #endregion

        #region LoadTemplates

        /// <summary>
        /// Does nothing once the trial has lapsed. With force, an open templates window is closed
        /// and replaced. Without it, a window is created only when there is none or it is not
        /// loaded, so repeated calls reuse the loaded hidden window. The tutorial is set up only
        /// when a new window is made.
        /// </summary>
        private void LoadTemplates(bool force = false)
		{
		    if (SettingsManager.IsUserTrialLapsed)
				return;

			Invoke(() =>
			{
			    if (force && ActiveTemplatesWindow != null)
			    {
			        ActiveTemplatesWindow.ForceClose();
			        ActiveTemplatesWindow = null;
			    }

				if (ActiveTemplatesWindow == null || !ActiveTemplatesWindow.IsLoaded)
				{
					ActiveTemplatesWindow = Kernel.Get<TemplatesWindow>();
					ActiveTemplatesWindow.InstantiateHidden();

                    InitializeTemplateButtonTutorial();
				}
			});
		}

		#endregion

        #region Logout

        /// <summary>
        /// Every later step runs even if firing the Logout trigger throws, because that error is
        /// only logged. The retry queue is cleared and notifications are hidden before
        /// SettingsManager.Logout. The ribbon is then invalidated so controls re-read the
        /// signed-out state, and the sidebar is disabled before authentication is shown again.
        /// </summary>
        private void Logout()
        {
            try
            {
                StateMachine.Fire(Triggers.Logout);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception when firing Logout trigger", ex);
            }

            BigBrother.LogEvent(Event.UserSignedOut);

            Kernel.Get<IRetryJobProcessor>().ClearQueue();
            HideAllNotifications();
            SettingsManager.Logout();

            _ribbon.Invalidate();

            UnifiedSidebarItem.Enabled = false;
            StartAuthentication();
        }

        #endregion

        #region OnAuthenticated

        /// <summary>
        /// Returns before starting any service when SettingsManager reports no authenticated user,
        /// such as after user data has been removed.
        /// </summary>
        private void OnAuthenticated()
        {
            if (!SettingsManager.IsUserAuthenticated)
            {
                Logger.Warn("OnAuthenticated called with unauthenticated user -- probably due to ongoing reauthentication");
                return;
            }

            Logger.Info("User email address is {0}", SettingsManager.User.Email);

            // Services start in this order: message listeners, sidebar, token refresh, reply sync,
            // retry processor, trial notifications, agent. If any step throws, the error is logged
            // and every later step is skipped, including the update loop, log upload and template
            // loading.
            try
            {
                InitializePubnub();
                EnableSidebar();
                InitializeTokenRefresh();
                InitializeReplySync();
                InitializeRetryProcessor();
                InitializeTrialNotifications();
                InitializeAgent();

                // When updates are allowed, the sidebar is refreshed on every user model update
                // and the update loop is started. Otherwise, one update event is raised at once so
                // that its listeners still run. The sidebar handler is subscribed once, so a later
                // sign-in does not add a second one.
                if (!SettingsManager.User.DoNotUpdate)
                {
                    if (_enableSidebarOnUserModelUpdated == null)
                    {
                        _enableSidebarOnUserModelUpdated = Safe.Wrap<UserModelUpdatedEventArgs>((s, args) =>
                                                                                             { EnableSidebar(); });
                        SettingsManager.UserModelUpdated += _enableSidebarOnUserModelUpdated;
                    }
                    StartUserUpdateLoop();
                }
                else
                    SettingsManager.TriggerUserModelUpdated();

                StartTryToUploadLogsLoop();
                // Templates are loaded with force, so an existing templates window is closed and
                // rebuilt for the signed-in user.
                LoadTemplates(true);
            }
            catch (Exception ex)
            {
                Logger.Error("Post Authentication Exception", ex);
            }
        }

        #endregion

        #region StartAuthentication

        /// <summary>
        /// The onboarding window builder is resolved on the dispatcher and waits for an explorer
        /// before showing its dialog. Exceptions from the dispatch call are logged by Invoke and
        /// not passed to the caller.
        /// </summary>
        private void StartAuthentication()
        {
            Invoke(() =>
            {

                var builder = Kernel.Get<OnboardingWindowBuilder>();
                builder.WaitForExplorerToShowDialog();
            });
        }
        #endregion

        #region UpdateUser

        /// <summary>
        /// Refreshes the user from its OAuth data. An AggregateException is unpacked here so that
        /// each inner exception goes to HandleUserUpdateException; any other exception is handed
        /// over as is. The Handle callback returns true for every inner exception, so nothing is
        /// rethrown to ReinitializeUser.
        /// </summary>
        private void UpdateUser(UserModel user)
        {
            try
            {
                SettingsManager.UpdateUser(user.OAuth);
            }
            catch (AggregateException ex)
            {
                ex.Handle(innerException =>
                          {
                              HandleUserUpdateException(innerException);
                              return true;
                          });
            }
            catch (Exception ex)
            {
                HandleUserUpdateException(ex);
            }
        }

        #endregion

        public virtual void ReinitializeUser()
		{
            // A handler that removes itself as its first run starts, so OnAuthenticated runs once
            // per ReinitializeUser call even if UserModelUpdated fires again, also from within
            // OnAuthenticated itself. It must be declared as null first so the lambda can refer to
            // itself when unsubscribing.
            EventHandler<UserModelUpdatedEventArgs> runOnAuthenticatedOnce = null;

			runOnAuthenticatedOnce += (s, args) =>
			{
                SettingsManager.UserModelUpdated -= runOnAuthenticatedOnce;

                OnAuthenticated();
            };

            // The handler is subscribed before UpdateUser, so an update event raised during that
            // call is not missed.
            SettingsManager.UserModelUpdated += runOnAuthenticatedOnce;
            UpdateUser(SettingsManager.User);
		}

		#region TryInvalidateUI

		/// <summary>
		/// Returns true when the ribbon was invalidated or has not loaded yet, and false only when
		/// Invalidate threw.
		/// </summary>
		public bool TryInvalidateUI()
		{
			try
			{
			    if (_ribbon != null)
			        _ribbon.Invalidate();

				return true;
			}
			catch (Exception ex)
			{
				Logger.Error("Exception while invalidating ribbon", ex);
			}

			return false;
		}

		#endregion

        #region ShowNotification

        /// <summary>
        /// Marshals to the dispatcher and shows the message on every form instance of the
        /// notification bar item that is a GeneralNotificationBar; other instances are skipped. Any
        /// error is logged as a warning.
        /// </summary>
        public virtual void ShowNotification(string message,
            GeneralNotificationBar.Priority priority = GeneralNotificationBar.Priority.Info, Action onClick = null)
        {
            Invoke(() =>
            {
                try
                {
                    for (var i = 0; i < GeneralNotificationBarItem.FormInstanceCount; i++)
                    {
                        var notificationBar = GeneralNotificationBarItem.FormInstances(i) as GeneralNotificationBar;
                        if (notificationBar != null)
                            notificationBar.ShowMessage(message, priority, onClick);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error displaying notification message", ex);
                }
            });
        }

        #endregion

        #region HideAllNotifications

        /// <summary>
        /// Unlike ShowNotification, this hides the bars on the calling thread without going through
        /// Invoke.
        /// </summary>
        public void HideAllNotifications()
        {
            try
            {
                for (var i = 0; i < GeneralNotificationBarItem.FormInstanceCount; i++)
                {
                    var notificationBar = GeneralNotificationBarItem.FormInstances(i) as GeneralNotificationBar;
                    if (notificationBar != null)
                        notificationBar.Hide();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Error displaying notification message", ex);
            }
        }
        #endregion

        #region Invoke

        /// <summary>
        /// The Dispatcher is resolved from the Kernel on each call. Any exception from resolving it
        /// or from Safe.Invoke is caught and logged here, so nothing thrown inside reaches the
        /// caller.
        /// </summary>
        private void Invoke(Action action)
        {
            try
            {
                Safe.Invoke(Kernel.Get<Dispatcher>(), action);
            }
            catch (Exception ex)
            {
                Logger.Error("Dispatcher Invocation Exception", ex);
            }
        }

        #endregion

        #region GetCurrentMailItem

        /// <summary>
        /// An explorer context yields its active inline response. Any other context is treated as
        /// an inspector, and its current item is returned only if it is a mail item; otherwise the
        /// result is null.
        /// </summary>
        private Outlook.MailItem GetCurrentMailItem(object context)
        {
            Outlook.MailItem mailItem;

            if (context is Outlook.Explorer)
            {
                mailItem = ExplorerWrapperManager.GetExplorerWrapper(context as Outlook.Explorer).ActiveInlineResponse;
            }
            else
            {
                mailItem = InspectorWrapperManager.GetInspectorWrapper(context as Outlook.Inspector).CurrentItem as Outlook.MailItem;
            }

            return mailItem;
        }

        #endregion

        #region GetGroupLabel

        /// <summary>
        /// The label is "Elvilia" alone for signed-out or lapsed users; otherwise the capability
        /// set name is appended after a space. For example, a set named Pro gives "Elvilia Pro",
        /// while a null set keeps "Elvilia" and logs a warning.
        /// </summary>
        private string GetGroupLabel()
        {
            var label = "Elvilia";

            if (SettingsManager.IsUserAuthenticated && !SettingsManager.IsUserTrialLapsed)
            {
                var capabilitySet = SettingsManager.User.CapabilitySet;
                if (capabilitySet != null)
                {
                    label += " " + capabilitySet.Name;
                }
                else
                {
                    Logger.Warn("User capability set is null");
                }
            }

            return label;
        }

        #endregion

        #region ReplaceGetVisibleAttribute

        /// <summary>
        /// Splits the XML on Environment.NewLine and checks each line for an opening tab tag that
        /// carries both the tab's idMso and the getVisible_Callback attribute. On such a line the
        /// attribute is swapped for visible="true", so Office shows the tab without asking the
        /// callback. All three tests must match on the same line, and every line is rejoined
        /// followed by a newline. For example, &lt;tab idMso="T"
        /// getVisible="getVisible_Callback"&gt; becomes &lt;tab idMso="T" visible="true"&gt;.
        /// </summary>
        private static string ReplaceGetVisibleAttribute(ADXRibbonTab ribbonTab, string xml)
        {
            // Without an idMso or without XML nothing can match, so the input is returned as it
            // came.
            if (string.IsNullOrEmpty(ribbonTab.IdMso) || string.IsNullOrEmpty(xml))
                return xml;

            var lines = new List<string>(xml.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            const string idMsoAttributePrefix = "idMso=\"";

            // Matching the full quoted attribute, such as idMso="T", stops an id like "TX" from
            // matching just because it starts with the same text.
            var idMso = idMsoAttributePrefix + ribbonTab.IdMso + "\"";
            xml = string.Empty;

            for (var i = 0; i < lines.Count; i++)
            {
                if (lines[i].Contains(@"<tab ") && lines[i].Contains(idMso) &&
                    lines[i].Contains(@"getVisible=""getVisible_Callback"""))
                {
                    lines[i] = lines[i].Replace(@"getVisible=""getVisible_Callback""", @"visible=""true""");
                }

                xml += lines[i] + Environment.NewLine;
            }

            return xml;
        }

        #endregion

        #region GetSidebarForm

        /// <summary>
        /// Re-enables the sidebar if it was switched off, then looks up the form. The result may be
        /// null, and that case is logged.
        /// </summary>
        internal UnifiedSidebarForm GetUnifiedSidebarForm()
        {
            if (!UnifiedSidebarItem.Enabled)
            {
                Logger.Error("UnifiedSidebarItem was disabled unexpectedly; reenabling.");
                EnableSidebar();
            }

            var form = GetUnifiedSidebarFormHelper();
            if (form == null)
            {
                Logger.Error("Both UnifiedSidebarItem.GetCurrentForm() and UnifiedSidebarItem.GetForm(OutlookApp.ActiveExplorer()) were null. Sidebar may be permanently hidden");
            }

            return form;
        }

        /// <summary>
        /// Prefers the form currently shown and falls back to the form for the active explorer. The
        /// result is null if neither exists or if the form is not a UnifiedSidebarForm.
        /// </summary>
        private UnifiedSidebarForm GetUnifiedSidebarFormHelper()
        {
            return (UnifiedSidebarItem.GetCurrentForm() ?? UnifiedSidebarItem.GetForm(OutlookApp.ActiveExplorer())) as UnifiedSidebarForm;
        }

        #endregion

        #region Logging

        #region LogTemplatesOpenedEvent

        /// <summary>
        /// One opening is logged as two events, TemplateListShown and TemplateListSeen, each
        /// carrying the origin under the Origin key.
        /// </summary>
        private void LogTemplatesOpenedEvent(string origin)
        {
            BigBrother.LogEvent(
                                Event.TemplateListShown,
                                new Dictionary<string, object> { { EventCommonDetails.Origin.ToString(), origin } });

            BigBrother.LogEvent(
                Event.TemplateListSeen,
                new Dictionary<string, object> { { EventCommonDetails.Origin.ToString(), origin } });
        }

        #endregion

        #region LogTemplatesInsertedEvent

        /// <summary>
        /// Logs template use with both the origin and the view, keyed by the EventCommonDetails
        /// names.
        /// </summary>
        private void LogTemplatesInsertedEvent(string origin, string view)
        {
            BigBrother.LogEvent(
                                Event.TemplateUsed,
                                new Dictionary<string, object> { { EventCommonDetails.Origin.ToString(), origin }, { EventCommonDetails.View.ToString(), view } });
        }

        #endregion

        #endregion

        #region Screentips

        #region GetOfflineScreentip

        private string GetOfflineScreentip()
        {
            return "Some Elvilia features are not available when Outlook is offline";
        }

        #endregion

        #region GetBodyNotHtmlScreentip

        /// <summary>
        /// Explorer contexts get the inline-response text; all other contexts get the inspector
        /// text.
        /// </summary>
        private string GetBodyNotHtmlScreentip(object context)
        {
            return context is Outlook.Explorer
                       ? InlineResponseNotHtmlScreentip
                       : InspectorNotHtmlScreentip;
        }

        #endregion

        #region GetMailMergeMenuScreentip

        /// <summary>
        /// The mail merge tip depends only on network status, not on the body format.
        /// </summary>
        private string GetMailMergeMenuScreentip()
        {
            var screentip = "Mail Merge";

            if (!IsOnline())
                screentip = GetOfflineScreentip();

            return screentip;
        }

        #endregion

        #region GetTrackToggleButtonScreentip

        /// <summary>
        /// The offline check comes before the body-format check, so a non-HTML draft seen while
        /// offline shows the offline tip.
        /// </summary>
        private string GetTrackToggleButtonScreentip(object context)
        {
            var screentip = "Track this Email";

            if (!IsOnline())
                screentip = GetOfflineScreentip();
            else if (!IsBodyFormatHtml(context))
                screentip = GetBodyNotHtmlScreentip(context);

            return screentip;
        }

        #endregion

        #region GetLogToSalesforceToggleButtonScreentip

        /// <summary>
        /// Uses the same precedence as the tracking tip: offline first, then a non-HTML body, then
        /// the default text.
        /// </summary>
        private string GetLogToSalesforceToggleButtonScreentip(object context)
        {
            var screentip = "Log this Email to Salesforce";

            if (!IsOnline())
                screentip = GetOfflineScreentip();
            else if (!IsBodyFormatHtml(context))
                screentip = GetBodyNotHtmlScreentip(context);

            return screentip;
        }

        #endregion

        #region GetTrackedFileButtonScreentip

        /// <summary>
        /// Uses the same offline-then-format precedence as the other toggle and button tips.
        /// </summary>
        private string GetTrackedFileButtonScreentip(object context)
        {
            var screentip = "Attach a Tracked File";

            if (!IsOnline())
                screentip = GetOfflineScreentip();
            else if (!IsBodyFormatHtml(context))
                screentip = GetBodyNotHtmlScreentip(context);

            return screentip;
        }

        #endregion

        #endregion

        #endregion

        #region Control Events

        #region ElviliaRibbonGroup_PropertyChanging

        /// <summary>
        /// Before the add-in is initialized, the handler returns without setting e.Value, so the
        /// ribbon keeps its defaults. The group is visible when at least one child control reports
        /// visible. Each child gets its own Visible property pass, and the loop stops at the first
        /// true. For example, children that report false then true make the group visible after the
        /// second, and the third is never asked. A group with no controls gets false.
        /// </summary>
        private void ElviliaRibbonGroup_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (!_addinInitialized)
                return;

            try
            {
                switch (e.PropertyType)
                {
                    case ADXRibbonControlPropertyType.Label:
                        e.Value = GetGroupLabel();
                        break;

                    case ADXRibbonControlPropertyType.Visible:
                        var visible = false;
                        var group = sender as ADXRibbonGroup;
                        if (group != null)
                        {
                            for (var i = 0; i < group.Controls.Count && !visible; i++)
                            {
                                var control = group.Controls[i];
                                // Starting from true means a control whose handler leaves Visible
                                // unset counts as visible.
                                object value = true;
                                control.DoChangeProperty(ADXRibbonControlPropertyType.Visible, ref value, control.Context, -1);

                                if ((bool)value)
                                    visible = true;
                            }

                            e.Value = visible;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Property Changing Exception", ex);
            }
        }

        #endregion

        #region StartActivationButton

        #region StartActivationButtonOnClick

        /// <summary>
        /// Shows the onboarding flow when the user asks to activate; any error is logged.
        /// </summary>
        private void StartActivationButton_OnClick(object sender, IRibbonControl control, bool isPressed)
		{
			Logger.Info("Activate button clicked");

			try
			{
				StartAuthentication();
			}
			catch (Exception ex)
			{
				Logger.Error("Activation Flow Exception", ex);
			}
		}

		#endregion

		#region StartActivationButton_PropertyChanging

		/// <summary>
		/// The activation button is visible only while no user is authenticated; other properties
		/// keep their defaults.
		/// </summary>
		private void StartActivationButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
		{
			if (!_addinInitialized)
				return;

			try
			{
				switch (e.PropertyType)
				{
					case ADXRibbonControlPropertyType.Visible:
						{
							e.Value = !SettingsManager.IsUserAuthenticated;
							break;
						}
				}
			}
			catch (Exception ex)
			{
				Logger.Warn("Property Changing Exception", ex);
			}
		}

		#endregion

		#endregion

		#region PurchaseButton

		#region PurchaseButtonOnClick

		/// <summary>
		/// The access token is passed into the gateway URL for the upgrade page, which is shown in
		/// a BrowserWindow 1070 wide. Any failure while building the URL or opening the window is
		/// logged.
		/// </summary>
		private void PurchaseButton_OnClick(object sender, IRibbonControl control, bool pressed)
		{
			Logger.Info("Purchase button clicked");

			try
			{
                var upgradeUrl = UrlConfig.GatewayUrl(SettingsManager.User.OAuth.AccessToken, UrlConfig.UpgradeUrl);

			    var window = new BrowserWindow
			    {
			        Title = "Elvilia - Outlook - Choose Plan",
			        Width = 1070
			    };

			    window.Navigate(upgradeUrl, null, null);
			    window.Show();
			}
			catch (Exception ex)
			{
				Logger.Error("Purchase Button Exception", ex);
			}
		}

		#endregion

        #region PurchaseButton_PropertyChanging

        /// <summary>
        /// The purchase button is visible only once the trial has lapsed, whether or not other
        /// state is set.
        /// </summary>
        private void PurchaseButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
		{
			if (!_addinInitialized)
				return;

			try
			{
				switch (e.PropertyType)
				{
					case ADXRibbonControlPropertyType.Visible:
					{
						e.Value = SettingsManager.IsUserTrialLapsed;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Purchase Button Property Changing Exception", ex);
			}
		}
		#endregion

		#endregion

		#region ElviliaMenu

		#region ElviliaMenu_PropertyChanging

		/// <summary>
		/// The menu is visible only for authenticated users whose trial is active. Because the
		/// purchase button needs a lapsed trial and the menu needs an active one, the two are never
		/// visible together.
		/// </summary>
		private void ElviliaMenu_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
		{
			if (!_addinInitialized)
				return;

			try
			{
				switch (e.PropertyType)
				{
					case ADXRibbonControlPropertyType.Visible:
						e.Value = SettingsManager.IsUserAuthenticated && !SettingsManager.IsUserTrialLapsed;
						break;
				}
			}
			catch (Exception ex)
			{
				Logger.Warn("Property Changing Exception", ex);
			}
		}

        #endregion

        #endregion

        #endregion
        #endregion
    }
}
