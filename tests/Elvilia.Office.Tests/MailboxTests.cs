/*
 * Exercises the add-in's mailbox work end to end: open notifications, reply sync and calendar
 * reads. Each test starts an Outlook application with one account, builds the context under test
 * with its services set by hand, then calls Execute one or more times. It then checks what was
 * shown, what the backend recorded or what reached a service. The reply-sync tests share the
 * ReplySync helper, which clears the static folder skip list and can hold the watermark in memory,
 * so that repeated Execute calls in one test see each other's progress. SeenReplies and
 * TimedOutEvents override service methods to record calls or to fail them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Exceptions;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Net;
using Elvilia.Office.Contexts;
using Elvilia.Office.Contexts.ReplySync;
using Elvilia.Office.Helpers;
using Elvilia.Office.Manager;
using Elvilia.Office.Services;
using Elvilia.Services;
using Elvilia.Tests;
using Microsoft.Office.Interop.Outlook;
using NLog;
using NLog.Targets;
using Redemption;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Tests
{
    public class MailboxTests
    {
        /// <summary>
        /// One static client for every pixel fetch made by Open.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public void EachNewOpenOfASentMailIsShownOnce()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olImap);
            // The events service is not overridden, so any toast depends on what the backend
            // reports for the pixel fetches below.
            var context = new ProcessEventNotificationsContext { MessageEventsService = new MessageEventsService() };
            // Collects every toast the context would display, through the non-public setter that
            // follows.
            var shown = new List<EventNotification>();
            // The program shows NotificationManager's WPF toast, which Mono cannot make; the
            // context's own seam for the toast takes its place.
            typeof(ProcessEventNotificationsContext).GetProperty("ShowEventNotification", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(context, (Action<EventNotification>)shown.Add);
            // Two recipients, so the expected first line names the first of them and a count of
            // one.
            SendRegistered(outlook, "Quarterly numbers", new[] { "ada@customer.example", "grace@customer.example" }, out var trackKey);

            // The recipient's mail program fetches the pixel twice.
            Open(settings.User.TrackId, trackKey);
            Open(settings.User.TrackId, trackKey);
            // Execute runs twice, and the single expected toast means neither the repeated fetch
            // nor the second run adds another.
            context.Execute();
            context.Execute();

            var toast = Assert.Single(shown);
            Assert.Equal("ada@customer.example or 1 others opened", toast.FirstLine);
            Assert.Equal("Quarterly numbers", toast.Subject);
            Assert.Equal("open", toast.Icon);
        }

        [Fact]
        public void AnEventsRequestThatTimesOutIsOnlyAWarning()
        {
            // GetMessageEvents fails with a 408 on every call in this test.
            var context = new ProcessEventNotificationsContext { MessageEventsService = new TimedOutEvents() };
            // The layout keeps only the level, so the assertion checks severities and nothing
            // else.
            var log = new MemoryTarget("events") { Layout = "${level}" };
            // The rule covers Warn to Fatal and only the context's own logger, so lower levels and
            // other loggers never reach this target.
            LogManager.Configuration.AddRule(LogLevel.Warn, LogLevel.Fatal, log, context.Logger.Name);
            // Loggers that already exist pick up the new rule only after this call.
            LogManager.ReconfigExistingLoggers();
            try
            {
                context.Execute();
            }
            finally
            {
                // Removing the target keeps later tests from writing into this test's memory
                // target.
                LogManager.Configuration.RemoveTarget("events");
            }

            // Exactly one entry at Warn and none at Error or above; Execute has no catch around it
            // here, so it also returned normally.
            Assert.Equal(new[] { "Warn" }, log.Logs);
        }

        [Fact]
        public void AReplyToARegisteredMailIsSyncedOnceReplySyncStarts()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olExchange);
            var sent = SendRegistered(outlook, "Proposal", new[] { "ada@customer.example" }, out var trackKey);
            var reply = ReplyFrom(sent, "ada@customer.example");
            // The last run before this start ended before the reply came in.
            using (var file = new FileStream(Path.Combine(SettingsManager.FolderPath, "replysync"), FileMode.Create))
                new LastOperationTimeHelper(file).UpdateLastOperationTime(reply.ReceivedTime.AddMinutes(-5));
            // ReplySync gets no last run, so the context keeps its own LastSyncTimeHelper rather
            // than an in-memory one; the file written above sets its start five minutes before the
            // reply.
            var initializer = new ReplySyncInitializer(TimeSpan.FromMinutes(5)) { SettingsManager = settings, ReplySyncContext = ReplySync(settings) };

            // The initializer drives the sync, so the test never calls Execute and instead polls
            // the backend for a reply event on trackKey.
            initializer.Initialize();
            try
            {
                WaitFor(() => Records("message_events").Any(e => (string)e["track_key"] == trackKey && (string)e["event"] == "reply"));
            }
            finally
            {
                // Stop sits in finally, so a failed wait does not leave reply sync running into
                // later tests.
                initializer.Stop();
            }

            // Assert.Single requires exactly one stored reply with this ConversationIndex, which
            // proves the reply was not synced twice.
            var synced = Assert.Single(Records("replies"), r => (string)r["mailstore_id"] == reply.ConversationIndex);
            Assert.Equal("ada@customer.example", (string)synced["from"]);
            Assert.Equal(1, (int)synced["mailstore_thread_level"]);
        }

        [Fact]
        public void ASecondRunSyncsOnlyRepliesReceivedSinceTheFirst()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olExchange);
            // Received two minutes ago, after the watermark ten minutes back, so the first run
            // picks it up.
            ReplyFrom(Send(outlook, "Proposal", "ada@customer.example"), "ada@customer.example", DateTime.Now.AddMinutes(-2));
            var seen = new SeenReplies();
            var context = ReplySync(settings, seen, DateTime.Now.AddMinutes(-10));

            context.Execute();
            // This reply arrives after the first run has finished, so only the second run can see
            // it.
            ReplyFrom(Send(outlook, "Invoice", "grace@customer.example"), "grace@customer.example");
            context.Execute();

            // Each subject appears once and in order: the second run did not pass RE: Proposal
            // again, so the first run had moved the watermark past it.
            Assert.Equal(new[] { "RE: Proposal", "RE: Invoice" }, seen.Subjects);
        }

        [Fact]
        public void WhileOutlookIsOfflineNothingIsSyncedAndNothingIsSkipped()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olExchange);
            ReplyFrom(Send(outlook, "Proposal", "ada@customer.example"), "ada@customer.example");
            var seen = new SeenReplies();
            var context = ReplySync(settings, seen, DateTime.Now.AddMinutes(-10));
            // Watermark read before any run, to compare after the offline run.
            var watermark = context.LastSyncTimeHelper.CalculateLastOperationTime();

            outlook.Session.Offline = true;
            context.Execute();
            Assert.Empty(seen.Subjects);
            // An offline run leaves the watermark where it was, which is why the reply is still
            // found once Outlook is back online.
            Assert.Equal(watermark, context.LastSyncTimeHelper.CalculateLastOperationTime());

            outlook.Session.Offline = false;
            context.Execute();
            Assert.Equal(new[] { "RE: Proposal" }, seen.Subjects);
        }

        [Fact]
        public void ARunWhoseSessionCannotBeHadDoesNotStopTheNext()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olExchange);
            ReplyFrom(Send(outlook, "Proposal", "ada@customer.example"), "ada@customer.example");
            var seen = new SeenReplies();
            var context = ReplySync(settings, seen, DateTime.Now.AddMinutes(-10));
            var factory = context.RDOSessionFactory;
            // From here on, every session request fails as if the profile were missing.
            context.RDOSessionFactory = () => throw new COMException("The profile is not available.");

            // The COMException is not caught inside Execute; it reaches the caller.
            Assert.Throws<COMException>(() => context.Execute());
            context.RDOSessionFactory = factory;
            // The same context works again after the failure, and because the failed run moved
            // nothing, this run finds the reply.
            context.Execute();

            Assert.Equal(new[] { "RE: Proposal" }, seen.Subjects);
        }

        [Fact]
        public void ABacklogLargerThanABatchIsSyncedOldestFirstOverSeveralRuns()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olExchange);
            var now = DateTime.Now;
            // Created out of order; by received time they run One (-3 min), Two (-2 min), Three
            // (-1 min), which is the order sync must follow.
            ReplyFrom(Send(outlook, "Three", "ada@customer.example"), "ada@customer.example", now.AddMinutes(-1));
            ReplyFrom(Send(outlook, "One", "ada@customer.example"), "ada@customer.example", now.AddMinutes(-3));
            ReplyFrom(Send(outlook, "Two", "ada@customer.example"), "ada@customer.example", now.AddMinutes(-2));
            var seen = new SeenReplies();
            var context = ReplySync(settings, seen, now.AddMinutes(-10));
            // A batch of two against three pending replies forces a second run.
            context.MaxBatchSize = 2;

            context.Execute();
            Assert.Equal(new[] { "RE: One", "RE: Two" }, seen.Subjects);

            // The next run starts at the last reply handled, which the server takes once.
            context.Execute();
            // Trace: after run one the watermark is RE: Two's time (-2 min); run two starts at
            // that time inclusively, so RE: Two is passed on again before RE: Three.
            Assert.Equal(new[] { "RE: One", "RE: Two", "RE: Two", "RE: Three" }, seen.Subjects);
        }

        [Fact]
        public void ALostExchangeConnectionEndsTheRunAndTheNextResumesWhereItStopped()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email, OlAccountType.olExchange);
            var now = DateTime.Now;
            ReplyFrom(Send(outlook, "One", "ada@customer.example"), "ada@customer.example", now.AddMinutes(-3));
            ReplyFrom(Send(outlook, "Two", "ada@customer.example"), "ada@customer.example", now.AddMinutes(-2));
            ReplyFrom(Send(outlook, "Three", "ada@customer.example"), "ada@customer.example", now.AddMinutes(-1));
            // SyncReply throws the lost-Exchange COMException when it reaches RE: Two.
            var seen = new SeenReplies { LostConnectionAt = "RE: Two" };
            var context = ReplySync(settings, seen, now.AddMinutes(-10));

            // Not wrapped in Assert.Throws: the lost connection ends the run without the exception
            // reaching the test.
            context.Execute();
            // RE: Two threw before it was recorded, and RE: Three was never attempted.
            Assert.Equal(new[] { "RE: One" }, seen.Subjects);

            seen.LostConnectionAt = null;
            context.Execute();
            // The run restarts at RE: One, the last reply handled, so RE: One appears twice before
            // RE: Two and RE: Three.
            Assert.Equal(new[] { "RE: One", "RE: One", "RE: Two", "RE: Three" }, seen.Subjects);
        }

        [Fact]
        public void TheCalendarIsReadOverWholeDays()
        {
            // No SignIn here; these calendar tests run with just an Outlook account.
            var outlook = Outlook(NewEmail(), OlAccountType.olExchange);
            var today = DateTime.Today;
            Appointment(outlook, "Late yesterday", today.AddHours(-1), today.AddMinutes(-30));
            Appointment(outlook, "Standup", today.AddHours(9), today.AddHours(9.25));
            Appointment(outlook, "Offsite", today.AddDays(1), today.AddDays(2)).AllDayEvent = true;
            Appointment(outlook, "In two days", today.AddDays(2).AddHours(9), today.AddDays(2).AddHours(10));
            // The range runs from 15:00 today to 08:00 tomorrow and is read as whole days from
            // today through tomorrow, so Standup at 09:00 today and Offsite tomorrow are in, while
            // the reply before midnight and the one in two days are out.
            var context = new GetAppointmentsInRangeContext { Measure = new Measure(), RangeStart = today.AddHours(15), RangeEnd = today.AddDays(1).AddHours(8) };

            context.Execute();

            // Sorted, because the order of FoundAppointments is not part of the check.
            Assert.Equal(new[] { "Offsite", "Standup" }, context.FoundAppointments.Select(a => a.Subject).OrderBy(s => s));
            var standup = context.FoundAppointments.Single(a => a.Subject == "Standup");
            // Times come back with Kind Utc, converted from the local times they were saved with.
            Assert.Equal(DateTimeKind.Utc, standup.StartTimeUtc.Kind);
            Assert.Equal(today.AddHours(9).ToUniversalTime(), standup.StartTimeUtc);
            Assert.Equal(today.AddHours(9.25).ToUniversalTime(), standup.EndTimeUtc);
            Assert.False(standup.AllDayEvent);
            Assert.True(context.FoundAppointments.Single(a => a.Subject == "Offsite").AllDayEvent);
        }

        [Fact]
        public void EastOfUtcTheCalendarIsReadOverTheCallersDays()
        {
            // At UTC+9, local midnight falls on the previous UTC day; reading days in UTC would
            // pull in the appointment from late yesterday, so the expected result proves local
            // days are used.
            Clock.InTimeZone("Asia/Tokyo", () =>
            {
                var outlook = Outlook(NewEmail(), OlAccountType.olExchange);
                var today = DateTime.Today;
                Appointment(outlook, "Late yesterday", today.AddHours(-2), today.AddHours(-1));
                Appointment(outlook, "Standup", today.AddHours(9), today.AddHours(9.25));
                // RangeStart equal to RangeEnd means a single local day, widened to the whole of
                // it.
                var context = new GetAppointmentsInRangeContext { Measure = new Measure(), RangeStart = today, RangeEnd = today };

                context.Execute();

                Assert.Equal("Standup", Assert.Single(context.FoundAppointments).Subject);
            });
        }

        [Fact]
        public void EachRunOpensASessionOnTheProfileOutlookHasOpenThen()
        {
            var today = DateTime.Today;
            // The first application runs on the profile named First; the context is never told
            // which Outlook to use.
            var first = new ApplicationClass("First");
            ApplicationClass second = null;
            try
            {
                first.Session.AddAccount("Me", NewEmail(), OlAccountType.olExchange);
                Appointment(first, "In the first profile", today.AddHours(9), today.AddHours(10));
                var context = new GetAppointmentsInRangeContext { Measure = new Measure(), RangeStart = today, RangeEnd = today };
                context.Execute();
                Assert.Equal("In the first profile", Assert.Single(context.FoundAppointments).Subject);

                // A second application on profile Second starts while the first still runs; the
                // same context now reads only this calendar, so the session is chosen on each run,
                // not once.
                second = new ApplicationClass("Second");
                second.Session.AddAccount("Me", NewEmail(), OlAccountType.olExchange);
                Appointment(second, "In the second profile", today.AddHours(9), today.AddHours(10));
                context.Execute();
                Assert.Equal("In the second profile", Assert.Single(context.FoundAppointments).Subject);
            }
            finally
            {
                // Both applications quit in finally; second is null if the test failed before
                // starting it.
                second?.Quit();
                first.Quit();
            }
        }

        [Fact]
        public void ACalendarReadWithoutARangeFailsToTheCaller()
        {
            Outlook(NewEmail(), OlAccountType.olExchange);

            // Neither RangeStart nor RangeEnd is set; Execute throws an InvalidOperationException
            // whose message names RangeStart.
            var error = Assert.Throws<InvalidOperationException>(() => new GetAppointmentsInRangeContext { Measure = new Measure() }.Execute());
            Assert.Contains("RangeStart", error.Message);
        }

        /// <summary>
        /// Starts a new Outlook application with a single account named Me of the given type.
        /// </summary>
        private static ApplicationClass Outlook(string email, OlAccountType accountType)
        {
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("Me", email, accountType);
            return outlook;
        }

        private static MailItemClass Send(ApplicationClass outlook, string subject, params string[] to)
        {
            var mail = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            foreach (var address in to)
                mail.Recipients.Add(address);
            mail.Send();
            return mail;
        }

        /// <summary>
        /// Sends the mail and registers it with the backend as a tracked mail, as the add-in does
        /// on send.
        /// </summary>
        private static MailItemClass SendRegistered(ApplicationClass outlook, string subject, string[] to, out string trackKey)
        {
            var mail = Send(outlook, subject, to);
            // A GUID in N format, which is 32 hex digits without dashes; it is copied to a local
            // because a lambda cannot capture an out parameter.
            var key = trackKey = Guid.NewGuid().ToString("N");
            new MessageService().Register(mail, key, new FeatureFlags { IsTrackingActive = true }, false, null);
            // Blocks until the backend holds a messages record for the key, so later opens and
            // replies refer to a mail it knows.
            WaitFor(() => Records("messages").Any(m => (string)m["track_key"] == key));
            return mail;
        }

        /// <summary>
        /// The recipient's answer to the sent mail, arrived in the sender's inbox.
        /// </summary>
        private static MailItemClass ReplyFrom(MailItemClass sent, string from, DateTime? receivedTime = null)
        {
            var reply = sent.Reply();
            reply.Sender = sent.Session.ResolveAddress(from);
            // The reply lands in the sender's inbox; a null receivedTime is passed to Deliver
            // unchanged.
            return reply.Deliver(sent.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox), receivedTime);
        }

        private static AppointmentItemClass Appointment(ApplicationClass outlook, string subject, DateTime start, DateTime end)
        {
            var appointment = (AppointmentItemClass)outlook.CreateItem(OlItemType.olAppointmentItem);
            appointment.Subject = subject;
            appointment.Start = start;
            appointment.End = end;
            appointment.Save();
            return appointment;
        }

        /// <summary>
        /// Reply sync as the program puts it together, on the Outlook profile started last; with
        /// a last run time its watermark is kept in memory instead of the settings folder.
        /// </summary>
        private static ReplySyncContext ReplySync(SettingsManager settings, SyncReplyService service = null, DateTime? lastRun = null)
        {
            // Each test starts a new Outlook, whose folders the skip list must be read from.
            ReplySyncContext.ResetFolderEntryIdsToSkip();
            var context = new ReplySyncContext
            {
                SyncReplyService = service ?? new SyncReplyService(),
                NetworkStatusManager = NetworkStatusManager.Instance,
                SettingsManager = settings,
                MaxBatchSize = 500,
                RDOSessionFactory = () => new RDOSessionHelper()
            };
            // Set after the initializer, so it also reaches a SeenReplies passed in as the
            // service.
            context.SyncReplyService.RetryJobProcessor = new RetryJobProcessor(SQLite.Instance);
            if (lastRun.HasValue)
            {
                // A fresh MemoryStream for each context, so no watermark passes between tests or
                // lands in the settings folder.
                context.LastSyncTimeHelper = new LastOperationTimeHelper(new MemoryStream());
                context.LastSyncTimeHelper.UpdateLastOperationTime(lastRun);
            }
            return context;
        }

        private static void Open(string trackId, string trackKey)
        {
            // Fetches spacer.gif under /t/{trackId}/{trackKey} on the tracking host, blocking on
            // Result; any non-success status fails the test.
            Http.GetAsync(string.Format("http://{0}/t/{1}/{2}/spacer.gif", UrlConfig.TrackingHost, trackId, trackKey)).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The events request as it fails when the server answers 408 Request Timeout.
        /// </summary>
        private class TimedOutEvents : MessageEventsService
        {
            /// <summary>
            /// The method returns a faulted task instead of throwing, so the error shows wherever
            /// the context awaits the result.
            /// </summary>
            public override Task<MessageEventDigestModel> GetMessageEvents()
            {
                return Task.FromException<MessageEventDigestModel>(new ElviliaHttpException("Get message events failed", 408));
            }
        }

        /// <summary>
        /// Sends each reply on as the service does and keeps its subject; a subject set in
        /// LostConnectionAt fails as MAPI does when the Exchange server goes away.
        /// </summary>
        private class SeenReplies : SyncReplyService
        {
            /// <summary>
            /// Subjects in call order, with repeats kept, so that repeated deliveries show in the
            /// assertions.
            /// </summary>
            public readonly List<string> Subjects = new List<string>();
            public string LostConnectionAt;

            public override void SyncReply(RDOMail mail)
            {
                // The check comes before recording, so the failing reply is neither in Subjects
                // nor passed to the base service.
                if (mail.Subject == LostConnectionAt)
                    throw new COMException("The connection to Microsoft Exchange is unavailable.", unchecked((int)0x80040115));
                Subjects.Add(mail.Subject);
                // After recording, the reply still goes through the normal sync.
                base.SyncReply(mail);
            }
        }
    }
}
