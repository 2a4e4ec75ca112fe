/*
 * Timing tests for background work: LoopedActionContext, which runs an action at once and then at
 * each interval with one live loop per name; a BackgroundProcessor that is restarted; and
 * ProcessMonitor's open and close events. They use sleeps and wait handles with loose ranges, so
 * that scheduling jitter does not fail them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Elvilia.Contexts;
using Elvilia.Helpers;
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
            // The action throws on every run, and runs still reaching at least 2 shows that an
            // exception does not end the loop.
            var loop = new LoopedActionContext(() => { Interlocked.Increment(ref runs); throw new Exception("keeps going"); },
                TimeSpan.FromMilliseconds(100), "TestLoop");
            // Execute makes the first run before it returns, so runs is 1 at once.
            loop.Execute();
            Assert.Equal(1, runs);

            // A second loop of the same name is refused while the first runs.
            var twinRuns = 0;
            var twin = new LoopedActionContext(() => Interlocked.Increment(ref twinRuns), TimeSpan.FromMilliseconds(100), "TestLoop");
            twin.Execute();

            Thread.Sleep(1000);
            loop.Stop();
            var afterStop = runs;
            // At a 100 ms interval, 1000 ms gives about ten more runs; the range from 2 to 12
            // absorbs timer jitter.
            Assert.InRange(afterStop, 2, 12);
            Thread.Sleep(400);
            // At most one run that was already under way may complete after Stop.
            Assert.InRange(runs, afterStop, afterStop + 1);
            Assert.Equal(0, twinRuns);
        }

        [Fact]
        public void ALoopStoppedDuringARunEndsThoughANewLoopTakesItsName()
        {
            var runs = 0;
            var running = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The second run blocks on release, which holds the loop in the middle of a run while
            // it is stopped and a successor takes its name.
            var loop = new LoopedActionContext(() => { if (Interlocked.Increment(ref runs) == 2) { running.Set(); release.Wait(); } },
                TimeSpan.FromMilliseconds(50), "RestartedLoop");
            loop.Execute();
            Assert.True(running.Wait(TimeSpan.FromSeconds(5)));

            // Stopped in its second run and replaced at once, as the add-in restarts a loop.
            loop.Stop();
            var successor = new LoopedActionContext(() => { }, TimeSpan.FromMilliseconds(50), "RestartedLoop");
            successor.Execute();
            // Releasing lets the stopped run finish; runs staying at 2 after 500 ms shows that the
            // old loop does not schedule again, even though its name is live once more.
            release.Set();
            Thread.Sleep(500);
            successor.Stop();

            Assert.Equal(2, runs);
        }

        [Fact]
        public void AWorkerStoppedAndStartedAgainRunsOneChainThatOutlivesAFailedRun()
        {
            // The stopped chain's timer is still pending when the new chain makes both its runs.
            var worker = new TwoRuns { Delay = TimeSpan.FromMilliseconds(300) };
            worker.StartBackgroundWorker();
            worker.Stop();
            worker.Delay = TimeSpan.FromMilliseconds(100);
            worker.StartBackgroundWorker();

            Thread.Sleep(1000);
            // Two runs in total, although the first one threw, shows that the failed run did not
            // end the chain and that the stopped chain's pending timer added no run.
            Assert.Equal(2, worker.Runs);
        }

        [Fact]
        public void TheMonitorReportsAProcessOpeningAndClosing()
        {
            // A copy of sleep under a name of its own, so no other process answers to it.
            var name = "probe" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var program = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", program);
            // The copied file is made executable so it can be started under its unique name.
            Process.Start("chmod", "+x " + program).WaitForExit();
            var opened = new ManualResetEventSlim();
            var closed = new ManualResetEventSlim();
            // The monitor polls by the process name every 100 ms.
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

            // Closing is reported after the process is killed, within five seconds.
            Assert.True(closed.Wait(TimeSpan.FromSeconds(5)));
            monitor.Stop();
        }

        /// <summary>
        /// Runs twice, Delay apart, and the first run fails.
        /// </summary>
        private class TwoRuns : BackgroundProcessor
        {
            public int Runs;
            public TimeSpan Delay;

            /// <summary>
            /// Null once two runs are done ends the scheduling, which is why Runs settles at 2.
            /// </summary>
            public override TimeSpan? Interval
            {
                get { return Runs < 2 ? Delay : (TimeSpan?)null; }
            }

            public override void Process()
            {
                // Interlocked is used because runs can happen on timer threads.
                if (Interlocked.Increment(ref Runs) == 1)
                    throw new InvalidOperationException("first run fails");
            }
        }
    }
}
