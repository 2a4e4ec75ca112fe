/*
 * Pairs one status message with its severity, as raised through StatusChanged.
 */
namespace Elvilia.Office.Diagnostics
{
    public struct TestStatus
    {
        public TestResult Level;
        public string Message;        
    }
}
