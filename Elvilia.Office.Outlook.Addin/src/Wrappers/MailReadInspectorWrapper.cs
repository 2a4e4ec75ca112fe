using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Contexts.Salesforce;
using Elvilia.Office.Helpers;
using Elvilia.Presentation;
using Redemption;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    /// <summary>
    /// Wraps the outlook inspector for a read inspector and handles events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MailReadInspectorWrapper : MailInspectorWrapper
    {
        /// <summary>
        /// Created on first access only, so read inspectors that never use it never construct it.
        /// </summary>
        private readonly Lazy<RDOSessionHelper> RDOSessionHelper = new Lazy<RDOSessionHelper>();

        public MailReadInspectorWrapper(ElviliaAddinModule elviliaAddinModule,
                                             MailItemWrapperManager mailItemWrapperManager)
            : base(elviliaAddinModule, mailItemWrapperManager)
        {
            
        }

        /// <summary>
        /// Logs the mail as a completed Salesforce task. A read window has no sidebar, so the task
        /// is created in a browser window of its own, which LogToSalesforceContext navigates and
        /// shows.
        /// </summary>
        public void OnLogToSalesforceButtonClick()
        {
            try
            {
                var rdoMail = (RDOMail)RDOSessionHelper.Value.RDOSession.GetRDOObjectFromOutlookObject(CurrentItem);

                var context = new LogToSalesforceContext
                {
                    LogToSalesforceBrowser = CreateLogToSalesforceWindow(),
                    RDOMail = rdoMail,
                    LoadApp = true
                };
                context.Execute();

                Logger.Info("Mail item logged to Salesforce");
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while logging mail item to Salesforce", e);
            }
        }

        /// <summary>
        /// Kept apart so that only this step fails where the window's framework is missing.
        /// </summary>
        private static IBrowserWindow CreateLogToSalesforceWindow()
        {
            return new BrowserWindow
            {
                Title = "Elvilia - Log to Salesforce"
            };
        }
    }
}
