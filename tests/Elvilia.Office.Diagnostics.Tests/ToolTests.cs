using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Diagnostics.Tool;
using Elvilia.Office.Diagnostics.Tool.TestSuites.MemoryDump;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Elvilia.Office.Diagnostics.Tests
{
    public class ToolTests
    {
        [Fact]
        public void TheSuiteIsChosenByItsNameAndAnUnknownNameGivesMinusOne()
        {
            Assert.Equal(-1, Program.Main(new[] { "NoSuchSuite" }));

            // The add-in's call; with no Outlook running there is nothing to dump.
            Assert.Empty(Process.GetProcessesByName("OUTLOOK"));
            Assert.Equal((int)MemoryDumpTestSuite.Result.NotNecessary, Program.Main(new[] { "MemoryDumpTestSuite" }));
        }

        [Fact]
        public void WithoutAnArgumentTheHealthCheckWindowIsOpened()
        {
            var errors = new MemoryTarget { Layout = "${exception}" };
            var rule = new LoggingRule("ElviliaDiagnostics.Program", LogLevel.Error, errors);
            LogManager.Configuration.LoggingRules.Add(rule);
            LogManager.ReconfigExistingLoggers();
            try
            {
                // WPF is absent here, so the window cannot be made and the tool ends with -1.
                Assert.Equal(-1, Program.Main(new string[0]));
                Assert.Contains("PresentationFramework", errors.Logs.Single());
            }
            finally
            {
                LogManager.Configuration.LoggingRules.Remove(rule);
                LogManager.ReconfigExistingLoggers();
            }
        }

        [Fact]
        public void TheMemoryDumpSuiteAsksFirstAndRecordsNoDumpUnlessOneWasSent()
        {
            // A process named OUTLOOK stands for Outlook.
            var folder = PathHelper.GetUniqueTempFolder();
            File.Copy("/bin/sleep", Path.Combine(folder, "OUTLOOK"));
            using (var outlook = Process.Start(new ProcessStartInfo(Path.Combine(folder, "OUTLOOK"), "60") { UseShellExecute = false }))
            {
                try
                {
                    for (var i = 0; i < 50 && !Process.GetProcessesByName("OUTLOOK").Any(); i++) Thread.Sleep(100);
                    SettingsManager.Instance.Preferences.LastDumpCollection = null;
                    var asked = 0;
                    var suite = new MemoryDumpTestSuite { AskConsent = sizeMB => { asked++; return false; } };

                    Assert.Equal((int)MemoryDumpTestSuite.Result.NotNecessary, suite.Run());
                    Assert.Equal(1, asked);

                    // With consent the dump is tried, and fails here, where dbghelp is absent.
                    suite.AskConsent = sizeMB => true;
                    Assert.Equal((int)MemoryDumpTestSuite.Result.Failed, suite.Run());
                    Assert.Null(SettingsManager.Instance.Preferences.LastDumpCollection);
                }
                finally
                {
                    outlook.Kill();
                    outlook.WaitForExit();
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
