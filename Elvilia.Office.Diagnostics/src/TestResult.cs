/*
 * Severity scale for statuses and outcomes; Info, listed first, is default(TestResult).
 */
namespace Elvilia.Office.Diagnostics
{
    public enum TestResult
    {
        Info,
        Pass,
        Warning,
        Fail
    }
}
