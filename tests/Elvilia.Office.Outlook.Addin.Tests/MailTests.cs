using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Net;
using Elvilia.Office.Contexts;
using Elvilia.Office.Outlook.Addin.Presentation;
using Microsoft.Office.Interop.Outlook;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using Xunit;
using static Elvilia.Office.Outlook.Addin.Tests.AddinTests;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Outlook.Addin.Tests
{
    /// <summary>
    /// The add-in's jobs on Outlook's items, through the wrappers the module makes for the windows
    /// the user opens. Where a job's own window is WPF (the pickers, the tracked-link dialog), the
    /// test hands the wrapper what that window hands it.
    /// </summary>
    public class MailTests
    {
        [Fact]
        public void ATrackedMailSentFromAComposeWindowCarriesItsPixelAndIsRegistered()
        {
            SignIn();
            Run((module, explorer) =>
            {
                // The Guid makes the subject unique to this run, which lets the backend lookup
                // below match only this mail.
                var mail = Compose(module, "Tracked " + Guid.NewGuid());
                mail.Send();

                // The send completes asynchronously. WaitFor pumps the dispatcher and window
                // messages until Sent turns true or 30 seconds pass.
                AddinTests.WaitFor(() => mail.Sent);
                Assert.Contains("<img", mail.HTMLBody);
                Assert.Contains("/spacer.gif", mail.HTMLBody);
                // Registration reaches the backend apart from the send itself, so the messages
                // records are polled by subject rather than checked once.
                AddinTests.WaitFor(() => Records("messages").Any(m => (string)m["subject"] == mail.Subject));

                // A window closed before it ever activated is left alone once it is closed.
                var closed = (MailItemClass)module.OutlookApp.CreateItem(OlItemType.olMailItem);
                closed.HTMLBody = "<html><body><p>Never mind</p></body></html>";
                // The item is discarded through its inspector without ever having been displayed,
                // so its window never activated.
                closed.GetInspector.Close(OlInspectorClose.olDiscard);
                var watch = Stopwatch.StartNew();
                // A fixed four seconds of pumping gives any late handling time to touch the body
                // before the check that no pixel was added.
                AddinTests.WaitFor(() => watch.Elapsed > TimeSpan.FromSeconds(4));
                Assert.DoesNotContain("spacer.gif", closed.HTMLBody);
            });
        }

        [Fact]
        public void WithTrackingTurnedOffTheMailGoesWithoutPixelOrRegistration()
        {
            SignIn();
            Run((module, explorer) =>
            {
                var mail = Compose(module, "Untracked " + Guid.NewGuid());
                var track = (ADXRibbonButton)Control(module, "TrackToggleButton");
                // One click turns off tracking, which was on, since Compose waited for the pixel.
                // The pressed state read next confirms the toggle flipped.
                track.Click(mail.GetInspector);
                Assert.False(track.GetPressed(mail.GetInspector));
                mail.Send();

                AddinTests.WaitFor(() => mail.Sent);
                // The pixel that Compose waited for must be gone by the time the mail has been
                // sent, and no message record may appear for it.
                Assert.DoesNotContain("spacer.gif", mail.HTMLBody);
                Assert.DoesNotContain(Records("messages"), m => (string)m["subject"] == mail.Subject);
            });
        }

        [Fact]
        public void AnInlineReplyIsTransformedAndGetsTheCrmBccWhenThePreferenceAsksForIt()
        {
            var settings = SignIn();
            // The BCC address and the preference asking for it are stored on the backend and
            // reloaded into settings before Run, so the add-in has them from the start.
            SetPreferences(settings, new { include_bcc = true, bcc_email = "crm@example.test" });
            Run((module, explorer) =>
            {
                var reply = InlineReply(module, explorer);
                ((ADXRibbonButton)Control(module, "LogToSalesforceInlineReplyToggleButton")).Click(explorer);
                reply.Send();

                AddinTests.WaitFor(() => reply.Sent);
                // Flush sends the buffered analytics events now and must report success, so the
                // event query below does not depend on a later upload.
                Assert.True(BigBrother.Instance.Consumer.Flush());
                Assert.Contains(Records("bigbrother_events"), e => (string)e["distinct_id"] == settings.User.Id.ToString()
                    && (string)e["event"] == "UserActivatedInlineReplyLogToSalesforce");
                Assert.Contains("/spacer.gif", reply.HTMLBody);
                // The CRM address must be added as a BCC recipient, not as a To or CC one.
                Assert.Contains(reply.Recipients.Cast<Recipient>(), r => r.Address == "crm@example.test" && r.Type == (int)OlMailRecipientType.olBCC);
                AddinTests.WaitFor(() => Records("messages").Any(m => (string)m["subject"] == reply.Subject));
            });
        }

        [Fact]
        public void ATemplatePickedGoesIntoTheComposedMailTheInlineReplyAndTheAppointment()
        {
            var settings = SignIn();
            Run((module, explorer) =>
            {
                // The body is HTML-escaped in UnsafeHtml, and the checks look only for its visible
                // text in the item bodies.
                var template = new Template { Id = 7, TemplateId = 501, Title = "Follow-up", Subject = "Following up",
                    Bodies = new Bodies { UnsafeHtml = "&lt;p&gt;Thanks for the demo&lt;/p&gt;" } };

                var mail = Compose(module, "");
                // Inserted through the compose inspector's wrapper, the route a pick takes when a
                // compose window is open.
                module.InspectorWrapperManager.GetMailComposeInspectorWrapper(mail.GetInspector).InsertTemplate(template);
                Assert.Contains("Thanks for the demo", mail.HTMLBody);

                // Without an inline reply the template goes into a new mail, whose tracking the
                // template's tracked link turns on.
                settings.Preferences.TrackTemplateLinks = true;
                // With tracking off by default, the pressed toggle checked below can only come
                // from TrackTemplateLinks and the template's link.
                settings.Preferences.IsEmailTrackingEnabled = false;
                // With no inline reply open, the explorer wrapper opens a new mail for the
                // template instead of writing into an existing one.
                module.ExplorerWrapperManager.GetExplorerWrapper(explorer).InsertTemplate(new Template { Id = 8, TemplateId = 502, Title = "Prices",
                    Subject = "Our prices", Bodies = new Bodies { UnsafeHtml = "&lt;p&gt;See &lt;a href=\"https://www.example.test/pricing\"&gt;our prices&lt;/a&gt;&lt;/p&gt;" } });
                MailItemClass created = null;
                // The assignment inside the condition keeps the last active item seen, so created
                // is the new mail once its subject matches.
                AddinTests.WaitFor(() => (created = module.OutlookApp.ActiveInspector()?.CurrentItem as MailItemClass)?.Subject == "Our prices");
                Assert.True(((ADXRibbonButton)Control(module, "TrackToggleButton")).GetPressed(created.GetInspector));
                // Settings are shared, so tracking is turned back on for the inline reply and the
                // rest of the test.
                settings.Preferences.IsEmailTrackingEnabled = true;

                var reply = InlineReply(module, explorer);
                // The same explorer call now writes into the inline reply, because one is open.
                module.ExplorerWrapperManager.GetExplorerWrapper(explorer).InsertTemplate(template);
                Assert.Contains("Thanks for the demo", reply.HTMLBody);

                var appointment = (AppointmentItemClass)module.OutlookApp.CreateItem(OlItemType.olAppointmentItem);
                appointment.Display();
                // Appointments go through their own inspector wrapper, and the template still
                // lands in the body.
                module.InspectorWrapperManager.GetAppointmentInspectorWrapper(appointment.GetInspector).InsertTemplate(template);
                Assert.Contains("Thanks for the demo", appointment.HTMLBody);
            });
        }

        [Fact]
        public void AMailSwitchedToHtmlGetsItsTrackingOnceAndTheAddinThenStopsLooking()
        {
            SignIn();
            RunWatchingLog((module, explorer, log) =>
            {
                // A plain-text mail whose window has not activated yet has no tracking elements. As
                // in the ribbon, the add-in's command runs first, then the mail takes the format.
                var mail = (MailItemClass)module.OutlookApp.CreateItem(OlItemType.olMailItem);
                // A plain body set before the window activates, so the add-in has not added its
                // tracking elements yet.
                mail.Body = "Hello Bob";
                mail.BodyFormat = OlBodyFormat.olFormatPlain;
                // The command runs while the mail is still plain, and the format changes only on
                // the next line. The add-in must therefore act after its command has returned, and
                // the assertion expects false from Execute.
                Assert.False(((ADXRibbonCommand)Control(module, "MessageFormatHTMLCommand")).Execute(mail.GetInspector));
                mail.BodyFormat = OlBodyFormat.olFormatHTML;

                // The pixel appears once the mail is HTML, added by the add-in on its own.
                AddinTests.WaitFor(() => mail.HTMLBody.Contains("spacer.gif"));
                var watch = Stopwatch.StartNew();
                // Six seconds of pumping with no give-up line in the log show that the add-in
                // stopped looking once it had added the elements.
                AddinTests.WaitFor(() => watch.Elapsed > TimeSpan.FromSeconds(6));
                Assert.DoesNotContain(Lines(log), line => line.StartsWith("No tracking elements added manually"));

                // An inline reply has no window of its own to look in; the add-in gives up after ten
                // tries, and only once.
                var reply = InlineReply(module, explorer);
                reply.Body = "Thanks";
                reply.BodyFormat = OlBodyFormat.olFormatPlain;
                // For an inline reply the command runs against the explorer, the only window the
                // reply lives in.
                Assert.False(((ADXRibbonCommand)Control(module, "MessageFormatHTMLCommand")).Execute(explorer));
                reply.BodyFormat = OlBodyFormat.olFormatHTML;
                // Lines copies the log by index, because the add-in's threads may append to it
                // while it is read.
                AddinTests.WaitFor(() => Lines(log).Any(line => line.StartsWith("No tracking elements added manually")));
                watch.Restart();
                // Two more seconds of pumping, then exactly one give-up line must be present,
                // showing that the ten tries end once and are not restarted.
                AddinTests.WaitFor(() => watch.Elapsed > TimeSpan.FromSeconds(2));
                Assert.Single(Lines(log), line => line.StartsWith("No tracking elements added manually"));
            });
        }

        [Fact]
        public void TheTimesPickedForAvailabilityGoIntoTheMail()
        {
            SignIn();
            Run((module, explorer) =>
            {
                var mail = Compose(module, "When can we meet");
                // Two days ahead at 14:00 UTC for one hour, so the slot is in the future whatever
                // time the test runs.
                var start = DateTime.UtcNow.Date.AddDays(2).AddHours(14);
                var time = new AppointmentModel { Subject = "Free", StartTimeUtc = start, EndTimeUtc = start.AddHours(1) };

                module.InspectorWrapperManager.GetMailComposeInspectorWrapper(mail.GetInspector).InsertAvailability(new[] { time });

                // The mail must contain the range text the model itself produces, so the check
                // does not depend on the display format.
                Assert.Contains(time.GetRangeDisplayText(), mail.HTMLBody);
            });
        }

        [Fact]
        public void ATrackedFileIsUploadedAndLinkedIntoTheMail()
        {
            var settings = SignIn();
            Run((module, explorer) =>
            {
                var mail = Compose(module, "A file");
                var wrapper = module.InspectorWrapperManager.GetMailComposeInspectorWrapper(mail.GetInspector);
                // The Guid in the name keeps the file and its upload key unique, and the upload
                // check below matches on that name.
                var file = new FileInfo(Path.Combine(Path.GetTempPath(), "prices-" + Guid.NewGuid().ToString("N") + ".txt"));
                File.WriteAllText(file.FullName, "Our prices");

                // What the compose wrapper's tracked-file click runs once the file dialog gave the file.
                new CreateTrackedAttachmentContext
                {
                    // The context gets the compose wrapper and its current item, with the track id
                    // and capabilities taken from the signed-in user. Wait blocks the job until
                    // the upload and the link insertion have finished.
                    InspectorWrapper = wrapper,
                    MailItemWrapper = wrapper.CurrentItemWrapper,
                    TrackId = settings.User.TrackId,
                    CapabilitySet = settings.User.CapabilitySet,
                    FileInfo = file,
                }.ExecuteAsync().Wait();

                // The file name as a link's text marks the inserted link.
                Assert.Contains(file.Name + "</a>", mail.HTMLBody);
                // The item's feature flags record that attachment tracking is now on for this
                // mail.
                Assert.True(wrapper.CurrentItemWrapper.FeatureFlags.IsAttachmentTrackingActive);
                Assert.Contains(Get("/_admin/uploads"), u => ((string)u["key"]).EndsWith(file.Name));
            });
        }

        [Fact]
        public void WithoutTheAgentTheAddinSyncsRepliesInOutlooksProcess()
        {
            var settings = SignIn();
            // Sets yfo_multi_process to false on the backend, then reloads the user, so the add-in
            // starts with that setting.
            Admin("users/" + settings.User.Email + "/availabilities", new { yfo_multi_process = false });
            settings.UpdateUser(settings.User.OAuth);
            // Written by the prepare step, which runs before the add-in starts, and read in the
            // job's condition after that.
            MailItemClass reply = null;
            Run((module, explorer) =>
            {
                // Passes once the backend holds a reply record keyed by the reply's
                // ConversationIndex, which only a sync from Outlook's side can have sent.
                AddinTests.WaitFor(() => Records("replies").Any(r => (string)r["mailstore_id"] == reply.ConversationIndex));
            }, outlook =>
            {
                var sent = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
                sent.Subject = "Proposal " + Guid.NewGuid();
                sent.Recipients.Add("ada@customer.example");
                // Sent from the user's account, so the reply that follows belongs to a
                // conversation the user started.
                sent.Send();
                reply = sent.Reply();
                reply.Sender = sent.Session.ResolveAddress("ada@customer.example");
                // Delivered a minute in the past. The replysync time written next is five minutes
                // back, so the reply falls after the last recorded sync.
                reply = reply.Deliver(sent.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox), DateTime.Now.AddMinutes(-1));
                // The last sync, before this start, ended before the reply came in.
                using (var file = new FileStream(Path.Combine(SettingsManager.FolderPath, "replysync"), FileMode.Create))
                    new Elvilia.Office.Helpers.LastOperationTimeHelper(file).UpdateLastOperationTime(DateTime.Now.AddMinutes(-5));
            });
        }

        [Fact]
        public void ASelectedMailIsLoggedToSalesforceInTheSidebar()
        {
            var settings = SignIn();
            // Sets the CRM to Salesforce on the backend, which the explorer's log-to-Salesforce
            // button relies on.
            ConnectSalesforce(settings);
            RunWatchingLog((module, explorer, log) =>
            {
                // Once the sign-in work has shown the sidebar its browsers exist; offline it would show
                // its offline state instead.
                AddinTests.WaitFor(() => SidebarFrames().Any() && NetworkStatusManager.Instance.IsOnline);
                var addresses = new System.Collections.Concurrent.ConcurrentQueue<string>();
                // The handlers are hooked before the click, so a navigation the click causes is
                // not missed. The concurrent queue takes addresses from the handlers while the job
                // reads them.
                foreach (var browser in System.Windows.Forms.Application.OpenForms.OfType<UnifiedSidebarForm>().SelectMany(Browsers))
                    browser.AddressChanged += (s, e) => addresses.Enqueue(e.Address);
                // Receive delivers a mail into the Inbox, and selecting it gives the explorer
                // button something to log.
                explorer.AddToSelection(Receive(module, "Pricing question"));
                ((ADXRibbonButton)Control(module, "LogToSalesforceExplorerButton")).Click(explorer);

                // The sidebar app opens on its create-task page, or takes the task as a posted message
                // when it is loaded already (the selection's contact view may load after it).
                AddinTests.WaitFor(() => addresses.Any(a => a.EndsWith("#create-message-task"))
                    || SidebarFrames().Any(f => f.ExecutedScripts.Any(js => js.StartsWith("postMessage(") && js.Contains("createTask"))));

                // The sidebar goes with its explorer; a later update of the user reaches none of it.
                var linesBeforeClose = log.Count;
                // Only log lines written after this point are checked, so earlier errors cannot
                // make the test fail.
                explorer.Close();
                // Reloading the user fires the update that a still-listening sidebar would try to
                // handle after being disposed.
                settings.UpdateUser(settings.User.OAuth);
                Assert.DoesNotContain(Lines(log).Skip(linesBeforeClose), line => line.Contains("Cannot access a disposed object"));
            });
        }

        [Fact]
        public void CalendarSyncIsOfferedForAMeetingAndNotForAPlainAppointment()
        {
            ConnectSalesforce(SignIn());
            Run((module, explorer) =>
            {
                var sync = Control(module, "CalendarSyncToggleButton");
                var appointment = (AppointmentItemClass)module.OutlookApp.CreateItem(OlItemType.olAppointmentItem);
                appointment.Display();
                // A plain appointment with no recipients must not show the sync toggle.
                Assert.False(sync.GetVisible(appointment.GetInspector));
                // Discarded so that only the meeting's inspector is open for the next check.
                appointment.Close(OlInspectorClose.olDiscard);

                var meeting = (AppointmentItemClass)module.OutlookApp.CreateItem(OlItemType.olAppointmentItem);
                // Meeting status plus a recipient make this a meeting, and for a meeting the
                // toggle must show.
                meeting.MeetingStatus = OlMeetingStatus.olMeeting;
                meeting.Recipients.Add("carol@example.test");
                meeting.Display();
                Assert.True(sync.GetVisible(meeting.GetInspector));
            });
        }

        /// <summary>
        /// Builds an HTML mail to one recipient with the given subject and displays it. Returns
        /// only once the add-in has put its pixel into the body, which fails the test after 30
        /// seconds if that never happens.
        /// </summary>
        private static MailItemClass Compose(ElviliaAddinModule module, string subject)
        {
            var mail = (MailItemClass)module.OutlookApp.CreateItem(OlItemType.olMailItem);
            mail.HTMLBody = "<html><body><p>Hello Bob</p></body></html>";
            mail.Recipients.Add("bob@example.test");
            mail.Subject = subject;
            mail.Display();
            AddinTests.WaitFor(() => mail.HTMLBody.Contains("spacer.gif"));
            return mail;
        }

        private static MailItemClass Receive(ElviliaAddinModule module, string subject)
        {
            // The session is needed to resolve the sender and to find the Inbox.
            var session = (NameSpaceClass)module.OutlookApp.Session;
            var mail = (MailItemClass)module.OutlookApp.CreateItem(OlItemType.olMailItem);
            mail.Sender = session.ResolveAddress("alice@example.test");
            mail.Subject = subject;
            mail.HTMLBody = "<html><body><p>Hello</p></body></html>";
            // Addressed to the signed-in user, so the mail counts as received by them.
            mail.Recipients.Add(SettingsManager.Instance.User.Email);
            // The item built here is what gets returned, not whatever Deliver returns.
            mail.Deliver(session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            return mail;
        }

        private static MailItemClass InlineReply(ElviliaAddinModule module, ExplorerClass explorer)
        {
            // A fresh Guid keeps each received question, and so each reply subject, distinct.
            var reply = Receive(module, "Question " + Guid.NewGuid()).Reply();
            explorer.StartInlineResponse(reply);
            // Like Compose, returns only once the add-in has added its pixel to the reply opened
            // in the explorer.
            AddinTests.WaitFor(() => reply.HTMLBody.Contains("spacer.gif"));
            return reply;
        }

        // The user's CRM is Salesforce, as the connect page leaves it.
        private static void ConnectSalesforce(SettingsManager settings)
        {
            // Stores salesforce as the CRM through SetPreferences, so the add-in reads it with the
            // user.
            SetPreferences(settings, new { crm_service = "salesforce" });
        }

        // As the web pages change the user's preferences; the add-in reads them with the user.
        private static void SetPreferences(SettingsManager settings, object preferences)
        {
            // Posts to the admin route for the user's preferences. The anonymous object's members
            // become the stored fields.
            Admin("users/" + settings.User.Email + "/preferences", preferences);
            // Reloading the user brings the changed preferences into settings. Without this step
            // the add-in would keep the values it had.
            settings.UpdateUser(settings.User.OAuth);
        }

        internal static System.Collections.Generic.IEnumerable<CefFrame> SidebarFrames()
        {
            // Skips browsers whose Browser has not been created yet and frames that have no URL
            // yet, so callers can compare URLs directly.
            return System.Windows.Forms.Application.OpenForms.OfType<UnifiedSidebarForm>().SelectMany(Browsers)
                .Where(b => b.Browser != null).Select(b => b.Browser.GetMainFrame()).Where(f => f.Url != null);
        }

        private static System.Collections.Generic.IEnumerable<CefWebBrowser> Browsers(Control control)
        {
            // Walks the control tree depth-first and yields each CefWebBrowser at any depth,
            // including those nested inside another control.
            return control.Controls.Cast<Control>().SelectMany(c => (c is CefWebBrowser b ? new[] { b } : new CefWebBrowser[0]).Concat(Browsers(c)));
        }
    }
}
