/*
 * Hosts an embedded Chromium sidebar that shows one of three things: an offer to upgrade to a plan
 * with CRM API integration, an offer to connect Salesforce, or Salesforce data for the mail item
 * selected in Outlook. Render picks one of these from the user's settings and runs through the
 * dispatcher of the constructing thread. It is triggered by user-model updates, browser
 * reconnection attempts and render-process crashes. The page sends requests back by changing its
 * URL fragment, which opens either the Salesforce authentication window or an upgrade window. Mail
 * actions read the selected item first, then hand it to a background task that converts it to a
 * Redemption RDOMail and passes it to a worker, with both stages timed through Measure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Ninject;
using Redemption;
using Xilium.CefGlue.WindowsForms;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Net;
using Elvilia.Office.Helpers;
using Elvilia.Office.Outlook.Addin.Builders;
using Elvilia.Presentation;
using Elvilia.Presentation.Chromium;
using Exception = System.Exception;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    [ExcludeFromCodeCoverage]
    public partial class SalesforceControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// These are the fragments the sidebar page sets in its own URL to request a native window.
        /// They are compared exactly with Uri.Fragment, which includes the leading "#".
        /// </summary>
        private const string ConnectSalesforce = "#connect-salesforce";
        private const string UpgradePlan = "#upgrade-plan";

        private static NLog.Logger _logger;
        /// <summary>
        /// The logger is created on first use and cached in a static field that every instance
        /// shares.
        /// </summary>
        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        private ChromiumBrowserImpl SalesforceBrowser { get; set; }
        private ChromiumController ChromiumController { get; set; }
        /// <summary>
        /// Never read or written.
        /// </summary>
        private bool SalesforceLoaded;

        /// <summary>
        /// This is the dispatcher of the thread that constructed the control; Render passes its
        /// work to Safe.Invoke with it.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance that the
        /// constructor attached.
        /// </summary>
        private readonly EventHandler<UserModelUpdatedEventArgs> _renderOnUserModelUpdated;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This code gives Measure no default, so it must be assigned before SalesforceExecute or
        /// SalesforceCreateTask, both of which call Measure.Time.
        /// </summary>
        public Measure Measure { get; set; }

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode creates one helper on first use, and
        /// every background action then shares it.
        /// </summary>
        private readonly Lazy<RDOSessionHelper> RDOSessionHelper =
            new Lazy<RDOSessionHelper>();


        /// <summary>
        /// Construct an Salesfoce Control.
        /// </summary>
        public SalesforceControl()
        {
            InitializeComponent();
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            ChromiumController = ChromiumController.Instance;
            SalesforceBrowser = CreateBrowser();

            Controls.Add(SalesforceBrowser);

            // Any change to the user model re-renders the sidebar, for example after sign-in or a
            // plan change, until the control is disposed.
            _renderOnUserModelUpdated = Safe.Wrap<UserModelUpdatedEventArgs>((sender, args) =>
            {
                Render();
            });
            SettingsManager.Instance.UserModelUpdated += _renderOnUserModelUpdated;
        }

        /// <summary>
        /// When the sidebar's rendering process terminates abnormally, attempt to recover it by rendering it anew.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SalesforceBrowser_RenderProcessTerminated(object sender, Xilium.CefGlue.WindowsForms.RenderProcessTerminatedEventArgs e)
        {
            try
            {
                // Recovery reuses Render, and any exception during it is logged rather than
                // rethrown.
                Logger.Error("Salesforce sidebar rendering process crashed. Initiating recovery ...");
                Render();
            }
            catch (Exception ex)
            {
                Logger.Error("Salesforce sidebar rendering process crash recovery failed.", ex);
            }
        }

        private ChromiumBrowserImpl CreateBrowser()
        {
            // Reconnection attempts go through the same Render path as user-model updates, wrapped
            // by Safe.Wrap.
            var browser = new ChromiumBrowserImpl
            {
                Dock = DockStyle.Fill,
                AttemptReconnectionAction = Safe.Wrap(() => Render())
            };

            // Address changes are how the page asks the add-in to open the connect or upgrade
            // windows.
            browser.AddressChanged += SalesforceBrowser_AddressChanged;
            browser.RenderProcessTerminated += SalesforceBrowser_RenderProcessTerminated;

            return browser;
        }

        private void SalesforceBrowser_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            try
            {
                var url = new Uri(e.Frame.Url);
                var fragment = url.Fragment;

                if(fragment == ConnectSalesforce)
                {
                    // If user could benefit from link, offer tutorial instead
                    Safe.BeginInvoke(System.Windows.Threading.Dispatcher.CurrentDispatcher, () =>
                    {
                        var outlookApp = ElviliaAddinModule.CurrentInstance.OutlookApp;
                        // The connect window opens only when Outlook has an active Explorer;
                        // otherwise only a warning is logged.
                        if (outlookApp != null &&
                            outlookApp.ActiveExplorer() != null)
                        {
                            // Using Ninject here because the builder instance must be constructed
                            // while Outlook is the executing process
                            try
                            {
                                var windowBuilder =
                                    ElviliaAddinModule.CurrentInstance.Kernel.Get<OnboardingWindowBuilder>();

                                windowBuilder.ShowSalesforceAuthenticationWindow();
                            }
                            catch (System.Exception exc)
                            {
                                // Failures while resolving the builder or showing the window are
                                // logged and do not reach the outer catch.
                                Logger.Error("Salesforce sidebar error", exc);
                            }
                        }
                        else
                        {
                            Logger.Warn("No active explorer for Salesforce sidebar's connect context");
                        }
                    });
                }
                else if (fragment == UpgradePlan)
                {
                    // Unlike the connect branch, the upgrade window is opened immediately on the
                    // thread raising the event.
                    ShowUpgradeWindow();
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Error while handling address change in Salesforce sidebar", exc);
            }
        }

        // In a method of its own, as the WPF window it makes is needed only for this fragment.
        private static void ShowUpgradeWindow()
        {
            // Some day we might try harder to make this fit in the Elvilia standard window
            string upgradeUrl = UrlConfig.GatewayUrl(SettingsManager.Instance.User.OAuth.AccessToken,
                                              UrlConfig.UpgradeUrl);
            var browserWindow = new BrowserWindow
                            {
                                Title = "Elvilia - Outlook - Choose Plan",
                                Width = 1070
                            };
            // The token is read from SettingsManager.Instance.User.OAuth, so a null User or OAuth
            // throws a NullReferenceException that reaches the caller's catch.
            browserWindow.Navigate(upgradeUrl);
            browserWindow.Show();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                // Removing the handler stops later user-model updates from calling Render on a
                // disposed control.
                if (disposing)
                {
                    SettingsManager.Instance.UserModelUpdated -= _renderOnUserModelUpdated;
                }
                base.Dispose(disposing);
            }
            catch (Exception exc)
            {
                // Disposal errors are logged as warnings and not rethrown.
                Logger.Warn("Exception disposing Salesforce Control", exc);
            }
        }

        public void Render()
        {
            Safe.Invoke(_dispatcher, () =>
            {
                var settingsManager = SettingsManager.Instance;

                // Provide the hook into the coachmarks wherever possible
                if (!settingsManager.IsUserAuthenticated)
                {
                    // For an unauthenticated user nothing is navigated or redrawn, and the browser
                    // keeps its current page.
                    return;
                }

                // The checks run in order, so a user without CRM API integration is sent to the
                // upgrade page even if Salesforce is activated. A user who has the integration but
                // not activation is sent to the connect page.
                if (!settingsManager.HasCrmApiIntegration)
                {
                    SalesforceUpgrade();
                }
                else if (! settingsManager.IsSalesforceActivated)
                {
                    SalesforceActivate();
                }
                else
                {
                    SalesforceExecute(true);
                }

                Elvilia.Helpers.Win32Helper.RedrawWindow(Handle);  // fix off-screen rendering
            });
        }

        internal void SalesforceActivate()
        {
            SalesforceBrowser.Navigate(UrlConfig.ConnectSalesforceUrl);
        }

        internal void SalesforceExecute(bool firstLoad=false)
        {
            // The action name serves as the timing label, and RenderWorker later receives the
            // converted RDOMail on a background task.
            SalesforceActionAsync(RenderWorker, "sfdc view or create contact");
        }

        internal void SalesforceCreateTask()
        {
            // Follows the same path as SalesforceExecute, but with LogActivityWorker as the
            // worker.
            SalesforceActionAsync(LogActivityWorker, "sfdc create task");
        }

        private void SalesforceActionAsync(Action<RDOMail> action, string actionName)
        {
            // This stage is timed under the action name plus " async", which keeps it apart from
            // the background stage timed under the bare action name.
            Measure.Time(() =>
            {
                try
                {
                    var outlookApp = ElviliaAddinModule.CurrentInstance.OutlookApp;
                    if (outlookApp != null &&
                        outlookApp.ActiveExplorer() != null)
                    {
                        // The selection is read here, on the calling thread, before any background
                        // work starts.
                        var mailItem = ElviliaAddinModule.CurrentInstance.ActiveExplorerWrapper.GetSelectedMailItem();

                        // With no selected mail item, the action is skipped. Otherwise the item
                        // and action name go to Task.Factory.StartNew, and this method returns
                        // without waiting, so later failures are seen only in SalesforceAction's
                        // own logging.
                        if (mailItem == null)
                        {
                            Logger.Warn("Selected mail item is null, skipping Salesforce action.");
                            return;
                        }

                        // Fire and forget
                        Task.Factory.StartNew(actionName, () => SalesforceAction(mailItem, action, actionName));
                    }
                    else
                    {
                        Logger.Warn("No active explorer for Salesforce sidebar's view or create contact context");
                    }
                }
                catch (Exception exc)
                {
                    var msg = String.Format("Error while executing async action='{0}' in Salesforce sidebar",
                                            actionName);
                    Logger.Error(msg, exc);
                }
            }, actionName + " async");
        }

        private void SalesforceAction(MailItem mailItem, Action<RDOMail> action, string actionName)
        {
            try
            {
                var networkStatusManager = NetworkStatusManager.Instance;
                // The offline check comes first: while offline, the browser is told to show its
                // offline state and the action is skipped.
                if (!networkStatusManager.IsOnline)
                {
                    SalesforceBrowser.HandleOfflineState();
                }
                else if (SettingsManager.Instance.IsSalesforceActivated)
                {
                    // Only an online user with Salesforce activated reaches the worker. Online but
                    // not activated does nothing.
                    Measure.Time(() =>
                    {
                        try
                        {
                            if (mailItem == null)
                            {
                                Logger.Warn("Selected mail item is null, skipping Salesforce action.");
                                return;
                            }

                            // The result is dynamic, so passing it to action is bound at runtime.
                            // A binding failure is caught below along with the other errors.
                            dynamic rdoMail = RDOSessionHelper.Value.RDOSession.GetRDOObjectFromOutlookObject(mailItem);

                            action(rdoMail);
                        }
                        catch (Exception exc)
                        {
                            Logger.Error("Salesforce sidebar error", exc);
                        }
                    }, actionName);
                }
            }
            catch (Exception exc)
            {
                var msg = String.Format("Error while executing async action='{0}' in Salesforce sidebar",
                                        actionName);
                Logger.Error(msg, exc);
            }
        }

        internal void SalesforceUpgrade()
        {
            SalesforceBrowser.Navigate(UrlConfig.EnterpriseUpgradeUrl);
        }



        internal void PostMessage(string message)
        {
            // The message is percent-encoded before it is passed, so "a b&c" becomes "a%20b%26c",
            // and it is followed by the argument "*".
            SalesforceBrowser.Execute("postMessage", Uri.EscapeDataString(message), "*");
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // tasksControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximumSize = new System.Drawing.Size(320, 0);
            this.MinimumSize = new System.Drawing.Size(320, 0);
            this.Name = "SalesforceControl";
            this.Size = new System.Drawing.Size(320, 0);
            this.ResumeLayout(false);
        }
        #endregion

    }
}
