/*
 * Checks the background machinery against the backend: the local SQLite retry queue, push
 * notifications with their polling fallback, and log uploads. Retry tests clear the shared queue
 * before adding a job, then call ProcessNextJob. It returns true when the replay succeeded, and
 * false on failure or on an empty queue. Push tests pair a PubnubClient with a handler whose Ran
 * event and Runs counter record each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Contexts;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Net;
using Elvilia.Net;
using Elvilia.Services;
using Newtonsoft.Json;
using NLog;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Tests.Backend
{
    public class BackgroundJobTests
    {
        [Fact]
        public void AQueuedRequestIsReplayedWithTheUsersToken()
        {
            var settings = SignIn();
            var processor = new RetryJobProcessor(SQLite.Instance);
            // The queue is cleared so ProcessNextJob picks this job and no leftover from another
            // test.
            processor.ClearQueue();
            var preferences = settings.User.Preferences;
            // Toggled, so the later comparison can only pass if the replayed PUT took effect.
            preferences.SenderEvents = !preferences.SenderEvents;
            processor.AddRequest(new[]
            {
                new RequestData
                {
                    // Authenticated marks the request to be sent with the user's token on replay;
                    // the preferences PUT needs it.
                    Url = UrlConfig.UsersApiUrl + "/user_preferences", Method = "PUT", Authenticated = true,
                    JsonBody = JsonConvert.SerializeObject(new { preferences })
                }
            });

            Assert.True(processor.ProcessNextJob());

            settings.UpdateUser();
            Assert.Equal(preferences.SenderEvents, settings.User.Preferences.SenderEvents);
            // The successful job was removed, so the now empty queue gives false.
            Assert.False(processor.ProcessNextJob());
        }

        [Fact]
        public void AFailedReplayGoesBackInTheQueueCounted()
        {
            SignIn();
            var processor = new RetryJobProcessor(SQLite.Instance);
            processor.ClearQueue();
            // An unauthenticated GET to an endpoint the server does not have, so the replay fails.
            processor.AddRequest(new[] { new RequestData { Url = UrlConfig.AppSite + "/no/such/endpoint", Method = "GET" } });

            Assert.False(processor.ProcessNextJob());

            using (var db = SQLite.Instance.GetDatabase())
                Assert.Equal(1, db.Query<RetryJob>().Single().FailedAttempts);
            // The failed job is removed so it cannot be picked up by later tests.
            processor.ClearQueue();
        }

        [Fact]
        public void APushedNotificationRunsTheHandlerListeningForIt()
        {
            var settings = SignIn();
            var client = new PubnubClient(settings.User.Push);
            client.Initialize();
            // Listens for "events.changed" only.
            var handler = new Handler("events.changed");
            new PubnubListenerContext { PubnubClient = client, MessageHandlerContext = handler }.Execute();
            // Gives the subscription time to come up before anything is published.
            Thread.Sleep(500);

            // An unrelated notification goes first. Runs equal to 1 below proves it did not start
            // the handler.
            Admin("users/" + settings.User.Email + "/publish", new { notify = "user.somethingElse" });
            Admin("users/" + settings.User.Email + "/publish", new { notify = "events.changed" });

            Assert.True(handler.Ran.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(1, handler.Runs);
            Assert.False(client.InErrorState);
        }

        [Fact]
        public void WhenTheChannelCannotBeReadTheHandlerIsPolled()
        {
            var settings = SignIn();
            var push = settings.User.Push;
            // A wrong subscribe key makes the channel unreadable. The client ends in its error
            // state, and the handler, which allows polling, is run on the timer instead.
            var client = new PubnubClient(new ElviliaModel.PushModel { SubscribeKey = "wrong-key", Channel = push.Channel, CipherKey = push.CipherKey });
            // The first poll fails; polling goes on.
            var handler = new Handler("events.changed") { Polls = true, FailsFirst = true };
            // Polling every 100 ms keeps the wait short.
            new PubnubListenerContext { PubnubClient = client, MessageHandlerContext = handler,
                                        PollingTimerProvider = () => Observable.Timer(TimeSpan.FromMilliseconds(100)) }.Execute();

            client.Initialize();

            // With FailsFirst the first run throws before Ran is set, so Ran is only set by a
            // later run. Success here means polling went on after the failure.
            Assert.True(handler.Ran.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(client.InErrorState);
        }

        [Fact]
        public void TodaysLogsAreUploaded()
        {
            SignIn();
            // The path of the NLog target named "file". Its file name must appear at the end of
            // the uploaded key.
            var logPath = Elvilia.Extensions.LoggerExtensions.GetFileTargetPath(LogManager.GetCurrentClassLogger(), "file");
            LogManager.GetCurrentClassLogger().Info("a line to upload");
            // Flushing writes the line to the file before the upload reads it.
            LogManager.Flush();
            var context = new UploadLogsContext { UploadService = new UploadService { Preferences = Data.Settings.SettingsManager.Instance.Preferences } };

            context.Execute();

            Assert.True(context.Success);
            Assert.Contains(Get("/_admin/uploads"), u => (string)u["bucket"] == "logs" && ((string)u["key"]).EndsWith(Path.GetFileName(logPath)));

            // The next upload goes to an endpoint that does not take it.
            context.UploadService = new MisdirectedUpload { Preferences = context.UploadService.Preferences };
            // Same context with an upload service whose URL gets "/none" appended, so the endpoint
            // refuses it and Success turns false.
            context.Execute();
            Assert.False(context.Success);
        }

        private class MisdirectedUpload : UploadService
        {
            public override Task<HttpResponseMessage> PostUpload(string url, Dictionary<string, string> postParameters, FileInfo fileInfo)
            {
                return base.PostUpload(url + "/none", postParameters, fileInfo);
            }
        }

        /// <summary>
        /// A handler for the listener that records its runs, can be set to allow polling, and can
        /// be told to throw on its first run.
        /// </summary>
        private class Handler : PubnubMessageHandlerContext
        {
            private readonly HashSet<string> _messages;

            public Handler(string message)
            {
                _messages = new HashSet<string> { message };
            }

            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();
            public int Runs;
            public bool Polls;
            public bool FailsFirst;

            public override HashSet<string> PubnubMessages { get { return _messages; } }
            public override bool IsAlreadyProcessing { get { return false; } }
            public override bool AllowsPolling { get { return Polls; } }

            public override void Execute()
            {
                // Interlocked because runs can arrive on timer threads. The count goes up before
                // the throw, so the failing run is counted too.
                if (Interlocked.Increment(ref Runs) == 1 && FailsFirst)
                    throw new InvalidOperationException("the first run fails");
                Ran.Set();
            }
        }
    }
}
