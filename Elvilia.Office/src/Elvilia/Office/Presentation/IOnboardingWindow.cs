/*
 * Abstracts a WPF onboarding window that loads pages by URI and raises events as authentication
 * with different providers starts, succeeds, fails or ends. InitializeActivation and
 * InitializeOnboarding prepare the window for one of two flows, Show displays it, and Window()
 * returns the underlying WPF Window.
 */
using System;
using System.Collections.Specialized;
using Elvilia.Common;

namespace Elvilia.Office.Presentation
{
    public interface IOnboardingWindow
    {
        event EventHandler<AuthEventArgs> AuthenticationSucceeded;
        event EventHandler AuthenticationFailed;
        event EventHandler SendTrackedEmail;
        event EventHandler<AuthEventArgs> ValidationEmailSent;
        event EventHandler AuthenticatingGoogle;
        event EventHandler AuthenticatingO365;
        event EventHandler AuthenticatingOther;
        event EventHandler AuthenticationEnded;
        event EventHandler OnboardTracking;
        event EventHandler AuthenticatingSalesforce;

        void Navigate(Uri uri);
        /// <summary>
        /// This overload carries a raw request body and extra headers along with the URI.
        /// </summary>
        void Navigate(Uri uri, byte[] postBytes, NameValueCollection headers);
        void InitializeActivation();
        void InitializeOnboarding();
        System.Windows.Window Window();
        void Show();
    }
}
