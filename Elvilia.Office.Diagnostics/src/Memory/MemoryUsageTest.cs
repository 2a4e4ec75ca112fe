/*
 * Measures the current process's private memory and fails once the room left under an 800 MB cap
 * drops to 150 MB or less.
 */
using System.Diagnostics;

namespace Elvilia.Office.Diagnostics.Memory
{  
    public class MemoryUsageTest: TestBase
    {
        public const long MaxAllowedMemorySize = 838860800;
        public const long RemainingBytesWarningThreshold = 157286400;
        
        public int CurrentMemorySizeMB { get; private set; }

        public override void Run()
        {
            Process process = Process.GetCurrentProcess();
            long currentMemoryUsed = process.PrivateMemorySize64;
            // >> 20 divides by 1,048,576 and truncates: 700,000,000 bytes gives 667 MB.
            CurrentMemorySizeMB = (int)(currentMemoryUsed >> 20);
            
            UpdateStatus("Current private memory size: {0} MB", CurrentMemorySizeMB);
            // Fails from 681,574,400 bytes (650 MB) upward, since 838,860,800 − 157,286,400 =
            // 681,574,400.
            bool isRemainingMemoryBelowThreshold = MaxAllowedMemorySize - currentMemoryUsed <= RemainingBytesWarningThreshold;
            if (isRemainingMemoryBelowThreshold)
            {
                Result = TestResult.Fail;
                UpdateStatus(TestResult.Fail, "Memory usage above safe level. Current bytes allocated: {0}.",
                    currentMemoryUsed);
            }
            else
            {
                Result = TestResult.Pass;
            }
        }
    }
}
