using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elvilia.BigBrotherClient;
using Elvilia.Config;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Net;
using Elvilia.Presentation.Chromium;
using NLog;
using Xilium.CefGlue;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Tests.Backend
{
    public class CoreClientTests
    {
        [Fact]
        public void AnalyticsEventsAreBufferedThenSentWithTheDefaultProperties()
        {
            // Every recorded event is filtered by this marker, because the "bigbrother_events"
            // store can hold events from other runs.
            var marker = Guid.NewGuid().ToString();
            // Instance is shared, so the consumer, default property and identity set here stay on
            // it after the test.
            var bigBrother = BigBrother.Instance;
            var buffer = new MemoryStream();
            bigBrother.Consumer = new BufferedConsumer(buffer);
            bigBrother.DefaultProperties["Client"] = "Outlook";
            bigBrother.Identify("42");

            bigBrother.LogEvent(Event.Help, new Dictionary<string, object> { { EventCommonDetails.Origin.ToString(), marker } });
            // A non-empty buffer right after LogEvent shows that the event is written to the
            // consumer's stream before any flush.
            Assert.NotEqual(0, buffer.Length);
            bigBrother.IsEnabled = false;
            bigBrother.LogEvent(Event.MyAccount);
            bigBrother.IsEnabled = true;

            Assert.True(bigBrother.Consumer.Flush());
            Assert.Equal(0, buffer.Length);
            var sent = Records("bigbrother_events").Where(e => (string)e["properties"]["Origin"] == marker).ToList();
            Assert.Equal("Help", (string)sent.Single()["event"]);
            // Client came only from DefaultProperties and distinct_id only from Identify, so both
            // are merged into each event sent.
            Assert.Equal("Outlook", (string)sent.Single()["properties"]["Client"]);
            Assert.Equal("42", (string)sent.Single()["distinct_id"]);
        }

        [Fact]
        public void LogLinesAreShippedToLumberjackWithTheInstallationsIdentity()
        {
            var marker = Guid.NewGuid().ToString();
            // The token carries the marker, so the identity check below is tied to the line logged
            // by this run.
            LumberjackLogger.InstallToken = "install-" + marker;
            LumberjackLogger.UserId = 7;
            LumberjackLogger.Initialize();

            LogManager.GetLogger("Test").Info("shipped {0}", marker);
            // This Debug line also contains the marker, so the Single checks below also prove that
            // it was never shipped.
            LogManager.GetLogger("Test").Debug("not shipped {0}", marker);
            // The batch that holds the line may follow batches of earlier log lines.
            for (var i = 0; i < 100 && Records("lumberjack").All(l => !((string)l["message"]).Contains(marker)); i++)
                Assert.True(LumberjackLogger.TryAndFlushABatch());

            // The flush loop above stops as soon as a shipped line holds the marker, or after 100
            // batches.
            var shipped = Records("lumberjack").Where(l => ((string)l["message"]).Contains(marker)).ToList();
            Assert.Equal("shipped " + marker, (string)shipped.Single()["message"]);
            Assert.Equal("install-" + marker, (string)shipped.Single()["install_token"]);
            Assert.Equal(7, (int)shipped.Single()["user_id"]);
        }

        [Fact]
        public void TimedWorkAndSamplesReachThePerformanceLog()
        {
            var measure = new AsyncMeasure();
            // The tracer consumes what the measure records; Stop, the 300 ms sleep and
            // LogManager.Flush give it time to reach the "perf" file before that file is read.
            new MetricTracer(measure).BeginConsume();
            var name = "work-" + Guid.NewGuid().ToString("N");

            // Time hands back the function's own result, 5, while it records how long the call
            // took under the given name.
            var result = measure.Time(() => { Thread.Sleep(20); return 5; }, name);
            measure.Sample(42.5, name + "-sample");
            measure.Stop();
            Thread.Sleep(300);
            LogManager.Flush();

            Assert.Equal(5, result);
            // The path comes from the NLog file target named "perf".
            var perf = File.ReadAllLines(Extensions.LoggerExtensions.GetFileTargetPath(LogManager.GetCurrentClassLogger(), "perf"));
            var timed = perf.Single(l => l.Contains("|" + name + "|"));
            // The last '|' field of the timed line is its duration; the lower bound of 20 matches
            // the Thread.Sleep(20), and 5000 leaves room for a slow machine.
            Assert.InRange(double.Parse(timed.Split('|').Last()), 20, 5000);
            Assert.Contains(perf, l => l.EndsWith("|" + name + "-sample|42.5"));
        }

        [Fact]
        public void TheNetworkStatusFollowsTheBackend()
        {
            using (var backend = new SecondBackend())
            {
                backend.Start();
                var manager = new NetworkStatusManager(new Uri("http://127.0.0.1:" + backend.Port + "/"));
                Assert.Equal(NetworkStatus.Online, manager.ForceCheckConnectivity().Result);
                var changes = new List<NetworkStatus>();
                // The handler is attached after the first check, so the starting Online is not
                // recorded and changes can only read "Offline,Online".
                manager.NetworkStatusChanged += (s, e) => changes.Add(e.NetworkStatus);

                backend.Stop();
                Assert.Equal(NetworkStatus.Offline, manager.ForceCheckConnectivity().Result);
                // IsOnline follows the result of the most recent check.
                Assert.False(manager.IsOnline);

                backend.Start();
                Assert.Equal(NetworkStatus.Online, manager.ForceCheckConnectivity().Result);
                Assert.Equal("Offline,Online", string.Join(",", changes));
            }
        }

        [Fact]
        public void TheBrowserControlNavigatesAndRunsScript()
        {
            using (var form = new Form())
            {
                // Navigate is called before the control is added to the form; the loop then pumps
                // messages for up to 100 × 20 ms until the first address arrives.
                var browser = new ChromiumBrowserImpl { Dock = DockStyle.Fill };
                var addresses = new List<string>();
                browser.AddressChanged += (s, e) => addresses.Add(e.Address);
                browser.Navigate(UrlConfig.AccountUrl);
                form.Controls.Add(browser);
                form.Show();
                for (var i = 0; i < 100 && addresses.Count == 0; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                // The arguments are written as JSON strings, so a"b becomes "a\"b" and the
                // recorded script is postMessage("a\"b","*");.
                browser.Execute("postMessage", "a\"b", "*");

                Assert.Equal(new[] { UrlConfig.AccountUrl }, addresses);
                Assert.Equal("postMessage(\"a\\\"b\",\"*\");", browser.Browser.GetMainFrame().ExecutedScripts.Last());
            }
        }

        [Fact]
        public void TheSubprocessStartedAsARendererLogsTheSubprocessExitCode()
        {
            // Initialize runs before CefRuntime.Settings.BrowserSubprocessPath is read for the
            // command line.
            ChromiumController.Instance.Initialize();
            var home = PathHelper.GetUniqueTempFolder();
            var start = new ProcessStartInfo("mono", "\"" + CefRuntime.Settings.BrowserSubprocessPath + "\" --type=renderer") { UseShellExecute = false };
            // Pointing XDG_CONFIG_HOME at a fresh folder puts the subprocess's log there, so the
            // Single search below finds exactly one file.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            using (var process = Process.Start(start))
            {
                // The test fails if the renderer has not exited within 30 seconds.
                Assert.True(process.WaitForExit(30000));
            }

            var log = Directory.GetFiles(home, "*_ywcef.log", SearchOption.AllDirectories).Single();
            Assert.Contains("CefRuntime.ExecuteProcess returned exitCode=0", File.ReadAllText(log));
        }
    }
}
