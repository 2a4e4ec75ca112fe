using System;
using Redemption;
using Elvilia.Config;
using Elvilia.Data.Settings;
using Elvilia.Office.Contexts.Salesforce;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    public partial class SalesforceControl
    {
        /// <summary>
        /// Shows the people of the mail in the Salesforce sidebar, to view them or create them as
        /// contacts: the sidebar app is loaded with them when another page is shown (the connect
        /// or upgrade page, the offline notice, or nothing yet), otherwise they are posted into
        /// the loaded app.
        /// </summary>
        private void RenderWorker(RDOMail rdoMail)
        {
            var context = new ViewOrCreateContactContext
            {
                SalesforceBrowser = SalesforceBrowser,
                RDOMail = rdoMail,
                AccessToken = SettingsManager.Instance.User.OAuth.AccessToken,
                LoadApp = !IsSalesforceAppLoaded()
            };
            context.Execute();
        }

        /// <summary>
        /// Logs the mail as a completed Salesforce task through the sidebar, loading the sidebar
        /// app on its create-task page when it is not the page shown.
        /// </summary>
        private void LogActivityWorker(RDOMail rdoMail)
        {
            var context = new LogToSalesforceContext
            {
                LogToSalesforceBrowser = SalesforceBrowser,
                RDOMail = rdoMail,
                LoadApp = !IsSalesforceAppLoaded()
            };
            context.Execute();
        }

        /// <summary>
        /// True once the page loaded last, and finished loading, is the sidebar app; only then can
        /// it take posted messages.
        /// </summary>
        private bool IsSalesforceAppLoaded()
        {
            var browser = SalesforceBrowser.Browser;
            if (browser == null || !SalesforceBrowser.IsReady)
            {
                return false;
            }

            var url = browser.GetMainFrame().Url;
            return url != null && url.StartsWith(UrlConfig.SalesforceSidebarUrl, StringComparison.OrdinalIgnoreCase);
        }
    }
}
