/*
 * Runs the built agent as its own process under mono, beside a running process named OUTLOOK, and
 * judges it by its exit code and by the backend's records. One test queues a POST in the retry
 * queue and expects the agent to send it as the signed-in user, then to end with 0 once the
 * OUTLOOK process is killed. The other expects 255 when nobody is signed in, or when no OUTLOOK
 * process runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Elvilia.Config;
using Elvilia.Data;
using Elvilia.Data.Models.Net;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Services;
using Elvilia.Tests.Backend;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Outlook.Agent.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Path of the Debug net48 build of the agent under the repository root; that build has to
        /// exist before these tests run.
        /// </summary>
        private static readonly string AgentExe = Path.Combine(SecondBackend.RepositoryRoot, "Elvilia.Office.Outlook.Agent/bin/Debug/net48/PelvaBex.exe");

        [Fact]
        public void TheAgentReplaysTheRetryQueueAndEndsWithZeroWhenOutlookCloses()
        {
            var settings = SignIn();
            var trackKey = Guid.NewGuid().ToString("N");
            var queue = new RetryJobProcessor(SQLite.Instance);
            // Emptying the queue first leaves only this request to replay, and the fresh track key
            // lets the test pick out its one message among the backend's records.
            queue.ClearQueue();
            Assert.True(queue.AddRequest(new[] { new RequestData { Url = UrlConfig.AppSite + MessageService.MessagesPath, Method = "POST",
                JsonBody = "{\"message\":{\"track_key\":\"" + trackKey + "\"}}", Authenticated = true } }));

            using (var outlook = StartOutlook())
            using (var agent = StartAgent())
            {
                // Polls up to 100 times, 100 ms apart, so about ten seconds, until the replayed
                // message reaches the backend.
                for (var i = 0; i < 100 && !Records("messages").Any(m => (string)m["track_key"] == trackKey); i++) Thread.Sleep(100);
                Assert.Equal(settings.User.Id, (int)Records("messages").Single(m => (string)m["track_key"] == trackKey)["user_id"]);

                outlook.Kill();
                Assert.True(agent.WaitForExit(15000));
                Assert.Equal(0, agent.ExitCode);
            }
        }

        [Fact]
        public void WithNobodySignedInOrWithoutOutlookTheAgentEndsWithMinusOne()
        {
            SettingsManager.Instance.Logout();
            using (var outlook = StartOutlook())
            using (var agent = StartAgent())
            {
                Assert.True(agent.WaitForExit(15000));
                // An exit value of -1 is seen as 255, because a process exit status keeps only its
                // low eight bits.
                Assert.Equal(255, agent.ExitCode);
                outlook.Kill();
            }

            SignIn();
            using (var agent = StartAgent())
            {
                Assert.True(agent.WaitForExit(15000));
                Assert.Equal(255, agent.ExitCode);
            }
        }

        // A copy of sleep named OUTLOOK stands for Outlook; the agent finds it by that name.
        private static Process StartOutlook()
        {
            var program = Path.Combine(PathHelper.GetUniqueTempFolder(), "OUTLOOK");
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();
            var outlook = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false });
            for (var i = 0; i < 50 && !Process.GetProcessesByName("OUTLOOK").Any(); i++) Thread.Sleep(100);
            return outlook;
        }

        // As the add-in starts it: the exe beside the add-in's config, no arguments.
        private static Process StartAgent()
        {
            return Process.Start(new ProcessStartInfo("mono", "\"" + AgentExe + "\"") { UseShellExecute = false });
        }
    }
}
