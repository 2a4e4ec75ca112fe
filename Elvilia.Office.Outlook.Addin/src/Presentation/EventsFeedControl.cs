/*
 * Hosts an embedded Chromium browser that shows the events feed page in a fixed 320-pixel-wide
 * column. The constructor records the creating thread's dispatcher, builds the browser, adds it as
 * a child control and renders right away. Render passes its work to Safe.Invoke with that
 * dispatcher and picks the URL from the user's sign-in and trial state. Render is also the
 * recovery path: the browser calls it when it attempts a reconnection and when its render process
 * terminates. InsertFakeEvent and RemoveFakeEvent push JSON messages into the loaded page through
 * the browser's "sendMessage" script call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using System.Windows.Threading;
using NLog;
using Newtonsoft.Json;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Presentation.Chromium;
using Page = System.Web.UI.Page;

namespace Elvilia.Office.Outlook.Addin.Presentation
{
    [ExcludeFromCodeCoverage]
    public class EventsFeedControl : System.Windows.Forms.UserControl
    {
        private static NLog.Logger _logger;
        /// <summary>
        /// The logger is created on first use and cached in a static field that every instance of
        /// the control shares.
        /// </summary>
        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }
        
        protected ChromiumBrowserImpl EventsFeedBrowser { get; set; }
        protected ChromiumController ChromiumController { get; set; }
        private readonly Dispatcher _dispatcher;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Construct an events feed control.
        /// </summary>
        public EventsFeedControl()
        {
            InitializeComponent();
            // Dispatcher.CurrentDispatcher returns the calling thread's dispatcher, creating it if
            // needed, so this records the thread that built the control.
            _dispatcher = Dispatcher.CurrentDispatcher;
            ChromiumController = ChromiumController.Instance;
            // The browser must exist before Render runs, because Render navigates it.
            EventsFeedBrowser = CreateBrowser();

            Controls.Add(EventsFeedBrowser);
            // This first render relies on _dispatcher and EventsFeedBrowser, so it must stay after
            // both are assigned.
            Render();
        }

        /// <summary>
        /// When the events feed's render process terminates abnormally, attempt to recover it by rendering it anew.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EventsFeedBrowser_RenderProcessTerminated(object sender, Xilium.CefGlue.WindowsForms.RenderProcessTerminatedEventArgs e)
        {
            Logger.Error("Events feed rendering process crashed. Initiating recovery ...");
            try
            {
                // Recovery reuses the normal Render path, and any exception it throws is logged
                // here rather than rethrown.
                Render();
            }
            catch (Exception ex)
            {
                Logger.Error("Events feed rendering process crash recovery failed.", ex);
            }
        }

        private ChromiumBrowserImpl CreateBrowser()
        {
            // AttemptReconnectionAction points at Render, so a reconnection attempt and a crash
            // both re-navigate in the same way.
            var browser = new ChromiumBrowserImpl
            {
                Dock = DockStyle.Fill,
                AttemptReconnectionAction = Render
            };

            browser.RenderProcessTerminated += Safe.Wrap<Xilium.CefGlue.WindowsForms.RenderProcessTerminatedEventArgs>(EventsFeedBrowser_RenderProcessTerminated);

            return browser;
        }

        public void Render()
        {
            Safe.Invoke(_dispatcher, () =>
            {
                var settingsManager = SettingsManager.Instance;

                // Only a signed-in user whose trial has not lapsed gets the token URL. Every other
                // user, including a signed-in user with a lapsed trial, gets the bare feed URL.
                if (settingsManager.IsUserAuthenticated && !settingsManager.IsUserTrialLapsed)
                {
                    // link token to user - same token as Main Events Feed
                    var push = SettingsManager.Instance.User.Push;
                    // If the user is signed in but Push is null, nothing is navigated, and the
                    // browser keeps whatever page it already had.
                    if (push != null)
                    {
                        // For example, a base URL U and the token "a+b" give
                        // "U?platform=outlook#access_token=a%2bb". The token is URL-encoded and
                        // placed after "#", which browsers do not send to the server.
                        string eventsFeedUrl = string.Format("{0}?platform=outlook#access_token={1}", Config.UrlConfig.EventsFeedUrl, HttpUtility.UrlEncode(SettingsManager.Instance.User.OAuth.AccessToken));
                        EventsFeedBrowser.Navigate(eventsFeedUrl);
                    }
                }
                else
                {
                    EventsFeedBrowser.Navigate(Config.UrlConfig.EventsFeedUrl);
                }
                // This runs on every branch, including the one where no navigation happened.
                Elvilia.Helpers.Win32Helper.RedrawWindow(Handle);  // fix off-screen rendering
            });
        }

        // Public for testing purposes
        public void InsertFakeEvent(string to, string subject, TimeSpan delay)
        {
            // CreatedAt is local time shifted by delay, so a negative delay backdates the event.
            var messageEvent = new MessageEventModel
            {
                ClientDevicePlatform = "Windows",
                CreatedAt = DateTime.Now.Add(delay),
                Event = "open",
                MessageTo = new[] { to },
                MessageSubject = subject,
                MessageRecipientCount = 1
            };
            // This serializes to {"eventName":"insertFakeEvent","messageEvent":{...}}, with the
            // property names exactly as written.
            var message = new
            {
                eventName = "insertFakeEvent",
                messageEvent = messageEvent
            };
            var jsonSettings = new JsonSerializerSettings
            {
                StringEscapeHandling = StringEscapeHandling.EscapeHtml
            };
            EventsFeedBrowser.Execute("sendMessage", JsonConvert.SerializeObject(message, Formatting.None, jsonSettings));
        }

        public void RemoveFakeEvent()
        {
            var message = new
            {
                eventName = "removeFakeEvent"
            };
            // Default serializer settings are used here, because the message holds only a fixed
            // event name.
            EventsFeedBrowser.Execute("sendMessage", JsonConvert.SerializeObject(message));
        }

        protected override void Dispose(bool disposing)
        {
            // Any exception during disposal, including one from base.Dispose, is caught and
            // discarded.
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch
            { }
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
            this.Name = "EventsFeedControl";
            this.Size = new System.Drawing.Size(320, 0);
            this.ResumeLayout(false);
        }
        #endregion

    }
}
