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
        /// Stops at the first host that answers; the handler is added again each time Run is called
        /// on these shared static instances.
        /// </summary>
        public override void Run()
        {
            foreach (var pingTest in PingTests)
            {
                pingTest.StatusChanged += UpdateStatus;
                pingTest.Run();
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
