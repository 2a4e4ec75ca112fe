using System;
using System.Diagnostics;
using System.Linq;
using Elvilia.Config;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using AddinExpress.MSO;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Settings;
using Microsoft.Office.Interop.Outlook;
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

        // As the host example does it: Outlook with the user's account and an explorer on the Inbox,
        // then the add-in module started by the loader on a UI thread of its own, whose dispatcher
        // ends with it; the add-in is shut down after the job.
        internal static void Run(Action<ElviliaAddinModule, ExplorerClass> job)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    RunOnThisThread(job);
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

        private static void RunOnThisThread(Action<ElviliaAddinModule, ExplorerClass> job)
        {
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("User", SettingsManager.Instance.User?.Email ?? NewEmail(), OlAccountType.olExchange);
            var explorer = outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).GetExplorer();
            explorer.Display();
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
    }
}
