/*
 * Runs a fixed, static list of health-check tests on a background task and turns their progress
 * into a plain-text log and a colour-coded list bound to the WPF window. StartDiagnostic runs each
 * test in order. It forwards each test's status events and its completion through AddStatus.
 * AddStatus writes to the log buffer and NLog, then marshals the list update onto the captured
 * Dispatcher. After the last test, EndDiagnostic runs the log upload context and sets the closing
 * Instruction from the worst result.
 */
namespace Elvilia.Office.Diagnostics.Tool.TestSuites.HealthCheck
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Contexts;

    using static Elvilia.Data.Models.ElviliaModel;
    using Data.Settings;

    using Helpers;

    using Install;

    using NLog;

    using Services;

    [ExcludeFromCodeCoverage]
    // ReSharper disable once ClassNeverInstantiated.Global
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first use by the Logger property; it is static, so all view models share the
        /// one logger.
        /// </summary>
        private static Logger _logger;
        /// <summary>
        /// Built once in the static constructor and shared by every instance, so the same test
        /// objects are reused on each run.
        /// </summary>
        private static readonly ITest[] Tests;
        /// <summary>
        /// Maps each result level to the colour of its line in TestStatusList; AddStatus reads it
        /// with the indexer, so a TestResult without an entry here would throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<TestResult, Color> MessageColorMap;
        /// <summary>
        /// Accumulates every status line for GetTestLog; it is appended from the background task
        /// and never cleared, so a second run's lines follow the first run's.
        /// </summary>
        private readonly StringBuilder _testLog;
        private string _instruction;

        /// <summary>
        /// Gets the logger.
        /// </summary>
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger("ElviliaDiagnostics.HealthCheck")); }
        }

        /// <summary>
        /// Captured in the constructor as the creating thread's dispatcher, so the view model must
        /// be built on the UI thread for AddStatus to update the bound list there.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        public UploadLogsContext UploadLogsContext { get; set; }

        /// <summary>
        /// The test result status.
        /// </summary>
        public ObservableCollection<KeyValuePair<Color, string>> TestStatusList { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; EndDiagnostic
        /// sets it from the background task.
        /// </summary>
        public string Instruction
        {
            get
            {
                return _instruction;
            }

            set
            {
                _instruction = value;
                FirePropertyChanged("Instruction");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainViewModel()
        {
            InitializeElviliaInterop();
            _testLog = new StringBuilder();
            TestStatusList = new ObservableCollection<KeyValuePair<Color, string>>();
            Dispatcher = Dispatcher.CurrentDispatcher;
            Instruction = "Please press \"Run Tests\" to begin.";
        }

        public void StartDiagnostic()
        {
            Instruction = "Running tests";
            Logger.Info("Start");
            // The test loop runs on a thread-pool task so the UI stays responsive; StartDiagnostic
            // returns as soon as the task is queued.
            Task.Factory.StartNew(
                () =>
                    {
                        // Tests execute in order, so worstResult holds the severity of the worst test.
                        int worstResult = 0;
                        foreach (var test in Tests)
                        {
                            AddStatus(TestResult.Info, "Begin test {0}", test.GetType().Name);
                            // The handler is attached just before Run and removed right after, so
                            // a test's status events reach the list only while this loop is
                            // running that test.
                            EventHandler<StatusChangedEventArgs> onStatusChanged = (o, args) => AddStatus(args.NewStatus.Level, "{0}", args.NewStatus.Message);
                            test.StatusChanged += onStatusChanged;
                            test.Run();
                            test.StatusChanged -= onStatusChanged;
                            // Keeps the larger integer value of the enum; e.g. if one test ends
                            // with a result whose value is 2 and the rest with 1, worstResult ends
                            // at 2 and EndDiagnostic gets that result.
                            worstResult = Math.Max(worstResult, (int)test.Result);
                            AddStatus(test.Result, "Completed test {0}. Result: {1}", test.GetType().Name, test.Result);
                        }

                        EndDiagnostic((TestResult)worstResult);
                    });
        }

        public string GetTestLog()
        {
            return _testLog.ToString();
        }

        /// <summary>
        /// Wires the upload service to the shared SettingsManager's preferences and user, with
        /// Windows event logs included; EndDiagnostic executes this context after the tests.
        /// </summary>
        private void InitializeElviliaInterop()
        {
            LocalPreferences currentPreferences = SettingsManager.Instance.Preferences;
            UserModel user = SettingsManager.Instance.User;

            UploadLogsContext = new UploadLogsContext
                                    {
                                        UploadService =
                                            new UploadService { Preferences = currentPreferences, User = user },
                                        IncludeWindowsEventLogs = true,
                                        CopyEventLogsContext = new CopyEventLogsContext()
                                    };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call can't cause a NullReferenceException.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        static MainViewModel()
        {
            Tests = new ITest[]
                        {
                            new Network.ServiceAvailabilityTest(),
                            new Network.AvailabilitiesTest(),
                            new CleanAppCacheTest(),
                            new AddinLoadTimeTest(),
                            new AlwaysEnabledTest(true)
                        };

            // ReSharper disable once UseObjectOrCollectionInitializer
            MessageColorMap = new Dictionary<TestResult, Color>();
            MessageColorMap[TestResult.Info] = Colors.White;
            MessageColorMap[TestResult.Pass] = Colors.GreenYellow;
            MessageColorMap[TestResult.Warning] = Colors.Yellow;
            MessageColorMap[TestResult.Fail] = Colors.Red;
        }

        /// <summary>
        /// Runs on the background task: the line is formatted, appended to the log buffer and sent
        /// to NLog as Error for Fail or Trace otherwise, and only the list update is marshalled to
        /// the UI thread.
        /// </summary>
        private void AddStatus(TestResult result, string messageFormat, params object[] args)
        {
            // messageFormat goes through string.Format; test status messages come in as an argument,
            // so a brace in them stays literal.
            var message = string.Format(messageFormat, args);
            var logLine = string.Format("Level: {0} | Message: {1}", result, message);
            _testLog.AppendLine(logLine);
            Logger.Log(result == TestResult.Fail ? LogLevel.Error : LogLevel.Trace, logLine);

            // The ObservableCollection has a few problems:
            // - It can only be updated on the dispatch thread.
            // - After being updated it needs to fire a PropertyChanged event for the property.
            Dispatcher.Invoke(
                new Action(
                    () =>
                        {
                            // Invoke is synchronous, so the background loop waits here until the
                            // UI thread has added this entry, keeping the list in the same order
                            // as the log.
                            TestStatusList.Add(new KeyValuePair<Color, string>(MessageColorMap[result], message));
                            FirePropertyChanged("TestStatusList");
                        }));
        }

        /// <summary>
        /// Called once, on the background task, after the last test; the closing instruction is set
        /// only after UploadLogsContext.Execute returns.
        /// </summary>
        private void EndDiagnostic(TestResult result)
        {
            Logger.Info(result);
            LumberjackLogger.TryAndFlushABatch();
            UploadLogsContext.Execute();
            switch (result)
            {
                case TestResult.Fail:
                    Instruction = "The tool detected a problem. Please press \"Copy\" and send the results to your" +
                                  " IT administrator.";
                    break;
                // Info, Pass and Warning all end here.
                default:
                    // This will catch all cases that end without a failure -- Info, Pass and Warning.
                    Instruction = "The tool did not detect any problems. Please press \"Contact Support\" to file" +
                                  " a support ticket if you are having issues with Elvilia.";
                    break;
            }
        }
    }
}
