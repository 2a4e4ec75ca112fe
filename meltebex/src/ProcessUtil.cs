/*
 * Polling helpers that wait, up to a timeout, for a process to appear or for a condition on a
 * given process to hold. Each loop checks first and then sleeps at most 500 ms, never past the
 * remaining time, so the condition is tested at least once even with a zero timeout. On timeout,
 * WaitFor simply returns and the finders return null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NLog;

namespace meltebex
{
    public static class ProcessUtil
    {
        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// Refresh discards cached process data, so the predicate sees current values such as
        /// HasExited and MainWindowHandle.
        /// </summary>
        public static void WaitFor(Process process, Func<Process, bool> predicate, TimeSpan timeout)
        {
            Logger.Info("Waiting for process {0}", process.ProcessName);

            Stopwatch stopwatch = Stopwatch.StartNew();
            double timeoutMs = timeout.TotalMilliseconds;

            do
            {
                process.Refresh();
                if (predicate(process))
                {
                    return;
                }

                // Sleeps the smaller of 500 ms and the time left. With a 300000 ms timeout, 299800
                // ms elapsed gives a 200 ms sleep and 1000 ms elapsed gives 500 ms. Past the
                // deadline it sleeps 0 ms and the loop condition ends the wait.
                Thread.Sleep(Math.Min(Math.Max((int)(timeoutMs - stopwatch.ElapsedMilliseconds), 0), 500));
            }
            while (stopwatch.Elapsed < timeout);
        }

        public static Process WaitForProcess(string processName, TimeSpan timeout)
        {
            Process found = null;
            Logger.Info("Waiting for process {0}", processName);

            Stopwatch stopwatch = Stopwatch.StartNew();
            double timeoutMs = timeout.TotalMilliseconds;

            do
            {
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes.Any())
                {
                    // When several processes share the name, the first one in the returned array
                    // is used.
                    found = processes.First();
                    break;
                }

                Thread.Sleep(Math.Min(Math.Max((int)(timeoutMs - stopwatch.ElapsedMilliseconds), 0), 500));
            }
            while (stopwatch.Elapsed < timeout);

            return found;
        }

        public static Process WaitForProcess(Predicate<Process> predicate, TimeSpan timeout)
        {
            Process found = null;
            Logger.Info("Waiting for process");

            Stopwatch stopwatch = Stopwatch.StartNew();
            double timeoutMs = timeout.TotalMilliseconds;

            do
            {
                Process[] processes = Process.GetProcesses();
                // A predicate that throws counts as no match, since reading another process's
                // properties can fail, for example once it has exited or when access is denied.
                if ((found = processes.FirstOrDefault(p => TryPredicate(predicate, p))) != null)
                {
                    break;
                }

                Thread.Sleep(Math.Min(Math.Max((int)(timeoutMs - stopwatch.ElapsedMilliseconds), 0), 500));
            }
            while (stopwatch.Elapsed < timeout);

            return found;
        }

        private static bool TryPredicate(Predicate<Process> predicate, Process p)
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
