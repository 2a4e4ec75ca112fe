/*
 * Handles the user.contractChanged push message by showing an informational notification that asks
 * the user to restart Outlook. Any exception from the notification is logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using Ninject;
using Elvilia.Contexts;
using Elvilia.Office.Outlook.Addin.Presentation;

namespace Elvilia.Office.Outlook.Addin.Contexts
{
    public class HandleContractChangedContext : PubnubMessageHandlerContext
    {
        private readonly HashSet<string> _pubnubMessages = new HashSet<string>
        {
            "user.contractChanged"
        };

        [Inject]
        public ElviliaAddinModule ElviliaAddinModule { get; set; }

        public override HashSet<string> PubnubMessages
        {
            get { return _pubnubMessages; }
        }

        /// <summary>
        /// Always false: Execute keeps no in-progress state, so nothing in this class holds back a
        /// second message.
        /// </summary>
        public override bool IsAlreadyProcessing
        {
            get { return false; }
        }

        public override bool AllowsPolling
        {
            get { return false; }
        }

        public override void Execute()
        {
            try
            {
                ElviliaAddinModule.ShowNotification(
                    "Please restart Outlook to experience all the features of your plan.",
                    GeneralNotificationBar.Priority.Info);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
