/*
 * Runs rundll32 on the system's dfshim.dll with the CleanOnlineAppCache entry point and turns the
 * outcome into a result. Exit code 0 gives Pass, any other exit code gives Fail, and an exception
 * while starting or waiting gives only a Warning.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Elvilia.Office.Diagnostics.Install
{
    [ExcludeFromCodeCoverage]
    public sealed class CleanAppCacheTest : TestBase
    {
        public override void Run()
        {
            UpdateStatus("Cleaning the app cache");

            var startInfo = new ProcessStartInfo
            {
                FileName = "rundll32",
                CreateNoWindow = true,
                Arguments = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "system32\\dfshim.dll") + " CleanOnlineAppCache",
                UseShellExecute = true
            };

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // If Start returns null, no result is assigned here and Result keeps whatever
                    // value it already had.
                    if (process != null)
                    {
                        // Blocks with no timeout until rundll32 exits, so Run doesn't return
                        // before the cleanup finishes.
                        process.WaitForExit();
                        if (process.ExitCode == 0)
                        {
                            Result = TestResult.Pass;
                        }
                        else
                        {
                            UpdateStatus(TestResult.Fail,
                                "The command {0} {1} returned exited with code {2}",
                                startInfo.FileName,
                                startInfo.Arguments,
                                process.ExitCode);
                            Result = TestResult.Fail;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Exception occurred while cleaning app cache: {0}", ex);
                Result = TestResult.Warning;
            }
        }
    }
}
