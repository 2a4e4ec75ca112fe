namespace Elvilia.Office.Diagnostics.TestSuite
{
    /// <summary>
    /// A suite the diagnostics tool runs by its type name; Run's return value becomes the tool's
    /// exit code. Implementers need a public parameterless constructor.
    /// </summary>
    public interface ITestSuite
    {
        int Run();
    }
}
