/*
 * Hosts an Outlook sidebar pane with up to two tabs, an events feed and a Salesforce view, each
 * shown only when the current settings policies allow it. Render runs in the constructor and can
 * run again later. It adds or removes the tabs on the dispatcher captured at construction, and
 * creates each tab's control only the first time. Creating the Salesforce control also wires its
 * refresh logic: Outlook selection changes and tab switches schedule a SalesforceExecute call
 * through Rx timers. A registered browser scheme handler lets the embedded page post messages
 * back, which brings the pane forward on the Salesforce tab.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.OL;
using NLog;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Presentation.Chromium;
using Xilium.CefGlue;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    [ExcludeFromCodeCoverage]
    public partial class UnifiedSidebarForm : ADXOlForm
    {
        static Logger _logger;
        static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        [DllImport("user32.dll", EntryPoint = "SetFocus")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// Dispatcher of the thread that built the form; Render, the timer callbacks and the
        /// browser callback all marshal their work onto it through Safe.Invoke, since the timers
        /// tick on the task pool.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        internal EventsFeedControl EventsFeedControl { get; set; }
        internal SalesforceControl SalesforceControl { get; set; }
        /// <summary>
        /// Holds the single pending Salesforce refresh; each handler disposes the previous one
        /// before assigning a new one, so at most one scheduled refresh is live at a time.
        /// </summary>
        private CompositeDisposable _salesforceSubscription;
        /// <summary>
        /// Observable.Timer is cold: each Subscribe starts its own countdown, so these three fields
        /// are reused for every refresh rather than rebuilt.
        /// </summary>
        private readonly IObservable<long> _salesforceTimerShort = Observable.Timer(TimeSpan.FromMilliseconds(300), TaskPoolScheduler.Default);
        private readonly IObservable<long> _salesforceTimerLong = Observable.Timer(TimeSpan.FromSeconds(3), TaskPoolScheduler.Default);
        private readonly IObservable<long> _salesforceTimerInstant = Observable.Timer(TimeSpan.Zero, TaskPoolScheduler.Default);

        private IContainer components;
        private TabControl unifiedTabControl;
        private TabPage eventsFeedPage;
        private TabPage salesforcePage;

        public UnifiedSidebarForm()
        {
            InitializeComponent();

            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // OnLoad we select the tab depending on what is available
            Load += Safe.Wrap((s, e) =>
            {
                // Both checks run in turn, so when both tabs exist the events tab is selected last
                // and wins.
                if (ContainsSalesforceTab())
                {
                    unifiedTabControl.SelectTab(salesforcePage);
                }
                if (ContainsEventsTab())
                {
                    unifiedTabControl.SelectTab(eventsFeedPage);
                }
            });

            // Running Render here means the tabs already match the policies before the Load
            // handler picks a selection.
            Render();
        }

        /// <summary>
        /// Can be called again after policies change: each page is created if it is allowed, or
        /// taken out of the tab control if it is not.
        /// </summary>
        public void Render()
        {
            Safe.Invoke(_dispatcher, () =>
            {
                var removedPage = false;

            if (ShouldEventsPageExist())
                { 
                    CreateEventsPage();
                }
                else
                {
                    unifiedTabControl.TabPages.Remove(eventsFeedPage);
                    removedPage = true;
                }

                if (ShouldSalesforcePageExist())
                {
                    CreateSalesforcePage();
                }
                else
                {
                    unifiedTabControl.TabPages.Remove(salesforcePage);
                    removedPage = true;
                }

                // If one tab was removed, we need to set selection to a tab that still exists.
                if (removedPage && unifiedTabControl.TabCount > 0)
                {
                    // Example: with only the CRM policy on, the events page is removed and index 0
                    // is the Salesforce page.
                    unifiedTabControl.SelectTab(0);
                }
            });
        }

        private bool ShouldSalesforcePageExist()
        {
            return SettingsManager.Instance.HasCrmIntegrationEnabledPolicy ;
        }

        private bool ShouldEventsPageExist()
        {
            // The events feed needs mail tracking to be enabled, and it also disappears once the
            // user's trial has lapsed.
            return SettingsManager.Instance.HasMailTrackingEnabledPolicy && !SettingsManager.Instance.IsUserTrialLapsed;
        }

        private bool ContainsSalesforceTab()
        {
            return unifiedTabControl.TabPages.Contains(salesforcePage);
        }

        private bool ContainsEventsTab()
        {
            return unifiedTabControl.TabPages.Contains(eventsFeedPage);
        }

        private void CreateSalesforcePage()
        {
            // The control is built once and kept, so later calls only re-add the page and the
            // event wiring in CreateSalesforceControl is not repeated.
            if (SalesforceControl == null) 
            {
                SalesforceControl = CreateSalesforceControl();
                salesforcePage.Controls.Add(SalesforceControl);                
            }
            if (!ContainsSalesforceTab())
            {
                // Appended at the end, while the events page goes to index 0, so with both present
                // the order is events then Salesforce.
                unifiedTabControl.TabPages.Insert(unifiedTabControl.TabPages.Count, salesforcePage);
            }
        }

        private SalesforceControl CreateSalesforceControl()
        {
            var control = new SalesforceControl
            {
                Dock = DockStyle.Fill,
                Measure = ElviliaAddinModule.CurrentInstance.Measure
            };
            control.Render();

            // Refresh handlers are attached here, once per control creation, because they all call
            // SalesforceControl.
            WireSalesforceEvents();

			// Browser requests with the https scheme to the postsfdcmessage domain are handled
			// in-process: the message query value is forwarded to the Salesforce control on the UI
			// thread after Outlook and the Salesforce tab are brought forward.
			CefRuntime.RegisterSchemeHandlerFactory("https", "postsfdcmessage", new NativeCallbackSchemeHandlerFactory(
                request => Safe.Invoke(_dispatcher, () =>
                {
                    var message = new Uri(request).ParseQueryString()
                        .Get("message");

                    // Make sure sidebar is focused
                    FocusOutlook();
                    ShowSalesforce();

                    SalesforceControl.PostMessage(message);
                })));

            return control;
        }

        private void CreateEventsPage()
        {
            if (EventsFeedControl == null)
            {
                EventsFeedControl = new EventsFeedControl() { Dock = System.Windows.Forms.DockStyle.Fill };
                eventsFeedPage.Controls.Add(EventsFeedControl);
            }
            if (!ContainsEventsTab())
            {
                // Inserted at index 0 so the events tab always comes first.
                unifiedTabControl.TabPages.Insert(0, eventsFeedPage);
            }
        }

        /// <summary>
        /// Acts only when the pane is not already hidden; after hiding, the Outlook window is
        /// restored through Win32Helper.
        /// </summary>
        public void HideSidebar()
        {
            if (RegionState != ADXRegionState.Hidden)
            {
                RegionState = ADXRegionState.Hidden;
                FocusOutlook();
            }
        }

        /// <summary>
        /// Selects the tab before showing, so the pane opens on Salesforce; the browser callback
        /// relies on this.
        /// </summary>
        public void ShowSalesforce()
        {
            unifiedTabControl.SelectTab(salesforcePage);
            ShowSidebar();
        }     

        /// <summary>
        /// Returns at once when the region is already Normal; otherwise it activates the form first
        /// and then makes the region visible.
        /// </summary>
        public void ShowSidebar()
        {
            if (RegionState == ADXRegionState.Normal) return;
            if (!Active)
            {
				Activate();
            }
            RegionState = ADXRegionState.Normal;
        }

        /// <summary>
        /// Chooses by Active rather than RegionState: an active pane is hidden; otherwise
        /// ShowSidebar runs, and it does nothing if the region is already Normal.
        /// </summary>
        public void ToggleSidebar()
        {
            if (Active)
            {
                HideSidebar();
            }
            else
            {
                ShowSidebar();
            }
        }

        /// <summary>
        /// Telemetry only; failures are logged so an error here does not escape the event handler.
        /// </summary>
        private void UnifiedSidebarForm_Activated(object sender, EventArgs e)
        {
            try
            {
                BigBrother.Instance.LogEvent(Event.FixedPaneActivated);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while handling activated event", ex);
            }
        }

        /// <summary>
        /// Counterpart of the Activated handler, logging the deactivation event the same way.
        /// </summary>
        private void UnifiedSidebarForm_Deactivate(object sender, EventArgs e)
        {
            try
            {
                BigBrother.Instance.LogEvent(Event.FixedPaneDeactivated);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while handling deactivate event", ex);
            }
        }

        private void WireSalesforceEvents()
        {
            ADXSelectionChange += () =>
            {
                // Each selection change cancels any refresh still pending, so quick changes lead
                // to a single refresh after the last one. The timers tick on the task pool, and the
                // refresh reads Outlook's selection, so it runs on the form's UI thread.
                if (_salesforceSubscription != null) _salesforceSubscription.Dispose();
                // The delay depends on visibility: 300 ms when the Salesforce tab is showing, 3 s
                // otherwise.
                if (unifiedTabControl.SelectedTab == salesforcePage)
                {
                    _salesforceSubscription = new CompositeDisposable(_salesforceTimerShort.Subscribe((_) => Safe.Invoke(_dispatcher, () => SalesforceControl.SalesforceExecute())));
                }
                else
                {
                    _salesforceSubscription = new CompositeDisposable(_salesforceTimerLong.Subscribe((_) => Safe.Invoke(_dispatcher, () => SalesforceControl.SalesforceExecute())));
                }
            };

            unifiedTabControl.SelectedIndexChanged += Safe.Wrap((s, e) =>
            {
                // Switching to the Salesforce tab replaces a pending delayed refresh with an
                // immediate one, so the refresh runs as soon as the tab is shown rather than after
                // the long delay.
                if (unifiedTabControl.SelectedTab == salesforcePage && (_salesforceSubscription == null || !_salesforceSubscription.IsDisposed))
                {
                    if (_salesforceSubscription != null) _salesforceSubscription.Dispose();
                    _salesforceSubscription = new CompositeDisposable(_salesforceTimerInstant.Subscribe((_) => Safe.Invoke(_dispatcher, () => SalesforceControl.SalesforceExecute())));
                }
            });
        }

        private void FocusOutlook()
        {
            // Does nothing when no Outlook window handle is known, that is when it is IntPtr.Zero.
            if (CurrentOutlookWindowHandle != IntPtr.Zero)
            {
                Win32Helper.ShowOrRestoreWindow(CurrentOutlookWindowHandle);                
            }
        }

        /// <summary>
        /// Exceptions anywhere in teardown, including the base disposal, are caught and dropped, so
        /// Dispose does not throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch { }
        }
    }
}
