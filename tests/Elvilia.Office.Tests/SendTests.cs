/*
 * Drives Outlook mail and appointment items through the add-in's wrappers and checks the HTML,
 * recipients and backend records they leave behind. Each mail test signs a new user up, builds an
 * Outlook session for that user through OutlookScene, and wraps a new or replied item. The
 * wrapper's tracking calls then add, strip or convert the markers in HTMLBody: a br whose id joins
 * the track id, track key, template ids and flags, and pixel images on the tracking host. Sends
 * run either through ShouldCloseAndSend, pumped until EmailSent fires, or through Outlook's
 * ItemSend event. Registered messages are read back from the backend's records, and refused ones
 * from the local SQLite retry queue.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using Elvilia.Config;
using Elvilia.Data;
using Elvilia.Data.Models.Net;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Contexts;
using Elvilia.Office.Extensions;
using Elvilia.Office.Wrappers;
using Elvilia.Services;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using static Elvilia.Data.Models.ElviliaModel;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Tests
{
    public class SendTests
    {
        /// <summary>
        /// A reply quotes an earlier tracked mail. UpdateTracking must put this mail's own markers
        /// in exactly once, and RemoveOldTracking must then strip only the quoted markers, whose
        /// key differs.
        /// </summary>
        [Fact]
        public void TrackingMarkersAreAddedOnceAndEarlierOnesStrippedBeforeSend()
        {
            var settings = SignIn();
            var outlook = OutlookScene.Outlook(settings);
            // Bo's answer quotes the user's earlier tracked mail, whose markers carry another track key.
            var earlier = string.Format("<a name=\"_yw_oldkey\"></a><br id=\"yw-{0}-oldkey-5-to\"><img src=\"http://{1}/t/{0}/oldkey/spacer.gif\" width=\"0\">",
                settings.User.TrackId, UrlConfig.TrackingHost);
            // Delivering the mail to the inbox and replying to it gives a reply body that quotes
            // the old markers.
            var received = OutlookScene.NewMail(outlook, "<p>Hi Ann</p>" + earlier).Deliver(outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            var reply = received.Reply();

            var wrapper = OutlookScene.Wrap(reply);
            wrapper.UpdateTracking();

            // Built from the wrapper's fresh key, which is not "oldkey", so the later check for
            // "oldkey" can only fail on quoted markers.
            var own = string.Format("/t/{0}/{1}/spacer.gif", settings.User.TrackId, wrapper.TrackKey);
            // With no templates and no flags set, both parts of the id are empty, hence the double
            // hyphen: track id 7 and key abc would give yw-7-abc--.
            Assert.Single(Regex.Matches(reply.HTMLBody, "<br id=\"yw-" + settings.User.TrackId + "-" + wrapper.TrackKey + "--\""));
            // Before sending, each pixel sits in the body as a br whose id is its URL, one for
            // http and one for https. Regex.Escape keeps the dots in host and path from matching
            // any character.
            Assert.Single(Regex.Matches(reply.HTMLBody, "<br id=\"http://" + Regex.Escape(UrlConfig.TrackingHost + own) + "\""));
            Assert.Single(Regex.Matches(reply.HTMLBody, "<br id=\"https://" + Regex.Escape(UrlConfig.TrackingHost + own) + "\""));

            // Runs after UpdateTracking, so the asserts below also prove that this mail's own
            // markers survive the stripping.
            wrapper.RemoveOldTracking();

            // "oldkey" is in the quoted anchor name, br id and image path, so its absence shows
            // all three were removed.
            Assert.DoesNotContain("oldkey", reply.HTMLBody);
            Assert.Contains("<p>Hi Ann</p>", reply.HTMLBody);
            Assert.True(wrapper.ContainsFeatureFlagsElement());
            Assert.True(wrapper.ContainsTrackingElements());
        }

        /// <summary>
        /// InitializeTracking on a wrapper built directly, with null as its last argument, appends
        /// the markers in a span placed after the body's last paragraph.
        /// </summary>
        [Fact]
        public void WithoutAnEditorTheMarkersGoAtTheEndOfTheBodyInItsLastFont()
        {
            var settings = SignIn();
            // The two paragraphs carry different styles, so the expected span can show which one
            // it copies: the last one's font-size:9pt, not the first one's font family.
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p style=\"font-family:Georgia\">Hi</p><p style=\"font-size:9pt\">Ann</p>");
            var wrapper = new MailItemWrapper(mail, true, Dispatcher.CurrentDispatcher, new Measure(), null);

            wrapper.InitializeTracking();

            // The pattern requires the span to follow the last paragraph directly and to close
            // right before </body>. Markers placed anywhere else fail the match.
            var markers = Regex.Match(mail.HTMLBody, "<p style=\"font-size:9pt\">Ann</p><span style=\"font-size:9pt\">(?<inside>.*)</span></body>");
            // The body is passed as the failure message, so a failed match shows the HTML that was
            // actually produced.
            Assert.True(markers.Success, mail.HTMLBody);
            // These string overloads look only at the captured span content and check it for
            // markers carrying the wrapper's key.
            Assert.True(markers.Groups["inside"].Value.ContainsFeatureFlagsElement(wrapper.TrackKey));
            Assert.True(markers.Groups["inside"].Value.ContainsTrackingElements(wrapper.TrackKey));
        }

        /// <summary>
        /// Even with open tracking switched on, a plain-text mail is left untouched by both the
        /// stripping and the transform, and it never gets a track key.
        /// </summary>
        [Fact]
        public void APlainTextMailGetsNoTrackingMarkers()
        {
            var settings = SignIn();
            // Created through CreateItem and switched to plain format before any body is set.
            var mail = (MailItemClass)OutlookScene.Outlook(settings).CreateItem(OlItemType.olMailItem);
            mail.BodyFormat = OlBodyFormat.olFormatPlain;
            mail.Body = "Hi Bo";
            // Snapshot of the HTMLBody that Outlook derives from the plain text. The final assert
            // compares against it to prove that nothing was written.
            var before = mail.HTMLBody;

            var wrapper = OutlookScene.Wrap(mail);
            wrapper.FeatureFlags.IsOpenTrackingActive = true;
            wrapper.RemoveOldTracking();
            wrapper.TransformTrackedMail();

            Assert.Null(wrapper.TrackKey);
            Assert.Equal(before, mail.HTMLBody);
        }

        /// <summary>
        /// The full send path: the body gets both pixels, the flags marker lists the template ids,
        /// the CRM address is added as BCC, and the backend registers the message with the same
        /// data.
        /// </summary>
        [Fact]
        public void ATrackedMailSentFromItsWindowCarriesPixelsFlagsTemplatesAndTheCrmBccAndIsRegistered()
        {
            var settings = SignIn();
            // The BCC preference is saved on the server and then reloaded through UpdateUser. Only
            // after that reload does the wrapper see it and add the BCC recipient.
            Assert.True(new UserPreferencesService().Update(new PreferencesModel { IncludeBcc = true, BccEmail = "log@crm.example" }).Result);
            settings.UpdateUser();
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p>Hello Bo</p>");
            mail.Subject = "Proposal";
            mail.Recipients.Add("bo@customer.example");
            var wrapper = OutlookScene.Wrap(mail);
            wrapper.FeatureFlags.IsTrackingActive = true;
            wrapper.FeatureFlags.IsOpenTrackingActive = true;
            // These ids reappear in the marker id and in the record's template_ids, in the same
            // order.
            wrapper.TemplateIds.AddRange(new[] { 41, 42 });
            var sent = false;
            wrapper.EmailSent += (s, e) => sent = true;

            // Setting this starts the close-and-send, which finishes asynchronously. The
            // dispatcher is pumped until the EmailSent handler sets the sent flag.
            wrapper.ShouldCloseAndSend = true;

            Assert.True(OutlookScene.PumpUntil(() => sent));
            Assert.True(mail.Sent);
            // A sent item ends up in the Sent Mail folder, so this confirms that Outlook really
            // sent the mail.
            Assert.Equal(OlDefaultFolders.olFolderSentMail, mail.Parent.DefaultFolderType);
            var body = new HtmlDocument();
            body.LoadHtml(mail.HTMLBody);
            var pixels = body.DocumentNode.SelectNodes("//img").ToList();
            // The expected sequence lists http first, so the pixels must appear in that order.
            Assert.Equal(new[] { "http", "https" }.Select(scheme => string.Format("{0}://{1}/t/{2}/{3}/spacer.gif",
                scheme, UrlConfig.TrackingHost, settings.User.TrackId, wrapper.TrackKey)), pixels.Select(p => p.GetAttributeValue("src", "")));
            Assert.All(pixels, p => Assert.Equal("0", p.GetAttributeValue("width", "")));
            // Template ids are joined with a comma before the flags: track id 7 and key abc would
            // give yw-7-abc-41,42-tob.
            Assert.Equal(string.Format("yw-{0}-{1}-41,42-tob", settings.User.TrackId, wrapper.TrackKey),
                body.DocumentNode.SelectSingleNode("//br[starts-with(@id, 'yw-')]").Id);
            Assert.Contains(mail.Recipients.Cast<Recipient>(), r => r.Type == (int)OlMailRecipientType.olBCC && r.Address == "log@crm.example");

            // Registration can finish after the send, so the record is waited for by its track
            // key.
            var message = OutlookScene.WaitForRecord("messages", m => (string)m["track_key"] == wrapper.TrackKey);
            Assert.NotNull(message);
            Assert.Equal("Proposal", (string)message["subject"]);
            Assert.Equal(settings.User.Email, (string)message["from"]);
            Assert.Equal(new[] { "bo@customer.example" }, message["to"].Select(t => (string)t));
            Assert.Equal(new[] { "log@crm.example" }, message["bcc"].Select(t => (string)t));
            Assert.Equal(new[] { 41, 42 }, message["template_ids"].Select(t => (int)t));
            // The record's flags string matches the flags part of the marker id.
            Assert.Equal("tob", (string)message["flags"]);
            Assert.True((bool)message["mail_via_cop"]);
        }

        [Fact]
        public void AnInlineReplyWithOpenTrackingOffGoesWithoutPixelsButWithItsFlags()
        {
            var settings = SignIn();
            var outlook = OutlookScene.Outlook(settings);
            var mail = OutlookScene.NewMail(outlook, "<p>See the link</p>");
            mail.Recipients.Add("bo@customer.example");
            // An inline reply is transformed from Outlook's ItemSend handler instead of through
            // ShouldCloseAndSend.
            var wrapper = OutlookScene.Wrap(mail, isInlineResponse: true);
            wrapper.FeatureFlags.IsLinkTrackingActive = true;
            // As the add-in does for an inline reply: transformed while Outlook sends it.
            outlook.ItemSend += (object item, ref bool cancel) => wrapper.TransformTrackedMail();

            mail.Send();

            // Open tracking is off, so no pixel is inserted; only the link-tracking flag reaches
            // the marker.
            Assert.DoesNotContain("spacer.gif", mail.HTMLBody);
            // The template part is empty and the flags are "l", giving yw-<track id>-<key>--l.
            Assert.Contains(string.Format("<br id=\"yw-{0}-{1}--l\"", settings.User.TrackId, wrapper.TrackKey), mail.HTMLBody);
            // This freshly signed-up user has no saved BCC preference, so no BCC recipient may
            // appear.
            Assert.DoesNotContain(mail.Recipients.Cast<Recipient>(), r => r.Type == (int)OlMailRecipientType.olBCC);
            Assert.NotNull(OutlookScene.WaitForRecord("messages", m => (string)m["track_key"] == wrapper.TrackKey && (string)m["flags"] == "l"));
        }

        /// <summary>
        /// A wrapped new mail starts with markers already in it. With no tracking flag set,
        /// TransformTrackedMail must remove all of them.
        /// </summary>
        [Fact]
        public void AnUntrackedMailLosesItsMarkersOnSend()
        {
            var settings = SignIn();
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p>Hi</p>");
            var wrapper = OutlookScene.Wrap(mail);
            Assert.True(wrapper.ContainsTrackingElements());

            wrapper.TransformTrackedMail();

            Assert.DoesNotContain("spacer.gif", mail.HTMLBody);
            // "spacer.gif" covers the pixels and "yw-" covers the flags marker.
            Assert.DoesNotContain("yw-", mail.HTMLBody);
        }

        /// <summary>
        /// Tokens are expired so the message registration is refused. It must then land in the
        /// local retry queue and succeed when replayed after a token refresh.
        /// </summary>
        [Fact]
        public void ARefusedRegistrationIsQueuedAndReplayedLater()
        {
            var settings = SignIn();
            var queue = new RetryJobProcessor(SQLite.Instance);
            // Tests share the local database, so the queue is cleared first. That way the single
            // row read below belongs to this test.
            queue.ClearQueue();
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p>Hi</p>");
            mail.Recipients.Add("bo@customer.example");
            var wrapper = OutlookScene.Wrap(mail, queue);
            wrapper.FeatureFlags.IsOpenTrackingActive = true;
            // Makes the server refuse the user's current tokens, so the registration made during
            // the transform fails.
            Admin("users/" + settings.User.Email + "/expire_tokens");

            wrapper.TransformTrackedMail();

            RequestData queued = null;
            // Queuing happens in the background. The loop polls up to 100 times at 100 ms, about
            // ten seconds, and Single() requires the job to hold exactly one request.
            for (var i = 0; i < 100 && queued == null; i++)
            {
                using (var db = SQLite.Instance.GetDatabase())
                    queued = db.FirstOrDefault<RetryJob>("SELECT * FROM RetryQueue")?.GetRequestData().Single();
                Thread.Sleep(100);
            }
            Assert.NotNull(queued);
            Assert.Equal(UrlConfig.AppSite + "/api/v1/messages", queued.Url);
            // The queued body carries this mail's key, so replaying it registers exactly this
            // message.
            Assert.Contains(wrapper.TrackKey, queued.JsonBody);

            // The refresh has to come first, because the queued request is replayed with the
            // user's current token.
            new TokenRefreshProcessor { SettingsManager = settings }.Process();
            Assert.True(queue.ProcessNextJob());
            Assert.Contains(Records("messages"), m => (string)m["track_key"] == wrapper.TrackKey);
        }

        /// <summary>
        /// Sends the meeting twice, the second time after moving its start by an hour. Each
        /// request, and the appointment itself, must hold the sync address exactly once, so a
        /// re-send must not add a duplicate.
        /// </summary>
        [Fact]
        public void AMeetingSyncedToSalesforceGoesToTheSyncAddressOnce()
        {
            // A fresh Outlook session with one IMAP account. No user signs in for this test.
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("Ann Example", NewEmail(), OlAccountType.olImap);
            var appointment = (AppointmentItemClass)outlook.CreateItem(OlItemType.olAppointmentItem);
            appointment.Subject = "Demo";
            appointment.Recipients.Add("bo@customer.example");
            // A map id is set, so IsCalendarSyncEnabled holds and the handler adds the sync
            // recipient.
            var wrapper = new AppointmentItemWrapper(appointment) { CalendarSyncEventMapId = "4711" };
            var requests = new List<MeetingItemClass>();
            // As the add-in does when a meeting request goes out.
            outlook.ItemSend += (object item, ref bool cancel) =>
            {
                requests.Add((MeetingItemClass)item);
                if (wrapper.IsCalendarSyncEnabled)
                    new AddCalendarSyncRecipientContext { MeetingItem = (MeetingItem)item, AppointmentItemWrapper = wrapper }.Execute();
            };

            appointment.Send();
            appointment.Start = appointment.Start.AddHours(1);
            appointment.Send();

            // The expected address is built from the map id and the configured domain: for 4711 it
            // is sync+4711@ followed by the CalendarSync.Domain setting.
            var sync = "sync+4711@" + ConfigurationManager.AppSettings["CalendarSync.Domain"];
            Assert.Equal(2, requests.Count);
            Assert.All(requests, request => Assert.Single(request.Recipients.Cast<Recipient>(), r => r.Address == sync));
            Assert.Single(appointment.Recipients.Cast<Recipient>(), r => r.Address == sync);
            // A new wrapper over the same appointment reads 4711 back, so the id does not depend
            // on the first wrapper.
            Assert.Equal("4711", new AppointmentItemWrapper(appointment).CalendarSyncEventMapId);
        }

        /// <summary>
        /// Three near misses: the right alias on a longer host that starts with the domain, the
        /// right domain with a different local part, and the domain with its first dot turned into
        /// a hyphen. None of them may count as the sync address.
        /// </summary>
        [Fact]
        public void AnAttendeeWhoseAddressMerelyContainsTheSyncAliasOrDomainIsNoSyncAddress()
        {
            var domain = ConfigurationManager.AppSettings["CalendarSync.Domain"];
            var appointment = (AppointmentItemClass)new ApplicationClass().CreateItem(OlItemType.olAppointmentItem);
            appointment.Recipients.Add("sync+4711@" + domain + ".customer.example");
            appointment.Recipients.Add("bo.sync@" + domain);
            // The count of 1 replaces only the first dot, so a domain a.b.c becomes a-b.c.
            appointment.Recipients.Add("sync+4711@" + new Regex(@"\.").Replace(domain, "-", 1));

            var wrapper = new AppointmentItemWrapper(appointment);

            Assert.Null(wrapper.CalendarSyncEventMapId);
            Assert.False(wrapper.IsCalendarSyncEnabled);
        }

        /// <summary>
        /// The COM errors thrown by the entry's properties must not escape; GetEmailAddress returns
        /// null instead.
        /// </summary>
        [Fact]
        public void AnAddressEntryOutlookFailsToReadHasNoAddress()
        {
            Assert.Null(new UnreadableEntry().GetEmailAddress());
        }

        /// <summary>
        /// An address entry whose every property fails with a COM error, as Outlook's do when their
        /// address book cannot be reached.
        /// </summary>
        private class UnreadableEntry : AddressEntry
        {
            public string Type => throw new COMException();
            public string Name => throw new COMException();
            public string Address => throw new COMException();
            public OlAddressEntryUserType AddressEntryUserType => throw new COMException();
            public PropertyAccessor PropertyAccessor => throw new COMException();
            public ExchangeUser GetExchangeUser() => throw new COMException();
            public ExchangeDistributionList GetExchangeDistributionList() => throw new COMException();
        }
    }
}
