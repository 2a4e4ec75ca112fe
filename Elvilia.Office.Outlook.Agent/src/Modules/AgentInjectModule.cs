/*
 * Adds the agent's Outlook process monitor and RDOSession provider on top of the core Ninject
 * bindings, which Load applies first. The provider is a singleton, so direct requests and the Func
 * factory share one cached session.
 */
namespace Elvilia.Office.Outlook.Agent.Modules
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using PelvaBex;
    using Helpers;
    using Ninject;
    using Ninject.Modules;
    using Office.Helpers;
    using Office.Modules;

    [ExcludeFromCodeCoverage]
    public class AgentInjectModule : CoreInjectModule
    {
        public override void Load()
        {
            base.Load();
            PrepareMonitor();
            PrepareRDOSession();
        }

        private void PrepareMonitor()
        {
            // A new monitor is built on each request, using a three-second TimeSpan and the
            // process name OUTLOOK.
            Bind<ProcessMonitor>().ToMethod(context => new ProcessMonitor(TimeSpan.FromSeconds(3), "OUTLOOK"));
        }

        private void PrepareRDOSession()
        {
            Bind<IRDOSessionProvider>()
                .To<AgentRDOSessionProvider>()
                .InSingletonScope();
            // The factory resolves from the kernel at each call rather than once at binding time.
            Bind<Func<IRDOSessionProvider>>()
                .ToMethod(context => () => Kernel.Get<IRDOSessionProvider>());
        }
    }
}
