/*
 * Runs the agent as a dispatcher message loop and turns how that loop ends into an exit code. Run
 * first prepares the process: visual styles, the config file path, and global exception handlers.
 * It then builds a Ninject kernel and starts the process monitor, the retry worker and reply sync,
 * and blocks in Dispatcher.Run. When the monitored process closes, Shutdown exits the dispatcher
 * so Run returns 0, and any exception during setup or the loop makes it return -1. The _kernel and
 * _dispatcher fields are set in Initialize and used later by Shutdown.
 */
namespace Elvilia.Office.Outlook.Agent
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Data;
    using Data.Models;
    using static Data.Models.ElviliaModel;
    using Data.Settings;
    using Helpers;
    using NLog;
    using Ninject;
    using Ninject.Modules;
    using Office.Manager;
    using Modules;
    using PelvaBex;
    using Elvilia.Helpers;

    [ExcludeFromCodeCoverage]
    public class Agent
    {
        /// <summary>
        /// Created lazily by the Logger property on first use and shared by every instance.
        /// </summary>
        private static Logger _logger;
        private IKernel _kernel;
        private Dispatcher _dispatcher;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }
        
        /// <summary>
        /// Must run in ApartmentState.STA thread.
        /// </summary>
        public int Run()
        {
            // Set to 0 only when Dispatcher.Run returns normally, and to -1 when any step throws.
            int exitCode;
            try
            {
                InitializeEnvironment();

                Initialize();

                // Blocks this thread until Shutdown makes the dispatcher exit.
                Dispatcher.Run();

                exitCode = 0;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers only see the -1 exit code.
                Logger.Error("Unexpected exception during agent execution", ex);
                exitCode = -1;
            }

            Logger.Info("Exiting with code {0}", exitCode);

            return exitCode;
        }

        private void InitializeEnvironment()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // Make sure we read the proper config file.
            const string configFileName = "Elvilia.Office.Outlook.Addin.dll.config";
            var assemblyDirectory = AssemblyHelpers.ExecutingAssemblyDirectory(false);
            var currentConfig = Path.Combine(assemblyDirectory, configFileName);
            // This has to come before Initialize, which reads settings, because configuration that
            // is already loaded is not read again from the new path.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", currentConfig);

            // Registered before Initialize, so exceptions from background work that Initialize
            // starts are already handled.
            HandleApplicationExceptions();
        }

        private void Initialize()
        {
            // Runs before the kernel is built, so the logger has the user and install-token values
            // before any service starts.
            InitializeLumberjackLogger();
            InitializeClientVersion();
            _kernel = new StandardKernel(new AgentInjectModule());

            _dispatcher = _kernel.Get<Dispatcher>();
            // Handled is left unset, so this handler only logs the exception and does not suppress
            // it.
            _dispatcher.UnhandledException += (sender, args) => Logger.Error("Unexpected exception during agent dispatcher execution", args.Exception);

            // The monitor starts first, so a missing Outlook process throws before the retry
            // worker or reply sync is started.
            InitializeMonitor();
            InitializeRetryProcessor();
            InitializeReplySync();
        }

        private void InitializeClientVersion()
        {
            Elvilia.Net.AppClient.ClientVersionString = Office.Helpers.EnvironmentHelper.GetApplicationVersion<Agent>().ToString();
        }

        private void InitializeMonitor()
        {
            var monitor = _kernel.Get<ProcessMonitor>();

            monitor.Start();
            // Checked after Start. If the process is not open, the exception reaches Run's catch
            // and the agent exits with -1.
            if (!monitor.IsProcessOpen)
            {
                throw new InvalidOperationException("Outlook must be open for the agent to run");
            }

            // Shutdown is wired up only after Outlook has been confirmed open.
            monitor.ProcessClosed +=
                Safe.Wrap((sender, args) => Shutdown());
        }

        private void InitializeReplySync()
        {
            _kernel.Get<ReplySyncInitializer>().Initialize();
        }

        private void InitializeRetryProcessor()
        {
            _kernel.Get<IRetryJobProcessor>().StartBackgroundWorker();
        }

        private void InitializeLumberjackLogger()
        {
            LumberjackLogger.IsExternalContext = true;

            var settingsManager = SettingsManager.Instance;
            
            UserModel user = settingsManager.User;
            // Copies the stored user's domain, id and email onto the static logger.
            LumberjackLogger.UserDomain = user.Domain;
            LumberjackLogger.UserId = user.Id;
            LumberjackLogger.UserEmail = user.Email;

            // When the preferences hold no install token, a new one is generated. In this method
            // it is only assigned to the logger and not stored in the preferences.
            if (settingsManager.Preferences.InstallToken == null)
            {
                LumberjackLogger.InstallToken = InstallTokenHelper.GenerateInstallToken();
            }
            else
            {
                LumberjackLogger.InstallToken = settingsManager.Preferences.InstallToken;
            }
        }

        private void Shutdown()
        {
            Logger.Info("Shutting down agent");
            // Ends every pushed frame so that Dispatcher.Run in Run returns and the agent exits
            // with code 0.
            Dispatcher.ExitAllFrames();
            _dispatcher.InvokeShutdown();
            // Mono's InvokeShutdown only marks the dispatcher; an empty operation wakes its loop to
            // finish the shutdown.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { }));
        }

        /// <summary>
        /// Assigns handlers for any unhandled application or domain exceptions
        /// </summary>
        private void HandleApplicationExceptions()
        {
            // After each inner exception is logged, SetObserved is called so the runtime does not
            // treat it as an unhandled task failure. Null arguments are skipped.
            TaskScheduler.UnobservedTaskException +=
                Safe.Wrap<UnobservedTaskExceptionEventArgs>((s, args) =>
                    {
                        if (args != null)
                        {
                            if (args.Exception != null && args.Exception.InnerExceptions != null)
                            {
                                foreach (var innerException in args.Exception.InnerExceptions)
                                {
                                    Logger.Warn("Unobserved task exception: " + innerException);
                                }
                            }

                            args.SetObserved();
                        }
                    });

            AppDomain.CurrentDomain.UnhandledException +=
                CurrentDomain_UnhandledException;
            System.Windows.Forms.Application.ThreadException +=
                Application_ThreadException;
        }

        /// <summary>
        /// A failure while logging is swallowed so this handler never throws.
        /// </summary>
        private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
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

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Records whether the Fatal entry was written, so the outer catch knows if a
            // terminating error still needs a Fatal entry.
            var isFatal = false;

            try
            {
                // If the thrown object is not an Exception, this cast throws, and the outer catch
                // logs that failure instead.
                Exception ex = (Exception)e.ExceptionObject;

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

                // Only terminating exceptions reach the Windows event log. This sits outside the
                // inner try, so a failure here falls to the outer catch.
                if (e.IsTerminating)
                {
                    using (var log = new EventLogHelper())
                    {
                        log.WriteEntry("An application error occurred. Please contact the adminstrator with the following information:\n\n" +
                            ex.Message + "\n\nStack Trace:\n" + ex.StackTrace, "Elvilia for Outlook", EventLogHelper.LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Once the Fatal entry has gone out, a later failure such as the event log
                    // write is logged only as an error.
                    if (e.IsTerminating && !isFatal)
                    {
                        // It is now worse off than we were before because we are logging this as just an error.
                        Logger.Fatal("Exception writing Fatal error", ex);
                    }
                    else
                    {
                        Logger.Error("Exception writing unhandled exception", ex);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
