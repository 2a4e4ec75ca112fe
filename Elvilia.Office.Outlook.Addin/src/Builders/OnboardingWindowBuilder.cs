using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Threading;
using Ninject;
using NLog;
using Elvilia.Common;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Office.Contexts;
using Elvilia.Office.Helpers;
using Elvilia.Office.Outlook.Addin.Tutorials;
using Elvilia.Office.Presentation;
using Elvilia.StateMachine;

namespace Elvilia.Office.Outlook.Addin.Builders
{
    /// <summary>
    /// Shows the onboarding window for its three uses: signing in (activation), completing the
    /// account of a signed-in user, and connecting Salesforce. A successful sign-in, from the
    /// window or from the validation e-mail, is loaded into the settings and moves the state
    /// machine to Authenticated, whose entry starts the add-in's work for the user.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class OnboardingWindowBuilder
    {
        /// <summary>
        /// How often to look for an explorer when Outlook has not shown one yet.
        /// </summary>
        private static readonly TimeSpan ExplorerPollInterval = TimeSpan.FromSeconds(1);

        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// The sign-in window on screen, if any: clicking Activate again brings it forward
        /// instead of opening another.
        /// </summary>
        private static IOnboardingWindow _activationWindow;

        /// <summary>
        /// The validation e-mail listener of the sign-in under way; one at a time.
        /// </summary>
        private static UserEmailValidationContext _validationContext;

        [Inject]
        public IKernel Kernel { get; set; }

        [Inject]
        public ElviliaAddinModule AddinModule { get; set; }

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        [Inject]
        public ElviliaStateMachine StateMachine { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Starts the sign-in. The window is owned by an Outlook explorer, and at start-up Outlook
        /// may not show one yet, so it is shown as soon as there is one.
        /// </summary>
        public void WaitForExplorerToShowDialog()
        {
            // From Default (the first start) or a stale Authenticated (the user's data was
            // removed) the machine goes to NotAuthenticated, where the sign-in happens.
            if (!StateMachine.IsInState(States.NotAuthenticated))
            {
                StateMachine.Fire(Triggers.Unauthenticate);
            }

            if (AddinModule.OutlookApp.ActiveExplorer() != null)
            {
                ShowActivationWindow();
                return;
            }

            Logger.Info("No explorer yet; the sign-in window waits for one");
            var timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = ExplorerPollInterval };
            timer.Tick += Safe.Wrap((s, e) =>
            {
                if (AddinModule.OutlookApp.ActiveExplorer() == null)
                    return;

                timer.Stop();
                ShowActivationWindow();
            });
            timer.Start();
        }

        /// <summary>
        /// The account completion pages, for a user who is signed in already.
        /// </summary>
        public void ShowAccountCompletionWindow()
        {
            var window = Kernel.Get<IOnboardingWindow>();
            window.InitializeOnboarding();
            window.OnboardTracking += Safe.Wrap(StartTrackingTutorial);
            window.AuthenticationEnded += Safe.Wrap((s, e) => window.Window().Close());

            SetOwner(window);
            window.Navigate(new Uri(UrlConfig.AccountCompletionUrl), null, SettingsManager.AuthorizationHeader);
            window.Show();
        }

        /// <summary>
        /// The Salesforce connection pages, for a user who is signed in already. When the page
        /// reports success, the user is read again so the add-in sees Salesforce activated.
        /// </summary>
        public void ShowSalesforceAuthenticationWindow()
        {
            var window = Kernel.Get<IOnboardingWindow>();
            window.InitializeActivation();
            window.AuthenticationSucceeded += Safe.Wrap<AuthEventArgs>((s, e) =>
            {
                Logger.Info("Salesforce connected; updating user");
                Task.Factory.StartNew("update user after Salesforce connection", () => SettingsManager.UpdateUser());
            });
            window.AuthenticationFailed += Safe.Wrap((s, e) => Logger.Warn("Salesforce connection failed"));
            window.AuthenticationEnded += Safe.Wrap((s, e) => window.Window().Close());

            SetOwner(window);
            window.Navigate(new Uri(UrlConfig.SetupSalesforceUrl), null, SettingsManager.AuthorizationHeader);
            window.Show();
        }

        private void ShowActivationWindow()
        {
            if (_activationWindow != null)
            {
                _activationWindow.Show();
                _activationWindow.Window().Activate();
                return;
            }

            var window = Kernel.Get<IOnboardingWindow>();
            window.InitializeActivation();
            window.AuthenticationSucceeded += Safe.Wrap<AuthEventArgs>(OnAuthenticationSucceeded);
            window.AuthenticationFailed += Safe.Wrap((s, e) => Logger.Warn("Sign-in failed"));
            window.ValidationEmailSent += Safe.Wrap<AuthEventArgs>(OnValidationEmailSent);
            window.SendTrackedEmail += Safe.Wrap(StartTrackingTutorial);
            window.OnboardTracking += Safe.Wrap(StartTrackingTutorial);
            // After a sign-in the same window goes on to account completion; its end closes it.
            window.AuthenticationEnded += Safe.Wrap((s, e) => window.Window().Close());
            window.Window().Closed += (s, e) => _activationWindow = null;
            _activationWindow = window;

            SetOwner(window);
            // The install token goes into the subject of the validation e-mail, by which the
            // add-in recognises it (UserEmailValidationContext).
            window.Navigate(new Uri(UrlConfig.AuthenticationUrl + "?install_token=" +
                                    Uri.EscapeDataString(SettingsManager.Preferences.InstallToken ?? string.Empty)));
            window.Show();
        }

        /// <summary>
        /// The pages hand over to the tracking tutorial: the last sign-in page asking for a tracked
        /// e-mail, and account completion's e-mail tracking pages. Its fake open event shows in the
        /// events feed of the active explorer's sidebar.
        /// </summary>
        private void StartTrackingTutorial(object sender, EventArgs e)
        {
            var tutorial = Kernel.Get<TrackingTutorial>();
            tutorial.EventsFeedControl = AddinModule.GetUnifiedSidebarForm()?.EventsFeedControl;
            tutorial.Start();
        }

        /// <summary>
        /// The sign-in page ends on a success page whose fragment holds the user's tokens.
        /// </summary>
        private void OnAuthenticationSucceeded(object sender, AuthEventArgs e)
        {
            var tokens = e.SuccessTokens;
            int expiresIn;
            var oAuth = new ElviliaModel.OAuthModel
            {
                AccessToken = tokens.Get("access_token"),
                RefreshToken = tokens.Get("refresh_token"),
                ExpiresIn = int.TryParse(tokens.Get("expires_in"), out expiresIn) ? expiresIn : (int?)null,
                Client = tokens.Get("client")
            };

            Logger.Info("Sign-in succeeded for {0}", tokens.Get("email"));
            Task.Factory.StartNew("complete sign-in", () =>
            {
                try
                {
                    SettingsManager.UpdateUser(oAuth);
                    CompleteAuthentication();
                }
                catch (Exception ex)
                {
                    Logger.Error("Updating the signed-in user failed", ex);
                }
            });
        }

        /// <summary>
        /// A new user was sent the validation e-mail. Its arrival (or its selection in the
        /// explorer) completes the sign-up; the page waits meanwhile.
        /// </summary>
        private void OnValidationEmailSent(object sender, AuthEventArgs e)
        {
            var tokens = e.SuccessTokens;
            StateMachine.Fire(Triggers.ValidationEmailSent);

            StopValidationListener();
            var context = Kernel.Get<UserEmailValidationContext>();
            context.Email = tokens.Get("email");
            context.Username = tokens.Get("username");
            context.InstallationToken = SettingsManager.Preferences.InstallToken;
            _validationContext = context;

            AddinModule.OutlookAppEvents.NewMailEx += OnNewMailEx;
            AddinModule.OutlookAppEvents.ExplorerSelectionChange += OnExplorerSelectionChange;
            SettingsManager.UserModelUpdated += OnUserModelUpdated;
            Logger.Info("Waiting for the validation e-mail to {0}", context.Email);
        }

        private void OnNewMailEx(object sender, string entryIdCollection)
        {
            var context = _validationContext;
            if (context != null)
                context.OnNewMailEx(entryIdCollection);
        }

        private void OnExplorerSelectionChange(object sender, object explorer)
        {
            var context = _validationContext;
            if (context != null)
                context.Explorer_OnSelectionChange();
        }

        /// <summary>
        /// The validation context loads the new user into the settings; that ends the wait.
        /// </summary>
        private void OnUserModelUpdated(object sender, UserModelUpdatedEventArgs e)
        {
            if (!SettingsManager.IsUserAuthenticated)
                return;

            StopValidationListener();
            CompleteAuthentication();
        }

        private void StopValidationListener()
        {
            AddinModule.OutlookAppEvents.NewMailEx -= OnNewMailEx;
            AddinModule.OutlookAppEvents.ExplorerSelectionChange -= OnExplorerSelectionChange;
            SettingsManager.UserModelUpdated -= OnUserModelUpdated;
            _validationContext = null;
        }

        /// <summary>
        /// Moves the machine to Authenticated; its entry runs the module's OnAuthenticated. The
        /// window's success and the validation e-mail may both report the same sign-in, and only
        /// the first moves the machine.
        /// </summary>
        private void CompleteAuthentication()
        {
            lock (StateMachine)
            {
                if (!StateMachine.CanFire(Triggers.Authenticate))
                {
                    Logger.Info("Already authenticated");
                    return;
                }

                StateMachine.Fire(Triggers.Authenticate);
            }

            AddinModule.TryInvalidateUI();
        }

        /// <summary>
        /// The window belongs to the active explorer, which gets the focus back when it closes.
        /// </summary>
        private void SetOwner(IOnboardingWindow window)
        {
            var explorer = AddinModule.OutlookApp.ActiveExplorer();
            if (explorer == null)
                return;

            new WindowInteropHelper(window.Window()).Owner = new OutlookWin32Window(explorer).Handle;
        }
    }
}
