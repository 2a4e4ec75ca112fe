/*
 * Hosts a Chromium browser that leads the user through activation pages and then account
 * completion, turning each address change into the matching public event. The activation handler
 * checks the path and fragment of every new URL and raises events. On the last activation page it
 * detaches itself, attaches the account-completion handler and navigates there with the stored
 * authorization header, or waits for the first user model update to get one. Callers run
 * InitializeActivation once after construction, or InitializeOnboarding when activation is already
 * done. Every Navigate call is stored in LastNavigation, so a render-process crash can rebuild the
 * browser, rewire the handlers for the current stage and replay the request.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using Elvilia.Common;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using NLog;
using Elvilia.Presentation.Chromium;
using Xilium.CefGlue.WindowsForms;

namespace Elvilia.Office.Presentation
{
    public partial class OnboardingWindow : ChromiumWindow, IOnboardingWindow
    {
        /// <summary>
        /// Replays the most recent Navigate call with the same arguments. It stays null until
        /// Navigate is first called, so a crash before any navigation throws inside the recovery
        /// try block and is only logged.
        /// </summary>
        public Action LastNavigation { get; protected set; }
        /// <summary>
        /// Compared exactly against Uri.Fragment, which keeps the leading '#'.
        /// </summary>
        public const string CloseWindowUrlFragment = "#close-window";

        // Public events
        public event EventHandler<AuthEventArgs> AuthenticationSucceeded;
        public event EventHandler AuthenticationFailed;
        public event EventHandler SendTrackedEmail;
        public event EventHandler<AuthEventArgs> ValidationEmailSent;
        public event EventHandler AuthenticatingGoogle;
        public event EventHandler AuthenticatingO365;
        public event EventHandler AuthenticatingOther;
        public event EventHandler AuthenticationEnded;
        public event EventHandler OnboardTracking;
        public event EventHandler AuthenticatingSalesforce;

        // Internal w32 specifics.
        private readonly WindowInteropHelper _interopHelper;

        /// <summary>
        /// Address seen by the previous activation address change, used to detect the hop from the
        /// Salesforce setup page to a salesforce.com host. It is not updated when the close
        /// fragment returns early.
        /// </summary>
        protected Uri PreviousUrl;

        public OnboardingWindow()
        {
            // Created here so OnClosing can later reach the owner window through
            // _interopHelper.Owner.
            _interopHelper = new WindowInteropHelper(this);
            ChromiumController.Instance.Initialize();
            InitializeComponent();
        }

        /// <summary>
        /// Holds the exact wrapped delegate that was subscribed, so the same instance can be
        /// removed later. A freshly wrapped delegate would be a different instance, and -= would
        /// leave the original attached.
        /// </summary>
        private EventHandler<AddressChangedEventArgs> ActivationAddressChangedHandler;

        // Set once the activation pages have handed this window over to account completion.
        private bool _isCompletingAccount;

        /// <summary>
        /// Call once after this OnboardingWindow instance has been created. This wires up the Closing event and the
        /// Browser AddressChanged event to proccess the onboarding activation flow.
        /// </summary>
        public void InitializeActivation()
        {
            WireBrowserEvents();

            Closing += OnClosing;
        }

        [SuppressMessage("Elvilia.Gendarme.Rules", "AlwaysWrapDelegateInEventSubscriptionRule")]
        private void WireBrowserEvents()
        {
            // Stored in the field before subscribing, so every later unsubscribe targets this
            // instance.
            ActivationAddressChangedHandler = Safe.Wrap<AddressChangedEventArgs>(OnboardingBrowser_ActivationAddressChanged);
            OnboardingBrowser.AddressChanged += ActivationAddressChangedHandler;

            // This subscription is not kept in a field and is never removed. Recovery attaches a
            // new one to each replacement browser through WireBrowserEvents.
            OnboardingBrowser.RenderProcessTerminated += Safe.Wrap<RenderProcessTerminatedEventArgs>(OnboardingBrowser_RenderProcessTerminated);
        }

        private void OnboardingBrowser_RenderProcessTerminated(object sender, RenderProcessTerminatedEventArgs e)
        {
            Logger.Error("Onboarding window rendering process crashed. Initiating recovery ...");
            try
            {
                // Disposes the crashed browser control currently hosted, before a replacement is
                // created.
                WindowsFormsHost.Child.Dispose();

                OnboardingBrowser = new ChromiumBrowserImpl() { Dock = System.Windows.Forms.DockStyle.Fill };

                // The new control has no subscribers, so the activation handlers are attached
                // again. This also replaces ActivationAddressChangedHandler, so the later
                // unsubscribe detaches from the new browser. After the hand-over to account
                // completion, its handler takes the place of the activation one.
                WireBrowserEvents();
                if (_isCompletingAccount)
                {
                    OnboardingBrowser.AddressChanged -= ActivationAddressChangedHandler;
                    OnboardingBrowser.AddressChanged += OnboardingBrowser_AccountCompletionAddressChanged;
                }
                // The new control goes into the host only after its handlers are wired, so no
                // address change is missed.
                WindowsFormsHost.Child = OnboardingBrowser;

                // Reissues the last request, including its POST body and headers, on the new
                // browser.
                LastNavigation();
            }
            catch (Exception ex)
            {
                Logger.Error("Onboarding window rendering process crash recovery failed.", ex);
            }
        }

        /// <summary>
        /// Call once after this OnboardingWindow instance has been created and activation has succeeded.
        /// This wires the BrowserAddressChanged event to process the account completion flow
        /// </summary>
        public void InitializeOnboarding()
        {
            // Adds the account-completion handler without removing the activation handler.
            OnboardingBrowser.AddressChanged += OnboardingBrowser_AccountCompletionAddressChanged;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // While the main frame is on the validating page and ValidationEmailSent has a
                // subscriber, closing is cancelled and the window is only hidden. An unparsable
                // main-frame URL throws before Cancel is set, so the close goes ahead and the
                // owner is not activated.
                if (OnboardingBrowser.Browser != null && ShouldCompleteValidationEmailSent(new Uri(OnboardingBrowser.Browser.GetMainFrame().Url)))
                {
                    e.Cancel = true;
                    Visibility = Visibility.Hidden;
                }

                // Runs whether the window was hidden or is really closing, so the owner gets focus
                // back.
                Win32Helper.ActivateWindow(_interopHelper.Owner);
            }
            catch (Exception exception)
            {
                Logger.Error("Error in OnClosing", exception);
            }

        }

        /// <summary>
        /// Initiate navigation to the specified uri.
        /// </summary>
        public void Navigate(Uri uri)
        {
            // Assigned before navigating so crash recovery repeats exactly this request.
            LastNavigation = () => { OnboardingBrowser.Navigate(uri.AbsoluteUri, null, null); };

            OnboardingBrowser.Navigate(uri.AbsoluteUri, null, null);
        }

        /// <summary>
        /// Initiate a post request to the specified uri
        /// </summary>
        public void Navigate(Uri uri, byte[] postBytes, NameValueCollection headers)
        {
            LastNavigation = () => { OnboardingBrowser.Navigate(uri.AbsoluteUri, postBytes, headers); };

            OnboardingBrowser.Navigate(uri.AbsoluteUri, postBytes, headers);
        }


        /// <summary>
        /// Request whether the onboarding flow is on a success page.
        /// </summary>
        public bool IsOnSuccessPage(Uri uri)
        {
            // The first test reads the browser's current main-frame URL and ignores the uri
            // argument. Only the Salesforce test uses the uri argument.
            return IsOnLastActivationPage() || IsOnSalesforceAuthPrompt(uri);
        }

        private static bool IsOnSalesforceAuthPrompt(Uri uri)
        {
            return uri.AbsolutePath == "/outlook_auth/setup_salesforce";
        }

        public bool IsOnLastActivationPage()
        {
            // Throws if the browser has not been created yet.
            return new Uri(OnboardingBrowser.Browser.GetMainFrame().Url).AbsolutePath == "/outlook_auth/success";
        }

        /// <summary>
        /// Browser address hash change handler used during all stages of the onboarding flow.
        /// </summary>
        private void OnboardingBrowser_ActivationAddressChanged(object sender, AddressChangedEventArgs e)
        {
            var uri = new Uri(e.Frame.Url);

            // If it's a onboarding url, close the window rather than navigating
            if (uri.Fragment == CloseWindowUrlFragment)
            {
                // Close runs OnClosing. The return skips every other check and leaves PreviousUrl
                // unchanged.
                Close();
                return;
            }

            // The four provider checks that follow are independent, so one URL can raise several
            // of these events. Each fires only if it has a subscriber.
            if (ShouldAuthenticatingGoogle(uri))
            {
                var copy = AuthenticatingGoogle;
                if (copy != null) copy(this, null);
            }

            if (ShouldAuthenticatingO365(uri))
            {
                var copy = AuthenticatingO365;
                if (copy != null) copy(this, null);
            }

            if (ShouldAuthenticatingOther(uri))
            {
                var copy = AuthenticatingOther;
                if (copy != null) copy(this, null);
            }

            if (ShouldAuthenticatingSalesforce(uri, PreviousUrl))
            {
                var copy = AuthenticatingSalesforce;
                if (copy != null) copy(this, null);
            }

            // Success, failure and validation are mutually exclusive, with success checked first.
            // A fragment such as "#a=1&b=2" becomes "a=1&b=2" after Substring(1) and parses into
            // the keys a and b.
            if (ShouldCompleteSuccessfulAuthentication(uri))
            {
                var copy = AuthenticationSucceeded;
                if (copy != null) copy(this, new AuthEventArgs { SuccessTokens = HttpUtility.ParseQueryString(uri.Fragment.Substring(1)) });
            }
            else if (ShouldCompleteFailedAuthentication(uri))
            {
                var copy = AuthenticationFailed;
                if (copy != null) copy(this, null);
            }
            else if (ShouldCompleteValidationEmailSent(uri) && !String.IsNullOrEmpty(uri.Fragment))
            {
                var copy = ValidationEmailSent;
                if (copy != null) copy(this, new AuthEventArgs { SuccessTokens = HttpUtility.ParseQueryString(uri.Fragment.Substring(1)) });
            }

            // A send-tracked-email fragment takes precedence, so last-page handling is skipped for
            // that change.
            if (ShouldSendTrackedEmail(uri))
            {
                var copy = SendTrackedEmail;
                if (copy != null) copy(this, null);
            }
            else if (IsOnLastActivationPage())
            {
                var query = HttpUtility.ParseQueryString(uri.Query);
                // A blank or missing "final" query value starts the hand-over to account
                // completion. A URL such as /outlook_auth/success?final=1 skips the hand-over but
                // can still raise AuthenticationEnded.
                if (string.IsNullOrWhiteSpace(query.Get("final")))
                {
                    if (ActivationAddressChangedHandler != null)
                    {
                        OnboardingBrowser.AddressChanged -= ActivationAddressChangedHandler;
                    }

                    // Move to complete account work, navigated in the existing browser
                    var authHeader = SettingsManager.Instance.AuthorizationHeader;
                     // Uses the header at once if it is already known. Otherwise navigation waits
                     // for the settings to report a user model update.
                     if (authHeader != null)
                    {
                        Navigate(new Uri(Config.UrlConfig.AccountCompletionUrl), null, authHeader);
                    }
                    else
                    {
                        // Declared as null first so the lambda can refer to itself and
                        // unsubscribe.
                        EventHandler<UserModelUpdatedEventArgs> navigateOnUpdate = null;
                        navigateOnUpdate = Safe.Wrap<UserModelUpdatedEventArgs>((s, args) =>
                        {
                            // Only the first update navigates; the singleton lets go of this window.
                            SettingsManager.Instance.UserModelUpdated -= navigateOnUpdate;
                            Navigate(new Uri(Config.UrlConfig.AccountCompletionUrl),
                                     null,
                                     SettingsManager.Instance.AuthorizationHeader);
                        });
                        SettingsManager.Instance.UserModelUpdated += navigateOnUpdate;
                    }


                    // The flag lets crash recovery attach the account-completion handler in place
                    // of the activation one.
                    OnboardingBrowser.AddressChanged += OnboardingBrowser_AccountCompletionAddressChanged;
                    _isCompletingAccount = true;
                }

                // Close!
                if (ShouldAuthenticationEnd())
                {
                    // Raised on every last-page change that has a subscriber, whether or not the
                    // hand-over happened.
                    var copy = AuthenticationEnded;
                    if (copy != null) copy(this, null);
                }
            }

            // Recorded last, so the Salesforce check above compares against the prior address.
            PreviousUrl = uri;
        }

        private bool ShouldAuthenticatingSalesforce(Uri uri, Uri previousUri)
        {
            // True only when the previous URL was the Salesforce setup prompt and the new host
            // ends with "salesforce.com", for example login.salesforce.com.
            return uri != null && previousUri != null &&
                   IsOnSalesforceAuthPrompt(previousUri) && uri.Host.EndsWith("salesforce.com") &&
                   AuthenticatingSalesforce != null;
        }

        private void OnboardingBrowser_AccountCompletionAddressChanged(object sender, AddressChangedEventArgs e)
        {
            try
            {
                var uri = new Uri(e.Frame.Url);
                // Either tracking path raises OnboardTracking. Errors from parsing the frame URL
                // or from subscribers are logged and do not propagate.
                if (uri.AbsolutePath == "/onboarding/outlook/email-tracking-rpc"
                    || uri.AbsolutePath == "/onboarding/outlook/email-tracking-crm-rpc")
                {
                    var copy = OnboardTracking;
                    if (copy != null) copy(this, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private bool ShouldAuthenticatingGoogle(Uri url)
        {
            // Every Should* predicate also requires a subscriber, so a URL match alone raises
            // nothing.
            return url.AbsolutePath == "/auth/google_oauth2" &&
                   AuthenticatingGoogle != null;
        }

        private bool ShouldAuthenticatingO365(Uri url)
        {
            return (url.AbsolutePath == "/auth/office365_auth2"
                    || url.AbsolutePath == "/auth/microsoft_graph") &&
                   AuthenticatingO365 != null;
        }

        private bool ShouldAuthenticatingOther(Uri url)
        {
            return url.AbsolutePath == "/outlook_auth/start_other" &&
                    AuthenticatingOther != null;
        }

        protected bool ShouldSendTrackedEmail(Uri uri)
        {
            return uri.Fragment == "#send-tracked-email" &&
                   SendTrackedEmail != null;
        }

        protected bool ShouldCompleteSuccessfulAuthentication(Uri uri)
        {
            // With no AuthenticationSucceeded subscriber this returns false, and the chain in the
            // activation handler falls through to the failure and validation checks.
            return IsOnSuccessPage(uri) &&
                   AuthenticationSucceeded != null &&
                   !String.IsNullOrEmpty(uri.Fragment);
        }

        protected bool ShouldCompleteFailedAuthentication(Uri uri)
        {
            return uri.AbsolutePath == "/outlook_auth/failure" &&
                   AuthenticationFailed != null;
        }

        protected bool ShouldCompleteValidationEmailSent(Uri uri)
        {
            // Also checked by OnClosing to decide whether to hide instead of close.
            return uri.AbsolutePath == "/outlook_auth/auth_validating" &&
                   ValidationEmailSent != null;
        }

        protected bool ShouldAuthenticationEnd()
        {
            // Reads the main frame rather than the changed URL.
            return IsOnLastActivationPage() && AuthenticationEnded != null;
        }

        public Window Window()
        {
            // Gives interface callers the underlying WPF Window.
            return this;
        }

        void IOnboardingWindow.Show()
        {
            // Explicit interface implementation that forwards to the base Window.Show.
            base.Show();
        }
    }
}
