/*
 * Checks general internet access first and, only if that passes, runs a GetPingTest against each
 * configured service endpoint. Statuses from the child tests are relayed through this test's
 * StatusChanged. Every endpoint is tried even after one fails, and the test passes only when all
 * of them pass.
 */
using System.Diagnostics.CodeAnalysis;
using Elvilia.Config;

namespace Elvilia.Office.Diagnostics.Network
{
    [ExcludeFromCodeCoverage]
    public class ServiceAvailabilityTest : TestBase
    {
        /// <summary>
        /// Null until the first Run; Initialize replaces it on every run, so handlers attached
        /// during earlier runs stay on discarded instances.
        /// </summary>
        private ITest[] _pingTests;

        public override void Run()
        {
            Initialize();

            // first check internet connectivity
            var pingTest = new InternetConnectivityTest();
            pingTest.StatusChanged += UpdateStatus;
            pingTest.Run();
            if (pingTest.Result != TestResult.Pass)
            {
                // no point in even running our tests, we are most probably offline
                UpdateStatus("It appears you are offline so we have stopped the tests. " +
                    "Please connect to the Internet and try again.");
                // The offline message goes out at Info level while Result is Fail.
                Result = TestResult.Fail;
                return;
            }

            var result = true;
            foreach (var serviceTest in _pingTests)
            {
                serviceTest.StatusChanged += UpdateStatus;
                serviceTest.Run();
                // &= records a failure without stopping the loop, so later endpoints still run and
                // report.
                result &= serviceTest.Result == TestResult.Pass;
            }

            Result = result ? TestResult.Pass : TestResult.Fail;
        }

        /// <summary>
        /// Initialize our ping test
        /// </summary>
        private void Initialize()
        {
            // Most entries append /ping to a configured base URL; two use their address unchanged.
            _pingTests = new ITest[]
            {                
                new GetPingTest(UrlConfig.AppSite + "/ping"),
                new GetPingTest(UrlConfig.AvalancheApi + "/ping"),
                new GetPingTest(UrlConfig.AvailabilitiesApi + "/ping"),
                new GetPingTest(UrlConfig.AccountCompletionApi + "/ping"),                
                new GetPingTest(UrlConfig.BigBrotherApi + "/ping"),
                new GetPingTest(UrlConfig.IdentityApi + "/ping"),
                new GetPingTest(UrlConfig.LumberjackApi),
                new GetPingTest(UrlConfig.PresentationApi + "/ping"),
                new GetPingTest(UrlConfig.MailMergeApi + "/ping"),
                new GetPingTest(UrlConfig.MezcalApi + "/ping"),
                new GetPingTest(UrlConfig.SavalasApi + "/ping"),
                new GetPingTest(UrlConfig.MonitorLizardApi + "/ping"),
                new GetPingTest(UrlConfig.GregorApi + "/ping"),
                new GetPingTest("http://pubsub.pubnub.com"),
            };
        }
    }
}
