/*
 * Polls until a process with a given name or matching a predicate appears, or until a given
 * process satisfies a predicate, giving up after a timeout. Each loop sleeps at most 500 ms
 * between checks and never beyond the remaining time, and a predicate that throws counts as no
 * match.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NLog;
using Elvilia.Extensions;

namespace Elvilia.Helpers
{
    [ExcludeFromCodeCoverage]
    public static class ProcessUtil
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// Returns nothing either way, so a caller cannot tell a match from a timeout.
        /// </summary>
        public static void WaitFor(Process process, Predicate<Process> predicate, TimeSpan timeout)
        {
            Logger.Info("Waiting for process {0}", process.ProcessName);

            var sw = Stopwatch.StartNew();
            var max = timeout.TotalMilliseconds;

            // The do-while checks at least once, even with a zero timeout.
            do
            {
                // Refresh makes the predicate see current process data rather than values cached
                // from an earlier read.
                process.Refresh();

                if(TryPredicate(predicate, process))
                {
                    return;
                }

                // Sleeps the smaller of the remaining time and 500 ms, floored at zero; with a
                // 5000 ms timeout and 4800 ms elapsed it sleeps 200 ms, then the loop condition
                // ends it.
                System.Threading.Thread.Sleep(Math.Min(Math.Max((int)(max - sw.ElapsedMilliseconds), 0), 500));
            } while (sw.Elapsed < timeout);
        }

        public static Process WaitForProcess(string processName, TimeSpan timeout)
        {
            Process process = null;

            Logger.Info("Waiting for process {0}", processName);

            var sw = Stopwatch.StartNew();
            var max = timeout.TotalMilliseconds;

            do
            {
                var processes = Process.GetProcessesByName(processName);

                // Only the first process with that name is returned; null means none appeared
                // before the timeout.
                if ((process = processes.FirstOrDefault()) != null)
                {
                    break;
                }

                System.Threading.Thread.Sleep(Math.Min(Math.Max((int)(max - sw.ElapsedMilliseconds), 0), 500));
            } while (sw.Elapsed < timeout);

            return process;
        }

        public static Process WaitForProcess(Predicate<Process> predicate, TimeSpan timeout)
        {
            Process process = null;

            Logger.Info("Waiting for process");

            var sw = Stopwatch.StartNew();
            var max = timeout.TotalMilliseconds;

            do
            {
                var processes = Process.GetProcesses();

                // TryPredicate keeps a predicate that throws for one process from aborting the
                // scan of the rest.
                if ((process = processes.FirstOrDefault(p => TryPredicate(predicate, p))) != null)
                {
                    break;
                }

                System.Threading.Thread.Sleep(Math.Min(Math.Max((int)(max - sw.ElapsedMilliseconds), 0), 500));
            } while (sw.Elapsed < timeout);

            return process;
        }

        /// <summary>
        /// Any exception from the predicate counts as false, so a failing check just leads to
        /// another poll.
        /// </summary>
        static bool TryPredicate(Predicate<Process> predicate, Process p)
        {
            try
            {
                return predicate(p);
            }
            catch
            {
                return false;
            }
        }
    }
}
