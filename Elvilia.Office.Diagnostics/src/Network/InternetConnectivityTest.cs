using System.Diagnostics.CodeAnalysis;

namespace Elvilia.Office.Diagnostics.Network
{
    [ExcludeFromCodeCoverage]
    public class InternetConnectivityTest : TestBase
    {
        /// <summary>
        /// Test fails only if all ping tests fail
        /// </summary>
        private static readonly ITest[] PingTests =
        {
            new ICMPPingTest("http://google.com"),
            new ICMPPingTest("https://bing.com")
        };

        /// <summary>
        /// Stops at the first host that answers; these shared static instances forward their status
        /// to this test only while it runs them.
        /// </summary>
        public override void Run()
        {
            foreach (var pingTest in PingTests)
            {
                pingTest.StatusChanged += UpdateStatus;
                pingTest.Run();
                pingTest.StatusChanged -= UpdateStatus;
                if (pingTest.Result == TestResult.Pass)
                {
                    Result = TestResult.Pass;
                    return;
                }
            }

            // if all ping tests fail
            Result = TestResult.Fail;
        }
    }
}
