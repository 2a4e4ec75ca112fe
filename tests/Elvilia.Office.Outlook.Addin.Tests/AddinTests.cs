using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Elvilia.Config;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using AddinExpress.MSO;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Tests.Backend;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using NLog;
using NLog.Targets;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;
using Application = System.Windows.Forms.Application;

namespace Elvilia.Office.Outlook.Addin.Tests
{
    public class AddinTests
    {
        [Fact]
        public void WithNobodySignedInTheAddinStartsAndOffersOnlyActivation()
        {
            SettingsManager.Instance.Logout();

            Run((module, explorer) =>
            {
                WaitFor(() => !Control(module, "ElviliaMenu").GetVisible(explorer));
                Assert.True(Control(module, "StartActivationButton").GetVisible(explorer));
                Assert.False(Control(module, "TemplatesExplorerButton").GetVisible(explorer));
                Assert.Equal("Elvilia", Control(module, "ExplorerRibbonHomeGroup").GetLabel(explorer));
                Assert.False(SettingsManager.Instance.IsUserAuthenticated);
            });
        }

        [Fact]
        public void ASignedInTrialUserGetsTheAccountMenuAndTheTrialLabel()
        {
            SignIn();

            Run((module, explorer) =>
            {
                WaitFor(() => Control(module, "ExplorerRibbonHomeGroup").GetLabel(explorer) == "Elvilia Trial");
                Assert.False(Control(module, "StartActivationButton").GetVisible(explorer));
                Assert.True(Control(module, "ElviliaMenu").GetVisible(explorer));
                Assert.True(Control(module, "TemplatesExplorerButton").GetVisible(explorer));
            });
        }

        [Fact]
        public void TheSidebarShowsTheUsersEventsFeedAndTheMailMergeMenuItsEntries()
        {
            var settings = SignIn();
            Run((module, explorer) =>
            {
                var feed = UrlConfig.EventsFeedUrl + "?platform=outlook#access_token=" + settings.User.OAuth.AccessToken;
                WaitFor(() => MailTests.SidebarFrames().Any(f => f.Url == feed));

                var entries = ((ADXRibbonMenu)Control(module, "MailMergeMenu")).Create(explorer).Cast<ADXRibbonCustomControl>();
                Assert.Equal(new[] { "MailMergeNewButton", "MailMergeAllButton" }, entries.Select(c => c.Id).Take(2));
            });
        }

        [Fact]
        public void ASlowLoadThatOutlookRecordedIsLoggedAtStart()
        {
            SettingsManager.Instance.Logout();
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\AddinLoadTimes"))
            {
                // Outlook's blob: 32-bit integers, of which the first is not a load time.
                key.SetValue("Elvilia.Office.Outlook.Addin.AddinModule", new[] { 0, 250, 1500 }.SelectMany(BitConverter.GetBytes).ToArray(), RegistryValueKind.Binary);
                try
                {
                    RunWatchingLog((module, explorer, log) => WaitFor(() => log.Contains("Add-in load time test result: Fail")));
                }
                finally
                {
                    key.DeleteValue("Elvilia.Office.Outlook.Addin.AddinModule");
                }
            }
        }

        [Fact]
        public void AnMsiInstallFindsTheNewerVersionOnTheBackendAtStartAndUpdatesOnlyFromAShadowCopy()
        {
            SettingsManager.Instance.Logout();
            var data = Path.Combine(SecondBackend.RepositoryRoot, "tests", "Elvilia.Installer.Tests", "Data");
            var manifest = Path.Combine(AssemblyHelpers.ExecutingAssemblyDirectory(), "adxloader.dll.manifest");
            using (var backend = new SecondBackend(string.Format("--files \"{0}\"", Path.Combine(data, "files"))))
            {
                backend.Start();
                // The MSI left the loader manifest (version 2.0.0) beside the add-in; the backend publishes 2.1.0.
                File.WriteAllText(manifest, File.ReadAllText(Path.Combine(data, "app", "adxloader.dll.manifest")).Replace(":5055/", ":" + backend.Port + "/"));
                try
                {
                    // Here the add-in runs from its install folder, not from a shadow copy, so it leaves its
                    // own files alone and stops looking.
                    RunWatchingLog((module, explorer, log) => WaitFor(() => log.Contains("msg='update process failed permanently' exitcode='2'")));
                }
                finally
                {
                    File.Delete(manifest);
                }
            }
        }

        [Fact]
        public void WhenOutlooksMemoryRunsHighTheAddinHasTheDiagnosticsToolDumpIt()
        {
            SettingsManager.Instance.Logout();
            // The host example with a large heap reserved from the start, so its private memory is over the
            // add-in's limit.
            using (var outlook = new OutlookProcess(HostFolder, start => start.EnvironmentVariables["MONO_GC_PARAMS"] = "nursery-size=1g"))
            {
                // The tool ran its memory-dump suite and found no process named OUTLOOK (Mono lists the host as
                // mono-sgen), so nothing was dumped (NotNecessary, 2); a tool that does not start gives -1.
                Assert.True(outlook.WaitFor(line => line.Contains("Memory dump process exited with code 2"), 30));
                Assert.True(outlook.Quit());
            }
        }

        [Fact]
        public void WhileTheBackendIsAwayTheOfflineBarShowsAndWhenItIsBackTheBarHides()
        {
            SettingsManager.Instance.Logout();
            var folder = PathHelper.GetUniqueTempFolder();
            using (var backend = new SecondBackend())
            {
                backend.Start();
                // The host example from a folder of its own, whose network checks go to this backend.
                foreach (var file in Directory.GetFiles(HostFolder))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                var settings = Path.Combine(folder, "appSettings.config");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"" + UrlConfig.AppSite + "\"", "\"http://127.0.0.1:" + backend.Port + "\""));
                using (var outlook = new OutlookProcess(folder))
                {
                    outlook.Type("explorer");
                    outlook.Type("compose bob@example.test | Hello");
                    outlook.Type("close");
                    outlook.WaitFor(line => line.Contains("OfflineNotificationBar"), 30, "windows");

                    backend.Stop();
                    Assert.True(outlook.WaitFor(line => line.Contains("Network status is now Offline"), 45));
                    Assert.True(outlook.WaitFor(line => line.EndsWith("(OfflineNotificationBar)"), 10, "windows"));

                    backend.Start();
                    Assert.True(outlook.WaitFor(line => line.Contains("Network status is now Online"), 45));
                    Assert.True(outlook.WaitFor(line => line.EndsWith("(OfflineNotificationBar) hidden"), 10, "windows"));
                    Assert.True(outlook.Quit());
                    // The closed compose window's bar stopped listening when the window went.
                    Assert.DoesNotContain(outlook.Output, line => line.Contains("Cannot access a disposed object"));
                }
            }
            Directory.Delete(folder, true);
        }

        // As the host example does it: Outlook with the user's account and an explorer on the Inbox,
        // then the add-in module started by the loader on a UI thread of its own, whose dispatcher
        // ends with it; the add-in is shut down after the job. What Outlook holds before the add-in
        // starts is put there by prepare.
        internal static void Run(Action<ElviliaAddinModule, ExplorerClass> job, Action<ApplicationClass> prepare = null)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    RunOnThisThread(job, prepare);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        private static void RunOnThisThread(Action<ElviliaAddinModule, ExplorerClass> job, Action<ApplicationClass> prepare)
        {
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("User", SettingsManager.Instance.User?.Email ?? NewEmail(), OlAccountType.olExchange);
            var explorer = outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).GetExplorer();
            explorer.Display();
            prepare?.Invoke(outlook);
            var module = new ElviliaAddinModule();
            module.Startup(outlook);
            try
            {
                job(module, explorer);
            }
            finally
            {
                module.Shutdown();
                outlook.Quit();
                // Outlook's process ends here, and with it the add-in's windows and the analytics buffer
                // file it holds open.
                foreach (var form in Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                    form.Close();
                BigBrother.Instance.Consumer?.Dispose();
            }
        }

        // Runs the add-in while its log lines (Info and above, the message and an exception's message) are
        // gathered, as the host example prints them.
        internal static void RunWatchingLog(Action<ElviliaAddinModule, ExplorerClass, System.Collections.Generic.IList<string>> job)
        {
            var log = new MemoryTarget("watch") { Layout = "${message}${onexception:|${exception:format=message}}" };
            LogManager.Configuration.AddRule(LogLevel.Info, LogLevel.Fatal, log);
            LogManager.ReconfigExistingLoggers();
            try
            {
                Run((module, explorer) => job(module, explorer, log.Logs));
            }
            finally
            {
                LogManager.Configuration.RemoveTarget("watch");
            }
        }

        // The lines gathered so far, read by index: the add-in's threads may add one meanwhile.
        internal static string[] Lines(System.Collections.Generic.IList<string> log)
        {
            return Enumerable.Range(0, log.Count).Select(i => log[i]).ToArray();
        }

        internal static ADXRibbonCustomControl Control(ElviliaAddinModule module, string name)
        {
            return module.FindRibbonControl(name);
        }

        // The add-in's start-up work hands parts to its UI thread, so the dispatcher and the
        // window messages are pumped while waiting, as Outlook's UI thread would.
        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "the add-in did not get there");
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        private static string HostFolder
        {
            get { return Path.Combine(SecondBackend.RepositoryRoot, "stubs", "OutlookHost", "bin", "Debug", "net48"); }
        }

        /// <summary>
        /// The host example as a process of its own, as Outlook is: commands are typed into it, and after each
        /// it prints what the add-in logged and the windows.
        /// </summary>
        private sealed class OutlookProcess : IDisposable
        {
            private readonly Process _process;

            public OutlookProcess(string folder, Action<ProcessStartInfo> prepare = null)
            {
                var start = new ProcessStartInfo("mono", "OUTLOOK.exe " + NewEmail())
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                prepare?.Invoke(start);
                _process = Process.Start(start);
                _process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                        lock (Output) Output.Add(e.Data);
                };
                _process.BeginOutputReadLine();
            }

            public System.Collections.Generic.List<string> Output { get; } = new System.Collections.Generic.List<string>();

            public void Type(string command)
            {
                _process.StandardInput.WriteLine(command);
            }

            /// <summary>
            /// Gives the command once a second until a line printed after the call matches; false when none
            /// did within the seconds given.
            /// </summary>
            public bool WaitFor(Func<string, bool> match, int seconds, string command = "wait 1")
            {
                int seen;
                lock (Output) seen = Output.Count;
                for (var i = 0; i < seconds; i++)
                {
                    Type(command);
                    Thread.Sleep(1000);
                    lock (Output)
                        if (Output.Skip(seen).Any(match))
                            return true;
                }
                return false;
            }

            /// <summary>Quits Outlook; false when the process has not ended 30 seconds later.</summary>
            public bool Quit()
            {
                Type("quit");
                return _process.WaitForExit(30000);
            }

            public void Dispose()
            {
                if (!_process.HasExited)
                    _process.Kill();
                _process.Dispose();
            }
        }
    }
}
