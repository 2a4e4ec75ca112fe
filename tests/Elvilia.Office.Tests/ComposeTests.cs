/*
 * Checks what the compose contexts write into mails and appointments (templates, availability
 * lines and tracked links, each placed at the editor's caret), as well as how feedback files are
 * zipped. OutlookScene builds the scene for each test: an Outlook with the signed-in user's
 * account, a new HTML mail, the MailItemWrapper with tracking set up, and a caret placed after a
 * piece of the HTML. Each test then runs one context and compares the resulting HTMLBody text.
 * Tracked URLs are fetched without following redirects, to check that the tracking host sends the
 * reader on to the original target.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Threading;
using Elvilia.BigBrotherClient;
using Elvilia.Config;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Contexts;
using Elvilia.Office.Extensions;
using Elvilia.Office.Wrappers;
using Ionic.Zip;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;
using Document = Microsoft.Office.Interop.Word.Document;
using SelectionClass = Microsoft.Office.Interop.Word.SelectionClass;

namespace Elvilia.Office.Tests
{
    public class ComposeTests
    {
        [Fact]
        public void ATemplateFillsTheSubjectAndGoesInAtTheCaretInItsFontWithTrackedLinks()
        {
            var settings = SignIn();
            // Link tracking for templates is on, so the template's link gets rewritten and
            // EnableTracking is expected to run.
            settings.Preferences.TrackTemplateLinks = true;
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<div style=\"font-family:Georgia;font-size:12pt\">Dear Bo,<br>Regards</div>");
            var wrapper = OutlookScene.Wrap(mail);
            OutlookScene.PutCaretAfter(mail, "Dear Bo,<br>");
            var trackingTurnedOn = false;
            var template = new Template
            {
                TemplateId = 41, Subject = "Our offer",
                Bodies = new Bodies { UnsafeHtml = HttpUtility.HtmlEncode("<div>See <a href=\"http://example.com:8080/offer?id=7\">the offer</a></div><div></div><p style=\"color:red\">Valid today</p>") }
            };

            // A user whose numbers have a decimal comma; the font size is still written for CSS.
            OutlookScene.InCulture("de-DE", () => new InsertTemplateContext
            {
                MailItemWrapper = wrapper, Template = template, Preferences = settings.Preferences,
                TrackId = settings.User.TrackId, EnableTracking = () => trackingTurnedOn = true
            }.Execute());

            Assert.Equal("Our offer", mail.Subject);
            const string font = "style=\"font-family:'Georgia';font-size:12.0pt\"";
            // The pattern matches the inserted block literally except for the captured href. The
            // div takes the surrounding font, the empty div becomes a <br> with that font, and the
            // p keeps its own style without the font.
            var inserted = Regex.Match(mail.HTMLBody, Regex.Escape("Dear Bo,<br><div " + font + ">See <a href=\"") + "(?<href>[^\"]+)" +
                Regex.Escape("\">the offer</a></div><br " + font + "><p style=\"color:red\">Valid today</p>Regards"));
            Assert.True(inserted.Success, mail.HTMLBody);
            var href = inserted.Groups["href"].Value;
            // The rewritten href starts with the tracking host, the user's TrackId and the mail's
            // TrackKey.
            Assert.StartsWith(string.Format("http://{0}/tt/{1}/{2}/", UrlConfig.TrackingHost, settings.User.TrackId, wrapper.TrackKey), href);
            // Asked for without redirects, the tracked link must point back at the original URL,
            // port and query included.
            Assert.Equal("http://example.com:8080/offer?id=7", OutlookScene.Follow(href).Headers.Location.ToString());
            Assert.True(trackingTurnedOn);
            // With tracking the flag string is "lm"; the next test, without tracking, gets "m".
            Assert.Equal("lm", wrapper.FeatureFlags.ToString());
            Assert.Equal(new[] { 41 }, wrapper.TemplateIds);
        }

        [Fact]
        public void WithoutLinkTrackingATemplateKeepsItsLinksAndTheTypedSubject()
        {
            var settings = SignIn();
            settings.Preferences.TrackTemplateLinks = false;
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p>Bo</p>");
            mail.Subject = "Lunch on Friday";
            var wrapper = OutlookScene.Wrap(mail);
            var trackingTurnedOn = false;
            var template = new Template
            {
                TemplateId = 7, Subject = "Our offer",
                Bodies = new Bodies { UnsafeHtml = HttpUtility.HtmlEncode("<p style=\"margin:0\">Menu: <a href=\"http://example.com/menu\">here</a></p>") }
            };

            new InsertTemplateContext
            {
                MailItemWrapper = wrapper, Template = template, Preferences = settings.Preferences,
                TrackId = settings.User.TrackId, EnableTracking = () => trackingTurnedOn = true
            }.Execute();

            // A subject the user already typed is kept rather than replaced by the template's.
            Assert.Equal("Lunch on Friday", mail.Subject);
            // With no caret placed, the template goes in at the start of the body, and its link
            // and its own p style are left as they were.
            Assert.Contains("<body><p style=\"margin:0\">Menu: <a href=\"http://example.com/menu\">here</a></p><p>Bo</p>", mail.HTMLBody);
            Assert.False(trackingTurnedOn);
            Assert.Equal("m", wrapper.FeatureFlags.ToString());
        }

        [Fact]
        public void AnAppointmentTemplateFillsTheSubjectAndGoesInAtTheCaret()
        {
            var appointment = (AppointmentItemClass)new ApplicationClass().CreateItem(OlItemType.olAppointmentItem);
            appointment.HTMLBody = "<html><body><p>Room 4</p></body></html>";
            var template = new Template
            {
                TemplateId = 3, Subject = "Kick-off",
                Bodies = new Bodies { UnsafeHtml = HttpUtility.HtmlEncode("<div>Agenda: <a href=\"http://example.com/plan\">plan</a></div><div><span></span></div>") }
            };

            OutlookScene.InCulture("de-DE", () =>
                new InsertAppointmentTemplateContext { AppointmentItemWrapper = new AppointmentItemWrapper(appointment), Template = template }.Execute());

            Assert.Equal("Kick-off", appointment.Subject);
            const string font = "style=\"font-family:'Calibri';font-size:11.0pt\"";
            // A body with no font of its own gives the inserted block Calibri 11 pt; the div
            // holding an empty span becomes a styled <br>, and the link is not rewritten.
            Assert.Contains("<body><div " + font + ">Agenda: <a href=\"http://example.com/plan\">plan</a></div><br " + font + "><p>Room 4</p>",
                appointment.HTMLBody);
        }

        [Fact]
        public void AvailabilityGoesInAsOneLinePerSlotAtTheCaretAndIsCounted()
        {
            var settings = SignIn();
            var marker = Guid.NewGuid().ToString("N");
            // Events go to a buffered consumer and are tagged with a fresh id, so the one event
            // this test sends can be found among the backend's records.
            BigBrother.Instance.Consumer = new BufferedConsumer(new MemoryStream());
            BigBrother.Instance.Identify(marker);
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p>Could we meet?</p><p>Bo</p>");
            var wrapper = OutlookScene.Wrap(mail);
            OutlookScene.PutCaretAfter(mail, "<p>Could we meet?</p>");
            var monday = new DateTime(2030, 3, 4, 14, 0, 0, DateTimeKind.Utc);
            // Two slots, one half an hour long and one all-day, should give two lines and a count
            // of 2.
            var slots = new[]
            {
                new AppointmentModel { StartTimeUtc = monday, EndTimeUtc = monday.AddMinutes(30) },
                new AppointmentModel { StartTimeUtc = monday.AddDays(1), EndTimeUtc = monday.AddDays(2), AllDayEvent = true }
            };

            new InsertAvailabilityContext { MailItemWrapper = wrapper, AvailableTimes = slots }.Execute();

            // Each slot's display text goes in at the caret, in the order given, with each one
            // followed by <br/>.
            Assert.Contains("<p>Could we meet?</p>" + slots[0].GetRangeDisplayText() + "<br/>" + slots[1].GetRangeDisplayText() + "<br/><p>Bo</p>",
                mail.HTMLBody);
            // Flush sends the buffered event to the backend, and it must succeed before the record
            // is looked up.
            Assert.True(BigBrother.Instance.Consumer.Flush());
            var counted = Records("bigbrother_events").Single(e => (string)e["distinct_id"] == marker);
            Assert.Equal("InsertAvailabilityIntoEmailCompose", (string)counted["event"]);
            Assert.Equal(2, (int)counted["properties"]["NumberTimesInserted"]);
        }

        [Fact]
        public void APlainTextMailIsRefusedTemplatesAndAvailability()
        {
            var settings = SignIn();
            // A mail set to plain text has no HTML for either context to insert into.
            var mail = (MailItemClass)OutlookScene.Outlook(settings).CreateItem(OlItemType.olMailItem);
            mail.BodyFormat = OlBodyFormat.olFormatPlain;
            mail.Body = "Hi Bo";
            var wrapper = OutlookScene.Wrap(mail);
            var before = mail.HTMLBody;
            var template = new Template { TemplateId = 1, Subject = "Offer", Bodies = new Bodies { UnsafeHtml = "&lt;p&gt;Offer&lt;/p&gt;" } };

            Assert.Throws<InvalidOperationException>(() => new InsertTemplateContext
            {
                MailItemWrapper = wrapper, Template = template, Preferences = settings.Preferences,
                TrackId = settings.User.TrackId, EnableTracking = () => { }
            }.Execute());
            Assert.Throws<InvalidOperationException>(() => new InsertAvailabilityContext
            {
                MailItemWrapper = wrapper, AvailableTimes = new[] { new AppointmentModel { StartTimeUtc = DateTime.UtcNow, EndTimeUtc = DateTime.UtcNow.AddHours(1) } }
            }.Execute());

            // Nothing was written before the throw: the HTML is unchanged and the template's
            // subject was not applied.
            Assert.Equal(before, mail.HTMLBody);
            Assert.Null(mail.Subject);
        }

        [Fact]
        public void ATrackedLinkGoesInAtTheCaretAndLeadsThroughTheTrackingHostToItsTarget()
        {
            var settings = SignIn();
            var mail = OutlookScene.NewMail(OutlookScene.Outlook(settings), "<p>Prices:</p><p>Bo</p>");
            var wrapper = OutlookScene.Wrap(mail);
            OutlookScene.PutCaretAfter(mail, "<p>Prices:</p>");

            new CreateTrackedLinkContext
            {
                // Index takes the current hyperlink count, 0 in this mail, and that index becomes
                // part of the link key.
                TrackId = settings.User.TrackId, MailItemWrapper = wrapper, Index = wrapper.WordEditor.Hyperlinks.Count,
                Url = "example.com:8080/pricing?plan=pro", DisplayText = "Pricing & plans", Title = "The \"pro\" plan",
                ShouldOpenInNewWindow = true
            }.Execute();

            // LinkKey: hex digest of the target URL, the track key and the link's index, lower-cased.
            var linkKey = ("http://example.com:8080/pricing?plan=pro" + wrapper.TrackKey + "0").ToHexDigest().ToLower();
            var tracker = string.Format("http://{0}/tt/{1}/{2}/{3}/example.com:8080/pricing?plan=pro",
                UrlConfig.TrackingHost, settings.User.TrackId, wrapper.TrackKey, linkKey);
            // The quotes in the title and the & in the display text come out HTML-encoded, and
            // opening in a new window gives target="_blank".
            Assert.Contains("<p>Prices:</p><a href=\"" + tracker + "\" target=\"_blank\" title=\"The &quot;pro&quot; plan\">Pricing &amp; plans</a><p>Bo</p>",
                mail.HTMLBody);
            Assert.True(wrapper.FeatureFlags.IsLinkTrackingActive);
            Assert.True(wrapper.ContainsTrackingElements());

            var followed = OutlookScene.Follow(tracker);
            // The tracking host answers 302 Found, with the target URL including its scheme as the
            // Location.
            Assert.Equal(HttpStatusCode.Found, followed.StatusCode);
            Assert.Equal("http://example.com:8080/pricing?plan=pro", followed.Headers.Location.ToString());
        }

        [Fact]
        public void FeedbackFilesAreAttachedAsOneFlatZipOrElseSingly()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            // The log is named after the unique folder, so the zip name checked below is unique
            // too.
            var log = Path.Combine(folder.FullName, "elvilia-" + folder.Name + ".log");
            var perf = Path.Combine(folder.CreateSubdirectory("perf").FullName, "perf.log");
            File.WriteAllText(log, "add-in log");
            File.WriteAllText(perf, "timings");
            var mail = (MailItemClass)new ApplicationClass().CreateItem(OlItemType.olMailItem);

            // Two files with different names fit into one flat zip, which becomes a single
            // attachment named after the first file plus .zip.
            mail.AttachFilesAsZip(new[] { log, perf });

            var attachment = ((AttachmentsClass)mail.Attachments).Single();
            Assert.Equal(Path.GetFileName(log) + ".zip", attachment.FileName);
            // Entries keep only file names, so perf.log sits at the zip's root without its perf
            // folder.
            using (var zip = ZipFile.Read(new MemoryStream(attachment.Content)))
                Assert.Equal(new[] { Path.GetFileName(log), "perf.log" }, zip.EntryFileNames.OrderBy(n => n));

            // Files that cannot share one flat zip (two of one name) go singly, not as the earlier zip.
            var namesake = Path.Combine(folder.CreateSubdirectory("agent").FullName, Path.GetFileName(log));
            File.WriteAllText(namesake, "agent log");
            var later = (MailItemClass)new ApplicationClass().CreateItem(OlItemType.olMailItem);
            later.AttachFilesAsZip(new[] { log, namesake });
            // Each file became its own attachment, in the order given, with its content unchanged.
            Assert.Equal(new[] { "add-in log", "agent log" }, ((AttachmentsClass)later.Attachments).Select(a => Encoding.UTF8.GetString(a.Content)));
        }
    }

    /// <summary>
    /// Builds what the add-in finds in Outlook (used by the compose and the send tests): the
    /// signed-in user's account, a compose window and the wrapper the add-in keeps for it.
    /// </summary>
    internal static class OutlookScene
    {
        /// <summary>Outlook with the signed-in user's mail account.</summary>
        public static ApplicationClass Outlook(SettingsManager settings)
        {
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("Ann Example", settings.User.Email, OlAccountType.olImap);
            return outlook;
        }

        /// <summary>A new HTML mail with this body content, open in its compose window.</summary>
        public static MailItemClass NewMail(ApplicationClass outlook, string bodyContent)
        {
            var mail = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
            mail.HTMLBody = "<html><body>" + bodyContent + "</body></html>";
            return mail;
        }

        /// <summary>
        /// The wrapper of the mail's compose window, with tracking initialized as when the
        /// window opens.
        /// </summary>
        public static MailItemWrapper Wrap(MailItemClass mail, IRetryJobProcessor retryJobProcessor = null, bool isInlineResponse = false)
        {
            // The wrapper gets this thread's dispatcher and, unless one is passed in, a
            // RetryJobProcessor on the shared SQLite store; WordEditor is set in the initializer,
            // before InitializeTracking runs.
            var wrapper = new MailItemWrapper(mail, isInlineResponse, Dispatcher.CurrentDispatcher, new Measure(),
                retryJobProcessor ?? new RetryJobProcessor(SQLite.Instance))
            {
                WordEditor = (Document)mail.GetInspector.WordEditor
            };
            wrapper.InitializeTracking();
            return wrapper;
        }

        /// <summary>Puts the editor's caret just after this piece of the mail's HTML.</summary>
        public static void PutCaretAfter(MailItemClass mail, string html)
        {
            var selection = (SelectionClass)((Document)mail.GetInspector.WordEditor).Application.Selection;
            // The caret offset is where the piece ends in HTMLBody: "<p>Prices:</p>" found at 12
            // gives 12 + 14 = 26. A piece that is not found gives -1 plus its length.
            var at = mail.HTMLBody.IndexOf(html, StringComparison.Ordinal) + html.Length;
            // Start and end are equal, so the range is a bare caret rather than a selection.
            selection.SetRange(at, at);
        }

        /// <summary>Runs the action on this thread with the number and date formats of that culture, as a user's Outlook has them.</summary>
        public static void InCulture(string name, Action action)
        {
            // The old culture is put back in finally, even if the action throws, so later code on
            // this thread keeps its own formats.
            var before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        /// <summary>Asks for a tracking URL as a mail reader does, answering with the redirect itself.</summary>
        public static HttpResponseMessage Follow(string url)
        {
            // Redirects are not followed, so the response is the tracking host's own 302 with its
            // Location header; Result blocks until that response arrives.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                return client.GetAsync(url).Result;
        }

        /// <summary>Runs the dispatcher of this thread until the condition holds or ten seconds have passed.</summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            var frame = new DispatcherFrame();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // A timer fires every 50 ms from the start on a pool thread and posts the check to
            // this dispatcher at Background priority. The check ends the frame once the condition
            // holds or the deadline passes.
            using (new Timer(_ => dispatcher.BeginInvoke(DispatcherPriority.Background,
                       (Action)(() => frame.Continue = !condition() && DateTime.UtcNow < deadline)), null, 0, 50))
                Dispatcher.PushFrame(frame);
            // A false result means the ten seconds ran out before the condition held.
            return condition();
        }

        /// <summary>The backend's record of that kind that matches, waiting for it up to ten seconds.</summary>
        public static JToken WaitForRecord(string name, Func<JToken, bool> match)
        {
            // Up to 100 tries, 100 ms apart; a null result means nothing matched in about ten
            // seconds.
            for (var i = 0; i < 100; i++)
            {
                var found = Records(name).FirstOrDefault(match);
                if (found != null)
                    return found;
                Thread.Sleep(100);
            }
            return null;
        }
    }
}
