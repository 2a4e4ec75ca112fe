using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Elvilia.Contexts;
using PelvaBex;
using Xunit;

namespace Elvilia.Tests.Core
{
    public class BackgroundTests
    {
        [Fact]
        public void ALoopRunsAtOnceThenAfterEachIntervalUntilStopped()
        {
            var runs = 0;
            var loop = new LoopedActionContext(() => { Interlocked.Increment(ref runs); throw new Exception("keeps going"); },
                TimeSpan.FromMilliseconds(100), "TestLoop");
            loop.Execute();
            Assert.Equal(1, runs);

            // A second loop of the same name is refused while the first runs.
            var twinRuns = 0;
            var twin = new LoopedActionContext(() => Interlocked.Increment(ref twinRuns), TimeSpan.FromMilliseconds(100), "TestLoop");
            twin.Execute();

            Thread.Sleep(1000);
            loop.Stop();
            var afterStop = runs;
            Assert.InRange(afterStop, 2, 12);
            Thread.Sleep(400);
            Assert.InRange(runs, afterStop, afterStop + 1);
            Assert.Equal(0, twinRuns);
        }

        [Fact]
        public void TheMonitorReportsAProcessOpeningAndClosing()
        {
            // A copy of sleep under a name of its own, so no other process answers to it.
            var name = "probe" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var program = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x " + program).WaitForExit();
            var opened = new ManualResetEventSlim();
            var closed = new ManualResetEventSlim();
            var monitor = new ProcessMonitor(TimeSpan.FromMilliseconds(100), name);
            monitor.ProcessOpened += (s, e) => opened.Set();
            monitor.ProcessClosed += (s, e) => closed.Set();
            monitor.Start();

            using (var process = Process.Start(new ProcessStartInfo(program, "30") { UseShellExecute = false }))
            {
                Assert.True(opened.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(monitor.IsProcessOpen);
                process.Kill();
                process.WaitForExit();
            }

            Assert.True(closed.Wait(TimeSpan.FromSeconds(5)));
            monitor.Stop();
        }
    }
}
