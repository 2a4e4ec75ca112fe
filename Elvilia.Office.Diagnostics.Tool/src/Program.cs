/*
 * Runs one diagnostic test suite chosen on the command line and returns its result as the process
 * exit code. Main parses the arguments into a RunArgs holding a suite type and creates that type
 * by reflection. It then fills the shared settings and the Lumberjack logging context before
 * calling Run. Any exception along this path is logged through NLog and becomes exit code -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Diagnostics.Tool.TestSuites.HealthCheck;
using Elvilia.Office.Diagnostics.TestSuite;

namespace Elvilia.Office.Diagnostics.Tool
{
    public class Program
    {
        /// <summary>
        /// Used when no argument is given; the assembly of this type is also where suites named on
        /// the command line are looked up.
        /// </summary>
        private static readonly Type DefaultTestSuiteType = typeof (HealthCheckTestSuite);

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger("ElviliaDiagnostics.Program")); }
        }

        [STAThread]
        public static int Main(string[] args)
        {
            int status;
            try
            {
                var runArgs = ParseArgs(args);
                var suite = CreateTestSuite(runArgs.TestSuiteType);
                InitializeElviliaInterop();
                status = suite.Run();
            }
            catch (Exception ex)
            {
                // A suite name with no match (First throws), a type without a public parameterless
                // constructor, or a type that does not implement ITestSuite all end here.
                status = -1;
                Logger.Error(ex);
            }
            return status;
        }

        private static RunArgs ParseArgs(string[] args)
        {
            // Only args[0] is read and any further arguments are ignored. It is compared
            // case-sensitively with the simple type name, without namespace, and the first match
            // wins; for example, "HealthCheckTestSuite" picks the default type explicitly.
            return new RunArgs
                {
                    TestSuiteType = args.Length > 0
                        ? LoadableTypes(typeof (HealthCheckTestSuite).Assembly).First(t => t.Name == args[0])
                        : DefaultTestSuiteType
                };
        }

        /// <summary>
        /// Types whose base lives in an assembly this runtime lacks (the WPF window where WPF is
        /// absent) are left out, so the other suites can still be chosen.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that failed to load appear as null entries in ex.Types.
                return ex.Types.Where(t => t != null);
            }
        }

        private static ITestSuite CreateTestSuite(Type testSuiteType)
        {
            return (ITestSuite) Activator.CreateInstance(testSuiteType);
        }

        private static void InitializeElviliaInterop()
        {
            var prefs = SettingsManager.Instance.Preferences;
            // A token is generated only when the preferences have none, so an existing token is
            // kept.
            prefs.InstallToken = prefs.InstallToken ?? InstallTokenHelper.GenerateInstallToken();

            LumberjackLogger.IsExternalContext = true;
            LumberjackLogger.ClientVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            LumberjackLogger.InstallToken = prefs.InstallToken;

            var user = SettingsManager.Instance.User;
            if (user != null)
            {
                LumberjackLogger.UserId = user.Id;
                LumberjackLogger.UserEmail = user.Email;
                LumberjackLogger.UserDomain = user.Domain;

            }
            else
            {
                // With no user, the three fields are set to null explicitly rather than left at
                // whatever they held.
                LumberjackLogger.UserId = null;
                LumberjackLogger.UserEmail = null;
                LumberjackLogger.UserDomain = null;
            }

            // Called only after every Lumberjack property above has been assigned.
            LumberjackLogger.Initialize();
        }

        private class RunArgs
        {
            public Type TestSuiteType { get; set; }
        }
    }
}
