/*
 * Handles the trial start, retrial start and trial end push messages by asking ElviliaAddinModule
 * to reinitialize the user. A flag, also reported through IsAlreadyProcessing, keeps an
 * overlapping Execute on the same instance from starting a second reinitialization. Errors are
 * logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using Ninject;
using NLog;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Office.Outlook.Addin.Presentation;

namespace Elvilia.Office.Outlook.Addin.Contexts
{

    /// <summary>
    /// Reinitializes the user on receiving a 
    /// message that the trial has changed.
    /// </summary>
    public class HandleTrialChangedContext : PubnubMessageHandlerContext
    {
        private readonly HashSet<string> _pubnubMessages = new HashSet<string>
        {
            "user.trialStarted",
            "user.retrialStarted",
            "user.trialEnded"
        };

        [Inject]
        public ElviliaAddinModule ElviliaAddinModule { get; set; }

        private static readonly object _alreadyProcessingLock = new object();
        private bool _isAlreadyProcessing;

        public override HashSet<string> PubnubMessages
        {
            get { return _pubnubMessages; }
        }

        public override bool IsAlreadyProcessing
        {
            get { return _isAlreadyProcessing; }
        }

        public override bool AllowsPolling
        {
            get { return false; }
        }

        public override void Execute()
        {
            // Only the call that flipped the flag sets acquired. A call that returned early
            // because another was running therefore does not clear that other call's flag in
            // finally.
            var acquired = false;
            try
            {
                lock (_alreadyProcessingLock)
                {
                    if (_isAlreadyProcessing)
                    {
                        return;
                    }

                    _isAlreadyProcessing = true;
                    acquired = true;
                }

                ElviliaAddinModule.ReinitializeUser();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                if (acquired)
                {
                    _isAlreadyProcessing = false;
                }
            }
        }
    }
}
