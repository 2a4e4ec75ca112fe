/*
 * Tests the two polling waits the watcher uses: WaitForProcess, which returns the first running
 * process that matches a predicate or null at its timeout, and WaitFor, which returns when a
 * condition on a process holds or when its timeout ends. They start short-lived sleep processes to
 * wait on.
 */
using System;
using System.Diagnostics;
using Xunit;

namespace meltebex.Tests
{
    /// <summary>
    /// The watcher's waits: first for the installer process to appear, then for it to finish.
    /// </summary>
    public class ProcessUtilTests
    {
        [Fact]
        public void WaitsForTheInstallerToAppearAndThenToExit()
        {
            using (Process started = Sleep(1))
            {
                // The predicate matches only the process started here, so no other process on the
                // machine can answer.
                Process installer = ProcessUtil.WaitForProcess(p => p.Id == started.Id, TimeSpan.FromSeconds(10));
                Assert.NotNull(installer);

                var stopwatch = Stopwatch.StartNew();
                ProcessUtil.WaitFor(installer, p => p.HasExited, TimeSpan.FromSeconds(10));

                Assert.True(installer.HasExited);
                // WaitFor returns soon after the one-second sleep exits, well within its
                // ten-second timeout.
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(5));
            }
        }

        [Fact]
        public void APredicateThatThrowsOnAProcessCountsAsNoMatch()
        {
            using (Process started = Sleep(5))
            {
                Process found = ProcessUtil.WaitForProcess(p =>
                {
                    // The predicate throws for every other process, and the search still finds the
                    // started one.
                    if (p.Id != started.Id)
                        throw new InvalidOperationException("Access denied");
                    return true;
                }, TimeSpan.FromSeconds(5));

                Assert.Equal(started.Id, found.Id);
                started.Kill();
            }
        }

        [Fact]
        public void BothWaitsGiveUpAtTheirTimeout()
        {
            var stopwatch = Stopwatch.StartNew();
            Assert.Null(ProcessUtil.WaitForProcess(p => false, TimeSpan.FromMilliseconds(1200)));
            // With no match, WaitForProcess gives null once 1200 ms have passed; the upper bound
            // allows for the polling step.
            Assert.InRange(stopwatch.ElapsedMilliseconds, 1200, 2500);

            using (Process running = Sleep(30))
            {
                stopwatch.Restart();
                // WaitFor returns without an exception at its timeout, even though the process is
                // still running.
                ProcessUtil.WaitFor(running, p => false, TimeSpan.FromMilliseconds(1200));
                Assert.InRange(stopwatch.ElapsedMilliseconds, 1200, 2500);
                running.Kill();
            }
        }

        private static Process Sleep(int seconds)
        {
            return Process.Start(new ProcessStartInfo("sleep", seconds.ToString()) { UseShellExecute = false });
        }
    }
}
