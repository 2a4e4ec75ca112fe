using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using AddinExpress.MSO;
using Ninject;
using Ninject.Parameters;
using PelvaBex;
using Elvilia.Contexts;
using Elvilia.Helpers;
using Elvilia.Office.Helpers;
using Elvilia.Office.Modules;
using Elvilia.Office.Outlook.Addin.Contexts.Diagnostics;
using Elvilia.Office.Outlook.Addin.Contexts.Update;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Outlook.Addin.Services;
using Elvilia.Office.Outlook.Addin.Tutorials;
using Elvilia.Office.Wrappers;

namespace Elvilia.Office.Outlook.Addin.Modules
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The add-in's bindings: the shared ones of CoreInjectModule, plus the module and the Outlook
    /// it runs in, the wrapper managers, the updater, the agent's monitor and the in-process
    /// Redemption session.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AddinInjectModule : CoreInjectModule
    {
        /// <summary>
        /// The agent's exe (without ".exe"), beside the add-in; AgentManager starts it under this
        /// name and the monitor watches for it.
        /// </summary>
        private const string AgentProcessName = "PelvaBex";

        private readonly ElviliaAddinModule _addinModule;
        private readonly Outlook.Application _application;

        public AddinInjectModule(ElviliaAddinModule addinModule, Outlook.Application application)
        {
            _addinModule = addinModule;
            _application = application;
        }

        public override void Load()
        {
            // The shared bindings load first, so Dispatcher is captured on the thread that builds
            // the kernel (the UI thread, in AddinStartupComplete).
            base.Load();
            PrepareAddin();
            PrepareManagers();
            PrepareDiagnostics();
            PrepareTutorials();
            PrepareUpdater();
            PrepareAgent();
            PrepareRDOSession();
        }

        private void PrepareAddin()
        {
            Bind<ElviliaAddinModule>().ToConstant(_addinModule);
            Bind<Outlook.Application>().ToConstant(_application);
            Bind<ADXOutlookAppEvents>().ToConstant(_addinModule.OutlookAppEvents);
            // Read at each request: the explorer the user works in changes.
            Bind<IExplorerWrapper>().ToMethod(context => _addinModule.ActiveExplorerWrapper);
        }

        /// <summary>
        /// One of each: the explorer wrappers are handed the mail item and inspector managers, and
        /// every wrapper must find the same wrappers there.
        /// </summary>
        private void PrepareManagers()
        {
            Bind<ExplorerWrapperManager>().ToSelf().InSingletonScope();
            Bind<InspectorWrapperManager>().ToSelf().InSingletonScope();
            Bind<MailItemWrapperManager>().ToSelf().InSingletonScope();
            Bind<AppointmentItemWrapperManager>().ToSelf().InSingletonScope();
            // Its guard against subscribing twice is per instance, and OnAuthenticated asks for it
            // after every sign-in.
            Bind<TrialNotificationsManager>().ToSelf().InSingletonScope();
        }

        private void PrepareDiagnostics()
        {
            // At most one memory dump a day while memory stays high.
            Bind<TimeSpan>().ToConstant(TimeSpan.FromDays(1)).WhenInjectedInto<MemoryUsageTestContext>();
        }

        private void PrepareTutorials()
        {
            // The templates button suggests templates a week after install.
            Bind<TimeSpan>().ToConstant(TimeSpan.FromDays(7)).WhenInjectedInto<TemplateButtonTutorial>();
        }

        /// <summary>
        /// MSI installs look for a newer version now and then; after a failed update they look
        /// again sooner. Each timer is a factory of one-shot timers, so every round waits anew.
        /// </summary>
        private void PrepareUpdater()
        {
            Bind<RunUpdateContext>().ToSelf();
            Bind<MsiService>().ToSelf();
            Bind<AdxLoaderManifestContext>().ToSelf();
            // The loader manifest is in the add-in's install folder, which the installer is handed too.
            Bind<string>().ToConstant(AssemblyHelpers.ExecutingAssemblyDirectory()).WhenInjectedInto<AdxLoaderManifestContext>();

            Func<IObservable<long>> updateTimer = () => Observable.Timer(TimeSpan.FromHours(4));
            Func<IObservable<long>> updateFailTimer = () => Observable.Timer(TimeSpan.FromMinutes(30));
            // The two timers have the same type, so they are told apart by parameter name.
            Bind<UpdateContext>().ToMethod(context => Kernel.Get<MsiUpdateContext>(
                new ConstructorArgument("updateTimer", updateTimer),
                new ConstructorArgument("updateFailTimer", updateFailTimer)));
        }

        private void PrepareAgent()
        {
            // A new monitor for each AgentManager; it looks for the agent every three seconds.
            Bind<ProcessMonitor>().ToMethod(context => new ProcessMonitor(TimeSpan.FromSeconds(3), AgentProcessName));
        }

        /// <summary>
        /// Reply sync runs in Outlook's process when the agent does not, on Redemption's session
        /// over Outlook's own MAPI session.
        /// </summary>
        private void PrepareRDOSession()
        {
            Bind<IRDOSessionProvider>()
                .To<RDOSessionHelper>()
                .InSingletonScope();
            Bind<Func<IRDOSessionProvider>>()
                .ToMethod(context => () => Kernel.Get<IRDOSessionProvider>());
        }
    }
}
