using System;
using Ninject;
using Ninject.Extensions.Logging;

namespace Elvilia.Office.Outlook.Addin.Contexts.Update
{
    /// <summary>
    /// A provider responsible for checking for updates
    /// </summary>
    public abstract class UpdateContext
    {
        /// <summary>
        /// The timers are factories, so each scheduling round subscribes to a fresh observable.
        /// </summary>
        protected UpdateContext(Func<IObservable<long>> updateTimer, Func<IObservable<long>> updateFailTimer,
            RunUpdateContext runUpdate)
        {
            UpdateTimer = updateTimer;
            UpdateFailTimer = updateFailTimer;
            RunUpdateContext = runUpdate;
        }

        [Inject]
        /// <summary>
        /// Logger
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Timer callback
        /// </summary>
        public Action<long> TimerCallbackAction { get; protected set; }

        /// <summary>
        /// Updates Timer
        /// </summary>
        public Func<IObservable<long>> UpdateTimer { get; set; }

        /// <summary>
        /// Updates fail Timer
        /// </summary>
        public Func<IObservable<long>> UpdateFailTimer { get; set; }

        /// <summary>
        /// Determines, if the addin is updated.
        /// </summary>
        public bool IsUpdated { get; protected set; }

        /// <summary>
        /// Context for running update for update.
        /// </summary>
        public RunUpdateContext RunUpdateContext { get; protected set; }

        /// <summary>
        /// Holds the current version of Elvilia Addin
        /// </summary>
        public virtual string CurrentVersion { get; protected set; }

        /// <summary>
        /// Returns the current version of Elvilia Addin
        /// if the version is unknown the default message is returned.
        /// </summary>
        public virtual string GetCurrentVersionSafe()
        {
            return CurrentVersion ?? "Unknown Addin version";
        }

        /// <summary>
        /// Determines whatever newer version exists.
        /// </summary>
        public abstract bool NewerVersionExists();

        /// <summary>
        /// Runs the update and returns its exit code.
        /// </summary>
        protected abstract int RunUpdate();

        /// <summary>
        /// Check Newer version.
        /// </summary>
        public void CheckNewerVersion()
        {
            // Exit codes work as follows. 0 marks the update done. 1 (cancelled) and a check that
            // throws are retried on the normal timer. 2 stops all further checks. Any other code
            // retries on the fail timer.
            var checkNextRoundToo = true;
            var isFailRun = false;
            try
            {
                if (NewerVersionExists())
                {
                    var exitCode = RunUpdate();
                    if (exitCode == 0)
                    {
                        Logger.Info("msg='update successful'");
                        IsUpdated = true;
                    }
                    else if (exitCode == 1)
                    {
                        Logger.Error("msg='update process cancelled' exitcode='{0}'", exitCode);
                    }
                    else if (exitCode == 2)
                    {
                        isFailRun = true;
                        checkNextRoundToo = false;
                        Logger.Error("msg='update process failed permanently' exitcode='{0}'", exitCode);
                    }
                    else
                    {
                        isFailRun = true;
                        Logger.Error("msg='update process failed' exitcode='{0}'", exitCode);
                    }
                }
                else
                {
                    Logger.Info("msg='newer application not found'");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("msg='checking new version failed'", ex);
            }

            // when update fails we go to brief sleep before trying update again.
            if (IsUpdated == false && checkNextRoundToo)
            {
                // The callback re-enters this method, so the chain continues until an update
                // succeeds or exit code 2 ends it.
                TimerCallbackAction = time => CheckNewerVersion();
                if (isFailRun)
                {
                    UpdateFailTimer().Subscribe(TimerCallbackAction);
                }
                else
                {
                    UpdateTimer().Subscribe(TimerCallbackAction);
                }
            }
        }
    }
}
