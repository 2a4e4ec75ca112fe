using System;
using System.Linq;
using System.Reflection;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Office.Diagnostics.Network;
using Elvilia.Tests.Backend;
using Xunit;

namespace Elvilia.Office.Diagnostics.Tests
{
    /// <summary>
    /// The network diagnostics against the backend stand-in and the loopback address; nothing here
    /// leaves this machine.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Private instance members: ServiceAvailabilityTest's Initialize and _pingTests, and each
        /// ping's Uri field.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The ping tests are internal; the public tests build them from an address.
        /// </summary>
        private static ITest PingTest(string name, string uri)
        {
            // The type is looked up by full name in the assembly that declares ITest; a wrong name
            // makes GetType return null, and CreateInstance then throws instead of returning a
            // test.
            return (ITest)Activator.CreateInstance(typeof(ITest).Assembly.GetType("Elvilia.Office.Diagnostics.Network." + name), uri);
        }

        [Fact]
        public void EveryBackendServiceTheAvailabilityTestPingsAnswers()
        {
            // Run would first ping google.com and bing.com and end with pubsub.pubnub.com, so the
            // service pings it builds from the settings are run here without those hosts.
            var test = new ServiceAvailabilityTest();
            // Only Initialize is invoked, which fills _pingTests without going through Run.
            typeof(ServiceAvailabilityTest).GetMethod("Initialize", Private).Invoke(test, null);
            var pings = (ITest[])typeof(ServiceAvailabilityTest).GetField("_pingTests", Private).GetValue(test);
            // The addresses are read in the same order as the pings, so uris[i] below belongs to
            // pings[i].
            var uris = pings.Select(p => (Uri)p.GetType().GetField("Uri", Private).GetValue(p)).ToList();

            // The one remaining outside host is only checked here and never pinged.
            Assert.Equal(new[] { "pubsub.pubnub.com" }, uris.Where(u => !u.IsLoopback).Select(u => u.Host));
            foreach (var ping in pings.Where((p, i) => uris[i].IsLoopback))
            {
                ping.Run();
                Assert.True(ping.Result == TestResult.Pass, ping.Status.Message);
            }
            // This pins the count of loopback service pings, so adding or removing a backend
            // service in the settings makes this fail.
            Assert.Equal(13, uris.Count(u => u.IsLoopback));
        }

        [Fact]
        public void AGetPingCountsSuccessAndNotFoundAsUpAndAnythingElseAsDown()
        {
            var notFound = PingTest("GetPingTest", UrlConfig.AppSite + "/no/such/page");
            notFound.Run();
            Assert.Equal(TestResult.Pass, notFound.Result);

            // The availabilities call without a token is refused with 401.
            var refused = PingTest("GetPingTest", UrlConfig.AvailabilitiesApi + "/api/availabilities");
            refused.Run();
            Assert.Equal(TestResult.Fail, refused.Result);
            Assert.Contains("401", refused.Status.Message);

            // Nothing listens on the discard port: the failure is reported, and the result is a failure.
            var closed = PingTest("GetPingTest", "http://127.0.0.1:9/ping");
            closed.Run();
            // Both the status level and the overall result must be Fail.
            Assert.Equal(TestResult.Fail, closed.Status.Level);
            Assert.Equal(TestResult.Fail, closed.Result);
        }

        [Fact]
        public void TheLoopbackAnswersAPing()
        {
            var ping = PingTest("ICMPPingTest", "http://127.0.0.1");
            ping.Run();
            Assert.True(ping.Result == TestResult.Pass, ping.Status.Message);
            Assert.StartsWith("Ping took", ping.Status.Message);
        }

        [Fact]
        public void TheSignedInUsersAvailabilitiesAreFetched()
        {
            SignIn(BackendStandIn.SignUp(BackendStandIn.NewEmail()).AccessToken);
            try
            {
                var test = new AvailabilitiesTest();
                test.Run();
                Assert.Equal(TestResult.Pass, test.Result);
            }
            finally
            {
                SettingsManager.Instance.ElviliaModel = null;
            }
        }

        [Fact]
        public void AvailabilitiesPassWithoutAUserAndFailWithARefusedToken()
        {
            // Cleared first, because an earlier test may have left a user in the shared settings.
            SettingsManager.Instance.ElviliaModel = null;
            var test = new AvailabilitiesTest();
            test.Run();
            Assert.Equal(TestResult.Pass, test.Result);
            Assert.Contains("not authenticated", test.Status.Message);

            SignIn("not-a-token");
            try
            {
                test.Run();
                Assert.Equal(TestResult.Fail, test.Result);
                Assert.Contains("Get availabilities failed", test.Status.Message);
            }
            finally
            {
                SettingsManager.Instance.ElviliaModel = null;
            }
        }

        private static void SignIn(string accessToken)
        {
            // Only the access token is filled in; the rest of the model keeps its defaults.
            SettingsManager.Instance.ElviliaModel = new ElviliaModel
            {
                User = new ElviliaModel.UserModel { OAuth = new ElviliaModel.OAuthModel { AccessToken = accessToken } }
            };
        }
    }
}
