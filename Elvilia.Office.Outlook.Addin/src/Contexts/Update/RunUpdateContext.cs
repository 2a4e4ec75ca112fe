using System;
using System.Diagnostics;
using NLog;

namespace Elvilia.Office.Outlook.Addin.Contexts.Update
{
    /// <summary>
    /// Runs the installer that applies an update and waits for it. Its exit code is the answer:
    /// 0 updated, 1 cancelled, 2 not permitted (no more checks), anything else failed.
    /// </summary>
    public class RunUpdateContext
    {
        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// Starts the program at <paramref name="path"/> with the arguments and returns its exit
        /// code once it ends. Blocks the calling thread (the updater's task) meanwhile.
        /// </summary>
        public virtual int ExecuteUpdate(string path, string args)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = path,
                Arguments = args,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using (var process = Process.Start(startInfo))
            {
                if (process == null)
                {
                    throw new InvalidOperationException("The updater could not be started: " + path);
                }

                process.WaitForExit();
                Logger.Info("Updater exited with code {0}", process.ExitCode);
                return process.ExitCode;
            }
        }
    }
}
