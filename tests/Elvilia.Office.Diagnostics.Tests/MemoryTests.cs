/*
 * Runs the private-memory check on the test process itself, then checks that it passed, that the
 * size it reports falls below the warning level, and that its status message states that size.
 */
using System.Diagnostics;
using System.IO;
using Elvilia.Helpers;
using Elvilia.Office.Diagnostics.Memory;
using Xunit;

namespace Elvilia.Office.Diagnostics.Tests
{
    public class MemoryTests
    {
        [Fact]
        public void ThisProcesssPrivateMemoryIsWithinTheSafeLevel()
        {
            var test = new MemoryUsageTest();
            test.Run();

            Assert.Equal(TestResult.Pass, test.Result);
            // The limit less the warning margin is in bytes. Shifting right by 20 divides it by
            // 1,048,576, which gives whole MB to match CurrentMemorySizeMB.
            Assert.InRange(test.CurrentMemorySizeMB, 1, (MemoryUsageTest.MaxAllowedMemorySize - MemoryUsageTest.RemainingBytesWarningThreshold) >> 20);
            Assert.Equal($"Current private memory size: {test.CurrentMemorySizeMB} MB", test.Status.Message);
        }
    }
}
