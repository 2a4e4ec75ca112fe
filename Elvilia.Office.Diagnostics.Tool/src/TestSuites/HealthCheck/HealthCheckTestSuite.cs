namespace Elvilia.Office.Diagnostics.Tool.TestSuites.HealthCheck
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    using Elvilia.Office.Diagnostics.TestSuite;

    /// <summary>
    /// The tool's default suite: shows the diagnostics window, where the user runs the tests and
    /// sends the logs. Returns when the window closes, with the application's exit code.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HealthCheckTestSuite : ITestSuite
    {
        public int Run()
        {
            return new Application().Run(new MainWindow());
        }
    }
}
