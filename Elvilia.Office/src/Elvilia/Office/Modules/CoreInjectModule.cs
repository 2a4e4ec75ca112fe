/*
 * Registers the application's Ninject bindings. Load binds the database, retry processor,
 * dispatcher, services and view models directly, then calls Prepare helpers that each register one
 * area: telemetry client, metrics, settings and user state, messaging client, helpers, network
 * status, reply sync and mail merge. Several bindings hand out existing process-wide instances, so
 * the container shares them instead of constructing them. Others are singletons, and the rest use
 * Ninject's default transient scope, which gives a new object on each request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Ninject.Modules;
using Elvilia.BigBrotherClient;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Net;
using Elvilia.Office.Contexts;
using Elvilia.Office.Contexts.ReplySync;
using Elvilia.Office.Helpers;
using Elvilia.Office.Manager;
using Elvilia.Office.Presentation;
using Elvilia.Office.Presentation.Preferences;
using Elvilia.Office.Services;
using Elvilia.Services;
using Elvilia.StateMachine;

namespace Elvilia.Office.Modules
{

    /// <summary>
    /// Core module instructing Ninject how to make objects.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CoreInjectModule : NinjectModule
    {
        #region NinjectModule overrides

        public override void Load()
        {
            // Database
            Bind<SQLite>().ToConstant(SQLite.Instance);
            Bind<IRetryJobProcessor>().To<RetryJobProcessor>().InSingletonScope();

            // Dispatcher.CurrentDispatcher is read once, when Load runs, so every consumer gets
            // the dispatcher of the thread that loaded this module, not of the thread that later
            // resolves it.
            Bind<Dispatcher>().ToConstant(Dispatcher.CurrentDispatcher);

            Bind<MessageService>().ToSelf();
            Bind<UserService>().ToSelf();
            Bind<UserPreferencesService>().ToSelf();

            // VM's
            Bind<PreferencesViewModel>().ToSelf();

            // IOnboardingWindow
            // Made by a factory method, so that the bindings load where WPF is absent (the agent under Mono).
            Bind<IOnboardingWindow>().ToMethod(context => Kernel.Get<OnboardingWindow>());

            PrepareBigBrotherClient();
            PrepareMetrics();
            PrepareSettingsAndState();
            PreparePubnub();
            PrepareHelpers();
            PrepareNetworkStatusManager();
            PrepareReplySync();
            PrepareMailMerge();
        }

        #endregion

        #region Helper Methods

        private void PrepareBigBrotherClient()
        {
            Bind<BigBrother>().ToConstant(BigBrother.Instance);
        }

        private void PrepareMetrics()
        {
            // Every request for Measure gets one shared AsyncMeasure instance.
            Bind<Measure>().To(typeof(AsyncMeasure)).InSingletonScope();
            Bind<MetricTracer>().ToSelf().InSingletonScope();
        }

        private void PrepareReplySync()
        {
            Bind<SyncReplyService>().ToSelf();
            Bind<ReplySyncContext>().ToSelf();
            // This int binding applies only to int parameters of ReplySyncContext, which receive
            // 500; other consumers of int are unaffected.
            Bind<int>().ToConstant(500).WhenInjectedInto<ReplySyncContext>();

            // Reply Sync Initialization
            Bind<TimeSpan>().ToConstant(TimeSpan.FromMinutes(5)).WhenInjectedInto<ReplySyncInitializer>();
            Bind<ReplySyncInitializer>().ToSelf().InSingletonScope();
        }

        private void PrepareMailMerge()
        {
            Bind<MailMergeService>().ToSelf();
            Bind<ProcessMailMergeContext>().ToSelf();
            // The injected factory creates a new ProgressWindowHelper on each call, so each caller
            // gets its own progress window rather than a shared one.
            Bind<Func<IProgressWindow>>().ToMethod((context) => () => new ProgressWindowHelper());
        }

        private void PrepareSettingsAndState()
        {
            // The manager is captured once. The ToMethod lambdas below read Preferences, User and
            // User.Push from it on each resolution, so they return whatever the manager holds at
            // that moment rather than a snapshot taken during Load.
            SettingsManager settingsManager = SettingsManager.Instance;

            Bind<SettingsManager>().ToConstant(settingsManager);
            Bind<LocalPreferences>().ToMethod(
                context => settingsManager.Preferences);
            // LocalPreferences and LocalPreferencesModel both resolve to the same Preferences
            // object.
            Bind<LocalPreferencesModel>().ToMethod(
                    context => settingsManager.Preferences);
            Bind<Data.Models.ElviliaModel.UserModel>().ToMethod(
                context => settingsManager.User);
            Bind<Data.Models.ElviliaModel.PushModel>().ToMethod(
                context => settingsManager.User.Push);

            Bind<ElviliaStateMachine>().ToSelf().InSingletonScope();
        }

        private void PreparePubnub()
        {
            Bind<PubnubClient>().ToSelf().InSingletonScope();
        }

        private void PrepareNetworkStatusManager()
        {
            Bind<INetworkStatusManager>().ToConstant(NetworkStatusManager.Instance);
        }

        private void PrepareHelpers()
        {
            Bind<DnsHelper>().ToSelf();
        }

        #endregion
    }
}
