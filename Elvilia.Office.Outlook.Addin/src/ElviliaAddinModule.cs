/*
 * The Add-in Express module that Outlook loads through COM. Its constructor installs process-wide
 * exception logging. On startup-complete it wires logging, settings and state-machine callbacks on
 * the host thread, then hands slower work to a background task that either resumes the stored
 * session or starts authentication. Services come from one Ninject kernel that is built on first
 * use, and each one is cached in its own field. The state machine's Authenticate and
 * Unauthenticate transitions start and stop the listeners and loops that an authenticated session
 * needs.
 */
namespace Elvilia.Office.Outlook.Addin
{
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using AddinExpress.OL;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Office.Helpers;
using Elvilia.Office.Manager;
using Elvilia.Office.Outlook.Addin.Contexts;
using Elvilia.Office.Outlook.Addin.Contexts.Diagnostics;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Outlook.Addin.Tutorials;
using Elvilia.Office.Contexts;
using Elvilia.Net;
using Elvilia.Presentation;
using Elvilia.Presentation.Chromium;
using Elvilia.StateMachine;
using Ninject;
using Ninject.Modules;
using NinjectModules = Elvilia.Office.Outlook.Addin.Modules;
using NLog;
using System.Windows;
using System.Windows.Threading;
using System;
using Elvilia.BigBrotherClient;
using Elvilia.Office.Outlook.Addin.Modules;
using System.Threading;
using Elvilia.Data;
using Elvilia.Instrumentation.Metrics;

/// <summary>
/// Add-in Express Add-in Module
/// </summary>
[ProgId("Elvilia.Office.Outlook.Addin.AddinModule"), Guid("63D6035E-9E5F-4238-B4EE-42A511C4DBCF")]
[ExcludeFromCodeCoverage]
public partial class ElviliaAddinModule : ADXAddinModule
{
    /// <summary>
    /// Fixed screentip strings. They are compile-time constants, so any change needs a rebuild of
    /// everything that reads them.
    /// </summary>
    private const string InlineResponseNotHtmlScreentip = "Pop out this reply to enable all features";
    private const string InspectorNotHtmlScreentip = "Format this message as HTML to enable all features";

    /// <summary>
    /// Backing field for the Logger property, which fills it on first read under the fixed name
    /// "AddinModule". This lets the exception handlers hooked in the constructor log before
    /// anything else has run.
    /// </summary>
    private static Logger _logger;
    /// <summary>
    /// Stays at this text if startup fails before the assembly version is read. LumberjackLogger
    /// and AppClient copy whatever value it holds when they are set up.
    /// </summary>
    private string _currentVersion = "Unknown ADX Version";

    private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetLogger("AddinModule")); } }
    /// <summary>
    /// Uses an as-cast, so it yields null when Add-in Express has no current module or the current
    /// module is of another type.
    /// </summary>
    public static ElviliaAddinModule CurrentInstance
    {
        get { return ADXAddinModule.CurrentInstance as ElviliaAddinModule; }
    }

    /// <summary>
    /// Keeps the control created at startup referenced for the whole life of the module.
    /// </summary>
    private System.Windows.Forms.Control _dummy;
    private IRibbonUI _ribbon;
    /// <summary>
    /// Volatile, so threads other than the one that ran startup see the true written at the end of
    /// AddinStartupComplete without a stale cached read.
    /// </summary>
    private volatile bool _addinInitialized;

    /// <summary>
    /// The NotAuthenticated entry callback stops these four listeners and the token processor
    /// without a null check. It stops the reply sync initializer and the agent manager only when
    /// they are set.
    /// </summary>
    private PubnubListenerContext _trialStartedListener;
    private PubnubListenerContext _contractChangedListener;
    private PubnubListenerContext _mailMergeProcessor;
    private PubnubListenerContext _eventNotificationScheduler;
    private TokenRefreshProcessor _tokenRefreshProcessor;
    private ReplySyncInitializer _replySyncInitializer;
    /// <summary>
    /// Each Start…Loop method stops the loop held here before replacing it, so at most one loop of
    /// each kind runs.
    /// </summary>
    private LoopedActionContext _logUploadLoop;
    private LoopedActionContext _userUpdateLoop;
    private EventHandler<UserModelUpdatedEventArgs> _enableSidebarOnUserModelUpdated;
    private AgentManager _agentManager;

    /// <summary>
    /// Guards only the first creation of the kernel in the Kernel getter.
    /// </summary>
    private readonly object _kernelLock = new object();
    private IKernel _kernelInstance;
    private SettingsManager _settingsManagerInstance;
    private BigBrother _bigBrotherInstance;
    private ElviliaStateMachine _elviliaStateMachineInstance;
    private INetworkStatusManager _networkStatusManagerInstance;
    private ExplorerWrapperManager _explorerWrapperManagerInstance;
    private InspectorWrapperManager _inspectorWrapperManagerInstance;
    private MailItemWrapperManager _mailItemWrapperManagerInstance;
    private AppointmentItemWrapperManager _appointmentItemWrapperManagerInstance;
    private System.ComponentModel.ComponentResourceManager _componentResourceManagerInstance;
    private Measure _measureInstance;

    private System.ComponentModel.IContainer components;
    private ADXRibbonTab MailComposeRibbonTab;
    private ADXRibbonGroup MailComposeRibbonGroup;
    public ADXRibbonButton TrackToggleButton;
    public ADXRibbonButton TrackedFileButton;
    public ADXOutlookAppEvents OutlookAppEvents;
    private ADXOlFormsManager FormsManager;
    private ADXRibbonTab ExplorerRibbonHomeTab;
    private ADXRibbonGroup ExplorerRibbonHomeGroup;
    private ADXRibbonButton StartActivationButton;
    private ADXRibbonMenu ElviliaMenu;
    private ADXRibbonButton MyAccountButton;
    private ADXRibbonButton MyReportsButton;
    private ADXRibbonMenuSeparator elviliaMenuSeparator1;
    private ADXRibbonButton InviteColleaguesButton;
    private ADXRibbonMenuSeparator elviliaMenuSeparator2;
    private ADXRibbonButton HelpButton;
    private ADXRibbonButton LogoutButton;
    private ADXOlFormsCollectionItem UnifiedSidebarItem;
    private ADXRibbonButton FeedbackButton;
    private ADXRibbonButton LogToSalesforceExplorerButton;
    private ADXRibbonButton ConnectSalesforceButton;
    public ADXRibbonMenu MailMergeMenu;
    public ADXRibbonButton LogToSalesforceComposerToggleButton;
    private ADXRibbonButton ConnectSalesforceComposerButton;
    private ADXRibbonTab MailReadRibbonTab;
    private ADXRibbonGroup MailReadRibbonGroup;
    private ADXRibbonButton ConnectSalesforceReadButton;
    private ADXRibbonButton LogToSalesforceReadButton;
    private ADXRibbonButton StartActivationReadButton;
    private ADXRibbonButton StartActivationComposerButton;
    private ADXRibbonTab ExplorerRibbonInlineReplyTab;
    private ADXRibbonGroup InlineReplyRibbonGroup;
    private ADXRibbonButton StartActivationInlineReplyButton;
    private ADXRibbonButton ConnectSalesforceInlineReplyButton;
    public ADXRibbonButton TrackInlineReplyToggleButton;
    public ADXRibbonButton LogToSalesforceInlineReplyToggleButton;
    public ADXRibbonButton TrackedFileInlineReplyButton;
    private ADXOlFormsCollectionItem OfflineNotificationBarItem;
    private ADXRibbonTab ExplorerRibbonCalendarTab;
    private ADXRibbonGroup ExplorerRibbonCalendarGroup;
    private ADXRibbonButton StartActivationButton2;
    private ADXRibbonMenu ElviliaMenu2;
    private ADXRibbonButton MyAccountButton2;
    private ADXRibbonButton MyReportsButton2;
    private ADXRibbonButton PreferencesButton2;
    private ADXRibbonMenuSeparator CalendarMenuSeparator1;
    private ADXRibbonButton InviteColleaguesButton2;
    private ADXRibbonMenuSeparator CalendarMenuSeparator2;
    private ADXRibbonButton HelpButton2;
    private ADXRibbonButton LogoutButton2;
    private ADXRibbonButton FeedbackButton2;
    private ADXRibbonButton ConnectSalesforceButton2;
    private ADXRibbonTab ExplorerRibbonContactsTab;
    private ADXRibbonGroup ExplorerRibbonContactsGroup;
    private ADXRibbonButton StartActivationButton3;
    private ADXRibbonMenu ElviliaMenu3;
    private ADXRibbonButton MyAccountButton3;
    private ADXRibbonButton MyReportsButton3;
    private ADXRibbonButton PreferencesButton3;
    private ADXRibbonMenuSeparator ContactsMenuSeparator1;
    private ADXRibbonButton InviteColleaguesButton3;
    private ADXRibbonMenuSeparator ContactsMenuSeparator2;
    private ADXRibbonButton HelpButton3;
    private ADXRibbonButton LogoutButton3;
    private ADXRibbonButton FeedbackButton3;
    private ADXRibbonButton ConnectSalesforceButton3;
    private ADXRibbonTab ExplorerRibbonTasksTab;
    private ADXRibbonGroup ExplorerRibbonTasksGroup;
    private ADXRibbonButton StartActivationButton4;
    private ADXRibbonMenu ElviliaMenu4;
    private ADXRibbonButton MyAccountButton4;
    private ADXRibbonButton MyReportsButton4;
    private ADXRibbonButton PreferencesButton4;
    private ADXRibbonMenuSeparator TasksMenuSeparator1;
    private ADXRibbonButton InviteColleaguesButton4;
    private ADXRibbonMenuSeparator TasksMenuSeparator2;
    private ADXRibbonButton HelpButton4;
    private ADXRibbonButton LogoutButton4;
    private ADXRibbonButton FeedbackButton4;
    private ADXRibbonButton ConnectSalesforceButton4;
    private ADXRibbonTab ExplorerRibbonNotesTab;
    private ADXRibbonGroup ExplorerRibbonNotesGroup;
    private ADXRibbonButton StartActivationButton5;
    private ADXRibbonMenu ElviliaMenu5;
    private ADXRibbonButton MyAccountButton5;
    private ADXRibbonButton MyReportsButton5;
    private ADXRibbonButton PreferencesButton5;
    private ADXRibbonMenuSeparator NotesMenuSeparator1;
    private ADXRibbonButton InviteColleaguesButton5;
    private ADXRibbonMenuSeparator NotesMenuSeparator2;
    private ADXRibbonButton HelpButton5;
    private ADXRibbonButton LogoutButton5;
    private ADXRibbonButton FeedbackButton5;
    private ADXRibbonButton ConnectSalesforceButton5;
    private ADXRibbonButton SidebarTasksButton;
    private ADXRibbonButton SidebarHomeButton;
    private ADXRibbonButton SidebarContactsButton;
    private ADXRibbonButton SidebarNotesButton;
    private ADXRibbonTab AppointmentRibbonTab;
    public ADXRibbonGroup AppointmentRibbonGroup;
    public ADXRibbonButton CalendarSyncToggleButton;
    public ADXOlFormsCollectionItem CalendarSyncItem;
    private ADXRibbonButton TemplatesButton;
    private ADXRibbonButton TemplatesInlineReplyButton;
    private ADXRibbonButton TemplatesExplorerButton;
    private ADXRibbonButton TemplatesExplorerButton2;
    private ADXRibbonButton TemplatesExplorerButton3;
    private ADXRibbonButton TemplatesExplorerButton4;
    private ADXRibbonButton TemplatesExplorerButton5;
    private ADXRibbonCommand MessageFormatPlainTextCommand;
    private ADXRibbonCommand MessageFormatRichTextCommand;
    private ADXRibbonCommand MessageFormatHTMLCommand;
    private ADXRibbonButton GetStartedButton;
    private ADXRibbonButton GetStartedButton2;
    private ADXRibbonButton GetStartedButton3;
    private ADXRibbonButton GetStartedButton4;
    private ADXRibbonButton GetStartedButton5;
    private ADXRibbonButton TrackedLinkButton;
    private ADXRibbonButton TrackedLinkInlineReplyButton;
    private ADXRibbonButton PreferencesButton;
    private ADXOlFormsCollectionItem GeneralNotificationBarItem;
    private ADXRibbonButton PurchaseComposerButton;
    private ADXRibbonButton PurchaseButton;
    private ADXRibbonButton PurchaseReadButton;
    private ADXRibbonButton PurchaseInlineReplyButton;
    private ADXRibbonButton PurchaseButton2;
    private ADXRibbonButton PurchaseButton3;
    private ADXRibbonButton PurchaseButton4;
    private ADXRibbonButton PurchaseButton5;
    private ADXRibbonButton InsertAvailabilityButton;
    private ADXRibbonButton InsertAvailabilityInlineReplyButton;
    private ADXRibbonButton TemplatesAppointmentButton;
    private ADXRibbonButton LapsedLogoutButton;
    private ADXRibbonButton LapsedLogoutButton2;
    private ADXRibbonButton LapsedLogoutButton3;
    private ADXRibbonButton LapsedLogoutButton4;
    private ADXRibbonButton LapsedLogoutButton5;
    private ADXRibbonButton GetClickToCallInSalesforceButton;

    /// <summary>
    /// Returns the current version of Outlook hosting the add-in
    /// ADXAddinModule::HostApplication property will return a pointer
    /// to Outlook object model root - the Outlook.Application class instance
    /// </summary>
    public Microsoft.Office.Interop.Outlook.Application OutlookApp
    {
        get { return base.HostApplication as Microsoft.Office.Interop.Outlook.Application; }
    }

    /// <summary>
    /// Double-checked creation. The outer null test skips the lock once the kernel exists, and the
    /// inner test stops a second thread that waited on the lock from building another kernel.
    /// AllowNullInjection lets Ninject inject null where a binding supplies it, instead of
    /// throwing. The module is given CurrentInstance and OutlookApp, so the first read must come
    /// after Add-in Express has a current module and a host application.
    /// </summary>
    public IKernel Kernel
    {
        get
        {
            if (_kernelInstance == null)
            {
                lock (_kernelLock)
                {
                    if (_kernelInstance == null)
                    {
                        _kernelInstance = new StandardKernel(new NinjectSettings { AllowNullInjection = true },
                                                            new NinjectModules.AddinInjectModule(CurrentInstance, OutlookApp));
                    }
                }
            }

            return _kernelInstance;
        }
    }

    /// <summary>
    /// Like the properties below, it resolves the service from the kernel on first read and returns
    /// the cached field after that. Whether two reads from different modules share an object
    /// depends on the binding's scope.
    /// </summary>
    private SettingsManager SettingsManager
    {
        get { return _settingsManagerInstance ??
                     (_settingsManagerInstance = Kernel.Get<SettingsManager>()); }
    }
    private BigBrother BigBrother
    {
        get { return _bigBrotherInstance ??
                     (_bigBrotherInstance = Kernel.Get<BigBrother>()); }
    }
    private ElviliaStateMachine StateMachine
    {
        get { return _elviliaStateMachineInstance ??
                     (_elviliaStateMachineInstance = Kernel.Get<ElviliaStateMachine>()); }
    }
    private INetworkStatusManager NetworkStatusManager
    {
        get { return _networkStatusManagerInstance ??
                     (_networkStatusManagerInstance = Kernel.Get<INetworkStatusManager>()); }
    }
    public ExplorerWrapperManager ExplorerWrapperManager
    {
        get { return _explorerWrapperManagerInstance ??
                     (_explorerWrapperManagerInstance = Kernel.Get<ExplorerWrapperManager>()); }
    }
    public InspectorWrapperManager InspectorWrapperManager
    {
        get { return _inspectorWrapperManagerInstance ??
                     (_inspectorWrapperManagerInstance = Kernel.Get<InspectorWrapperManager>()); }
    }
    public MailItemWrapperManager MailItemWrapperManager
    {
        get { return _mailItemWrapperManagerInstance ??
                     (_mailItemWrapperManagerInstance = Kernel.Get<MailItemWrapperManager>()); }
    }
    public AppointmentItemWrapperManager AppointmentItemWrapperManager
    {
        get { return _appointmentItemWrapperManagerInstance ??
                     (_appointmentItemWrapperManagerInstance = Kernel.Get<AppointmentItemWrapperManager>()); }
    }


    /// <summary>
    /// Reads resources keyed by this module's type. InitializeTemplateButtonTutorial uses it to
    /// fetch the templates button glyph.
    /// </summary>
    private System.ComponentModel.ComponentResourceManager ComponentResourceManager
    {
        get { return _componentResourceManagerInstance ??
                     (_componentResourceManagerInstance = new System.ComponentModel.ComponentResourceManager(typeof(ElviliaAddinModule))); }
    }
    /// <summary>
    /// Returns reference to the active IExplorerWrapper object from within the add-in.
    /// </summary>
    public Elvilia.Office.Wrappers.IExplorerWrapper ActiveExplorerWrapper
    {
        // Calls Outlook's ActiveExplorer on each read and maps the result to its wrapper, so the
        // result follows whichever explorer window is active at that moment.
        get { return ExplorerWrapperManager.GetExplorerWrapper(OutlookApp.ActiveExplorer()); }
    }

    /// <summary>
    /// Public, cached the same way as the services above. Shutdown stops the Measure taken straight
    /// from the kernel rather than through this property.
    /// </summary>
    public Measure Measure
    {
        get { return _measureInstance ??
                     (_measureInstance = Kernel.Get<Measure>()); }
    }

    // Held as object, so that the module loads where WPF is absent; only the templates actions
    // need the window's type.
    private object _activeTemplatesWindow;

    /// <summary>
    /// A typed view over the object field. Reading throws InvalidCastException if the field holds
    /// another type, and returns null when it is empty.
    /// </summary>
    private TemplatesWindow ActiveTemplatesWindow
    {
        get { return (TemplatesWindow)_activeTemplatesWindow; }
        set { _activeTemplatesWindow = value; }
    }

    /// <summary>
    /// The exception handlers are hooked first so that failures in visual-style setup or component
    /// creation are already caught and logged. Visual styles are enabled before any Windows Forms
    /// control is made, since they only affect controls created afterwards.
    /// </summary>
    public ElviliaAddinModule()
    {
        this.HandleApplicationExceptions();

        System.Windows.Forms.Application.EnableVisualStyles();

        this.InitializeComponent();
    }


    /// <summary>
    /// Required by Add-in Express - do not modify
    /// the method body
    /// </summary>
    public override System.ComponentModel.IContainer GetContainer()
    {
        // Creates the container on first call and returns that same container on later calls.
        if (this.components == null)
        {
            this.components = new System.ComponentModel.Container();
        }
        return components;
    }
    /// <summary>
    /// Required by Add-in Express - do not modify
    /// the method body
    /// </summary>
    [ComRegisterFunction()]
    public static void AddinRegister(Type t)
    {
        // Runs when the assembly is registered for COM and defers all registry work to Add-in
        // Express. The unregister function below is its counterpart.
        ADXAddinModule.ADXRegister(t);
    }
    /// <summary>
    /// Required by Add-in Express - do not modify
    /// the method body
    /// </summary>
    [ComUnregisterFunction()]
    public static void AddinUnregister(Type t)
    {
        ADXAddinModule.ADXUnregister(t);
    }

    /// <summary>
    /// Adds nothing to the base behaviour. It is kept as a place to extend control removal.
    /// </summary>
    public override void UninstallControls()
    {
        base.UninstallControls();
    }

    #region Exception catching and profiling

    /// <summary>
    /// Hooks three process-wide sinks. The first is task exceptions no one observed, the second is
    /// exceptions that reach the AppDomain, and the third is exceptions on Windows Forms threads.
    /// </summary>
    [SuppressMessage("Elvilia.Gendarme.Rules", "AlwaysWrapDelegateInEventSubscriptionRule")]
    private void HandleApplicationExceptions()
    {
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += Safe.Wrap<UnobservedTaskExceptionEventArgs>((s, args) =>
        {
            if (args != null)
            {
                if (args.Exception != null && args.Exception.InnerExceptions != null)
                {
                    // Each inner exception of the aggregate is logged on its own as a warning.
                    foreach (var ex in args.Exception.InnerExceptions)
                    {
                        Logger.Warn("Unobserved task exception: " + ex);
                    }
                }

                // Marking the exception observed stops the runtime's unobserved-exception policy
                // from escalating it. This runs even when there are no inner exceptions to log.
                args.SetObserved();
            }
        });

        AppDomain.CurrentDomain.UnhandledException +=
            new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        System.Windows.Forms.Application.ThreadException +=
            new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
    }

    /// <summary>
    /// Handles exceptions raised on Windows Forms message loops. The empty catch keeps a failing
    /// logger from throwing out of the handler.
    /// </summary>
    void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        if (e == null)
        {
            return;
        }

        try
        {
            Logger.Error("Unhandled thread exception", e.Exception);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The cast throws if the thrown object is not an Exception, and the outer catch then logs that
    /// failure. For a terminating exception it logs Fatal and also writes the message and stack
    /// trace to the Windows event log. For a non-terminating one it only logs Error.
    /// </summary>
    void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e == null)
        {
            return;
        }

        // Records whether the Fatal entry was actually written. If Logger.Fatal succeeds and the
        // event-log write then throws, isFatal is true and the outer catch logs Error. If
        // Logger.Fatal itself throws, isFatal stays false and a later failure is logged as Fatal.
        bool isFatal = false;

        try
        {
            var ex = (Exception) e.ExceptionObject;

            try
            {
                if (e.IsTerminating)
                {
                    Logger.Fatal("Domain encountered unhandled exception", ex);
                    isFatal = true;
                }
                else
                {
                    Logger.Error("Domain encountered unhandled exception", ex);
                }
            }
            catch
            {
            }

            if (e.IsTerminating)
            {
                using (var log = new EventLogHelper())
                {
                    log.WriteEntry(
                        "An application error occurred. Please contact the adminstrator with the following information:\n\n" 
                        + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace, 
                        "Elvilia for Outlook",
                        EventLogHelper.LogLevel.Error);
                }
            }
        }
        catch (Exception err)
        {
            try
            {
                if (e.IsTerminating && !isFatal)
                {
                    Logger.Fatal("Exception writing Fatal error", err);
                }
                else
                {
                    Logger.Error("Exception writing unhandled exception", err);
                }
            }
            catch
            {
            }
        }
    }
    #endregion

    /// <summary>
    /// Handles the add-in's startup-complete event. The version must be read before the logger and
    /// AppClient are set up, because both copy _currentVersion. The two UserModelUpdated
    /// subscriptions run in the order added: the logger is re-initialized first, then the UI is
    /// invalidated. Anything that throws here is logged, and the rest of the try block is skipped.
    /// </summary>
    private void ElviliaAddinModule_AddinStartupComplete(object sender, EventArgs e)
    {
        try
        {
            _dummy = new System.Windows.Forms.Control(); // create a window handle so the internal state management works
            InitializeFolders();
            InitializeAdxLog();

            _currentVersion = EnvironmentHelper.GetApplicationVersion<ElviliaAddinModule>().ToString();

            InitializeLumberjackLogger();
            SettingsManager.UserModelUpdated += Safe.Wrap<UserModelUpdatedEventArgs>((s, args) =>
                InitializeLumberjackLogger());

            AppClient.ClientVersionString = _currentVersion;
            // Gives the Chromium controller the Dispatcher bound in the kernel.
            ChromiumController.Dispatcher = Kernel.Get<Dispatcher>();

            StartUpdaterAndInitializeBigBrotherClient();

            SettingsManager.UserModelUpdated += Safe.Wrap<UserModelUpdatedEventArgs>((s, args) => TryInvalidateUI());

            ConfigureStateMachineCallbacks();

            // Made now rather than on first use: each wraps the windows already open and subscribes
            // to Outlook's window events when made, so no window goes without its wrapper.
            _explorerWrapperManagerInstance = Kernel.Get<ExplorerWrapperManager>();
            // The wrapper managers are created on the host thread, before the background task
            // starts.
            _inspectorWrapperManagerInstance = Kernel.Get<InspectorWrapperManager>();

            // Run anything that may take a while
            Task.Factory.StartNew("Longer running init",
                () =>
                {
                    try
                    {
                        // These run off the host thread so that Outlook's startup is not held up.
                        EnsureImageReferencesAllowed();
                        InitializeMetrics();
                        InitializeDiagnostics();

                        // An authenticated user resumes the session directly without going through
                        // the Authenticate trigger, so OnAuthenticated is called here and not by
                        // the state machine's entry callback.
                        if (SettingsManager.IsUserAuthenticated)
                        {
                            EnableSidebar();

                            var userModel = SettingsManager.User;

                            // With DoNotUpdate set, no OAuth refresh or user fetch happens.
                            // Triggering UserModelUpdated still makes the subscribers
                            // re-initialize the logger and refresh the UI from the stored model.
                            if (!userModel.DoNotUpdate)
                            {
                                // The OAuth refresh comes before UpdateUser, so the user fetch
                                // runs after a refresh attempt.
                                SettingsManager.RefreshOAuth();
                                UpdateUser(userModel);
                            }
                            else
                            {
                                SettingsManager.TriggerUserModelUpdated();
                            }

                            OnAuthenticated();
                        }
                        else
                        {
                            StartAuthentication();
                        }
                    }
                    catch (Exception err)
                    {
                        Logger.Error("Startup Task Exception", err);
                    }
                });
        }
        catch (Exception err)
        {
            Logger.Error("Startup Exception", err);
        }

        // Set outside the try, so even a failed startup marks the module initialized and triggers
        // a UI refresh. The background task may still be running at this point.
        _addinInitialized = true;
        TryInvalidateUI();
    }

    /// <summary>
    /// Stops the metrics measure when Outlook begins shutting the add-in down.
    /// </summary>
    private void ElviliaAddinModule_AddinBeginShutdown(object sender, EventArgs e)
    {
        Kernel.Get<Measure>().Stop();
    }

    /// <summary>
    /// Expects ActiveTemplatesWindow to be set before the call, because the tutorial takes whatever
    /// the window field holds. GetObject returns null for a missing resource. The Bitmap cast
    /// throws if the resource has another type.
    /// </summary>
    private void InitializeTemplateButtonTutorial()
    {
        var buttonTutorial = this.Kernel.Get<TemplateButtonTutorial>();
        buttonTutorial.TemplatesWindow = this.ActiveTemplatesWindow;
        buttonTutorial.TemplatesButton = this.TemplatesExplorerButton;
        buttonTutorial.OriginalIcon = (Bitmap)ComponentResourceManager.GetObject("TemplatesExplorerButton.Glyph");
        buttonTutorial.Start();
    }

    /// <summary>
    /// Runs at startup and again on every UserModelUpdated event. When preferences hold no install
    /// token, a new one is generated on each call, because the generated value is not saved here.
    /// With no user, the identity fields are nulled so entries after logout carry no earlier user's
    /// id. Initialize is called last, after all fields are set.
    /// </summary>
    private void InitializeLumberjackLogger()
    {
        LumberjackLogger.ClientVersionString = _currentVersion;
        LumberjackLogger.InstallToken = SettingsManager.Preferences.InstallToken
                                        ?? InstallTokenHelper.GenerateInstallToken();

        var userModel = SettingsManager.User;

        if (userModel != null)
        {
            LumberjackLogger.UserId = userModel.Id;
            LumberjackLogger.UserEmail = userModel.Email;
            LumberjackLogger.UserDomain = userModel.Domain;
        }
        else
        {
            LumberjackLogger.UserId = null;
            LumberjackLogger.UserEmail = null;
            LumberjackLogger.UserDomain = null;
        }

        LumberjackLogger.Initialize();
    }

    /// <summary>
    /// Handle any state transition logic.
    /// </summary>
    private void ConfigureStateMachineCallbacks()
    {
        // On to the authenticated state
        StateMachine.Configure(States.Authenticated)
            .OnEntryFrom(Triggers.Authenticate, () =>
                             Task.Factory.StartNew("auth completed tasks", OnAuthenticated));

        // On to the authentication state
        StateMachine.Configure(States.NotAuthenticated)
            .OnEntryFrom(Triggers.Unauthenticate, Safe.Wrap(() =>
                {
                    _trialStartedListener.Stop();
                    _contractChangedListener.Stop();
                    _mailMergeProcessor.Stop();
                    _eventNotificationScheduler.Stop();
                    _tokenRefreshProcessor.Stop();

                    if (_replySyncInitializer != null)
                    {
                        _replySyncInitializer.Stop();
                    }

                    if (_agentManager != null)
                    {
                        _agentManager.StopAgent();
                    }
                }));
    }

    /// <summary>
    /// Called from the startup background task. The crash check runs synchronously, the load-time
    /// test is started asynchronously, and the memory-usage loop is started last.
    /// </summary>
    private void InitializeDiagnostics()
    {
        Kernel.Get<DetectOutlookCrashContext>().Execute();
        Kernel.Get<AddinLoadTimeTestContext>().ExecuteAsync();
        StartMemoryUsageLoop();
    }
    /// <summary>
    /// Calling this again stops the running loop and starts a new one with a freshly resolved
    /// monitor context. The monitor then runs once an hour.
    /// </summary>
    private void StartTryToUploadLogsLoop()
    {
        if (_logUploadLoop != null)
        {
            _logUploadLoop.Stop();
        }

        var logUploadMonitorContext = Kernel.Get<LogUploadMonitorContext>();
        _logUploadLoop = new LoopedActionContext(logUploadMonitorContext.Execute, TimeSpan.FromHours(1), "UploadLogsLoop");
        _logUploadLoop.ExecuteAsync();
    }
    /// <summary>
    /// Runs every 20 minutes. The lambda reads SettingsManager.User on each run, so every pass uses
    /// the current user model rather than the one present when the loop was created.
    /// </summary>
    private void StartUserUpdateLoop()
    {
        if (_userUpdateLoop != null)
        {
            _userUpdateLoop.Stop();
        }

        _userUpdateLoop = new LoopedActionContext(() => UpdateUser(this.SettingsManager.User),
            TimeSpan.FromMinutes(20), "UpdateUserLoop");
        _userUpdateLoop.ExecuteAsync();
    }
}
}
