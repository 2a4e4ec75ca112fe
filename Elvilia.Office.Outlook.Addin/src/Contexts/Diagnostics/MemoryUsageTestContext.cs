/*
 * Runs a memory usage check, records the current size as a metric, and when the check fails may
 * launch an external diagnostics tool to collect a memory dump. MemoryUsageTestContext.Execute
 * prevents overlapping runs and listens to the test's status events only for the length of one
 * run. It hands the dump to RunMemoryDumpContext and keeps that tool's exit code in
 * LastDumpResult. LastDumpResult carries over between runs: it stops the critical alert from
 * repeating and stops further dumps after a NotImplemented or Failed result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ninject;
using NLog;
using Elvilia.BigBrotherClient;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Diagnostics;
using Elvilia.Office.Diagnostics.Tool.TestSuites.MemoryDump;
using Elvilia.Office.Diagnostics.Memory;

namespace Elvilia.Office.Outlook.Addin.Contexts.Diagnostics
{
    public class MemoryUsageTestContext : ContextBase
    {
        /// <summary>
        /// Holds 0 when idle and 1 while Execute runs, and is changed only through Interlocked so
        /// two threads cannot both enter.
        /// </summary>
        private int _isExecuting;

        [Inject]
        public MemoryUsageTest MemoryUsageTest { get; set; }

        [Inject]
        public LocalPreferences Preferences { get; set; }

        [Inject]
        public TimeSpan MinDumpUploadInterval { get; set; }

        [Inject]
        public Measure Measure { get; set; }

        [Inject]
        public RunMemoryDumpContext RunMemoryDumpContext { get; set; }

        [Inject]
        public BigBrother BigBrother { get; set; }

        public bool IsMsiInstallation { get; set; }

        public MemoryDumpTestSuite.Result? LastDumpResult { get; set; }

        public override void Execute()
        {
            MemoryUsageTest.ThrowInvalidOperationIfNull("MemoryUsageTest cannot be null");
            Preferences.ThrowInvalidOperationIfNull("Preferences cannot be null");
            Measure.ThrowInvalidOperationIfNull("Measure cannot be null");
            RunMemoryDumpContext.ThrowInvalidOperationIfNull("RunMemoryDumpContext cannot be null");

            // Atomically swaps 0 for 1. A non-zero return means another call holds the flag, so
            // this call leaves without touching the subscription or the flag.
            if (Interlocked.CompareExchange(ref _isExecuting, 1, 0) != 0)
            {
                Logger.Info("Skipping memory usage test. Test already in progress.");
                return;
            }

            try
            {
                MemoryUsageTest.StatusChanged += LogStatus;
                ExecuteInternal();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                // Detaching and resetting in finally means a throwing run does not leave LogStatus
                // attached, which would log each failure twice on the next run. It also does not
                // leave the flag at 1, which would block every later run.
                MemoryUsageTest.StatusChanged -= LogStatus;
                Interlocked.Exchange(ref _isExecuting, 0);
            }
        }

        private void ExecuteInternal()
        {
            MemoryUsageTest.Run();

            Measure.Sample(MemoryUsageTest.CurrentMemorySizeMB, "Memory usage MB");

            if (MemoryUsageTest.Result != TestResult.Pass)
            {
                // Both branches below set LastDumpResult, so it is null only on the first failing
                // run, and the fatal log and OutlookError event fire once. For example, a second
                // failing run after NotNecessary was stored stays quiet.
                if (LastDumpResult == null)
                {
                    Logger.Fatal("Critical memory usage detected. Outlook may crash.");
                    BigBrother.LogEvent(Event.OutlookError, new Dictionary<string, object> {{"CurrentMemoryUsageMB", MemoryUsageTest.CurrentMemorySizeMB}});
                }

                if (ShouldCollectDump(DateTime.UtcNow))
                {
                    RunMemoryDumpContext.Execute();

                    // The exit code is stored as the enum value with that number: 0 when the tool
                    // succeeded, -1 when it could not be started or waited on.
                    LastDumpResult = (MemoryDumpTestSuite.Result) RunMemoryDumpContext.ExitCode;
                }
                else if (LastDumpResult == null)
                {
                    LastDumpResult = MemoryDumpTestSuite.Result.NotNecessary;
                }
            }
        }

        private bool ShouldCollectDump(DateTime now)
        {
            // A dump is worth trying on the first failure and after any earlier result except
            // NotImplemented or Failed. Either of those two results stops dumps for this object
            // unless LastDumpResult is set from outside.
            var isCollectionWorthwhile = LastDumpResult == null
                || (LastDumpResult.Value != MemoryDumpTestSuite.Result.NotImplemented
                    && LastDumpResult.Value != MemoryDumpTestSuite.Result.Failed);

            if (IsMsiInstallation && isCollectionWorthwhile)
            {
                // Dumps are throttled by the last recorded collection time, and a missing time
                // allows one. With a 24-hour interval and a collection 10 hours ago, the 10-hour
                // gap is not greater, so no dump is taken.
                return Preferences.LastDumpCollection == null  || now - Preferences.LastDumpCollection > MinDumpUploadInterval;
            }
            return false;
        }

        /// <summary>
        /// Only Fail-level statuses are logged, and the handler catches its own exceptions so they
        /// do not escape into the test that raised the event.
        /// </summary>
        private void LogStatus(object sender, StatusChangedEventArgs e)
        {
            try
            {
                if (e.NewStatus.Level == TestResult.Fail)
                {
                    Logger.Error(e.NewStatus.Message);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
                
        }
    }

    /// <summary>
    /// Runs the diagnostics tool built for this process's bitness with the MemoryDumpTestSuite
    /// argument and exposes the tool's exit code.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class RunMemoryDumpContext : ContextBase
    {
        public virtual int ExitCode { get; protected set; }

        public override void Execute()
        {
            var path = System.IO.Path.Combine(AssemblyHelpers.ExecutingAssemblyDirectory(),
                Environment.Is64BitProcess
                    ? "Elvilia.Office.Diagnostics.Tool.x64.exe"
                    : "Elvilia.Office.Diagnostics.Tool.x86.exe");

            var processInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                Arguments = "MemoryDumpTestSuite"
            };

            int exitCode;
            try
            {
                var process = System.Diagnostics.Process.Start(processInfo);
                if (process == null)
                {
                    throw new InvalidOperationException("Process could not be created");
                }
                // WaitForExit has no timeout, so the calling thread waits for as long as the dump
                // tool runs.
                process.WaitForExit();

                exitCode = process.ExitCode;
                process.Dispose();
                if (exitCode != 0)
                {
                    Logger.Error("Could not create memory dump. Memory dump process exited with code {0}", exitCode);
                }
                else
                {
                    Logger.Info("Memory dump process succeeded", exitCode);
                }
                ExitCode = exitCode;
            }
            catch (Exception e)
            {
                Logger.Error("Could not create memory dump.", e);
                // -1 marks a failure to launch or wait, including a null Process from Start, which
                // is thrown into this catch.
                ExitCode = -1;
            }
        }
    }
}
