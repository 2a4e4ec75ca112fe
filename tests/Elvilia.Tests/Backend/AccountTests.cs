/*
 * Checks the account calls made against the backend: sign-up validation, loading the user into the
 * settings, trial status, token refresh and saving preferences. Most tests create a fresh user
 * with SignUp or SignIn, so each one starts on a new trial. Admin calls then change that user's
 * state on the server, and a second UpdateUser or service call shows how the program reflects the
 * change.
 */
using System;
using System.Linq;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Exceptions;
using Elvilia.Services;
using Newtonsoft.Json;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Tests.Backend
{
    public class AccountTests
    {
        /// <summary>
        /// SignUp reads the code from the sign-in page and validates it. Validating again with a
        /// wrong code is rejected.
        /// </summary>
        [Fact]
        public void ValidationGivesTokensForACompletedAccount()
        {
            var email = NewEmail();
            var oauth = SignUp(email);

            Assert.False(string.IsNullOrEmpty(oauth.AccessToken));
            Assert.False(string.IsNullOrEmpty(oauth.RefreshToken));
            Assert.True(new UserService().GetUserCreationComplete(oauth.AccessToken));

            // PostValidate throws ElviliaHttpException directly rather than through a task, so no
            // AggregateException needs unwrapping here.
            var error = Assert.Throws<ElviliaHttpException>(() => new UserService().PostValidate(email, "not-the-token"));
            // Any client error from 400 to 499 is accepted, not one specific status.
            Assert.InRange(error.GetHttpCode(), 400, 499);
        }

        [Fact]
        public void UpdateUserLoadsProfileTrialAvailabilitiesAndMailboxStatus()
        {
            var email = NewEmail();
            var oauth = SignUp(email);
            var settings = SettingsManager.RefreshSettings();
            settings.Preferences.LocalNotificationFlagIsDeprecated = true;
            var updates = 0;
            settings.UserModelUpdated += (s, e) => updates++;

            // Loads the profile, trial, availability setting and mailbox status, yet raises
            // UserModelUpdated only once; the count of 1 checks that.
            settings.UpdateUser(oauth);

            Assert.Equal(1, updates);
            Assert.Equal(email, settings.User.Email);
            Assert.Equal(oauth.AccessToken, settings.User.OAuth.AccessToken);
            Assert.True(settings.IsUserOnTrialPlan);
            // A fresh sign-up starts with 14 trial days left.
            Assert.Equal(14, settings.TrialStatusModel.DaysRemaining);
            Assert.True(settings.IsInsertAvailabilityEnabled);
            Assert.False(settings.GraphApiStatusModel.IsActive);
        }

        [Fact]
        public void TrialStatusFollowsTheUsersOwnDates()
        {
            var email = NewEmail();
            var oauth = SignUp(email);
            var users = new UserService();
            Assert.False(users.GetTrialStatus(oauth.AccessToken).Result.TrialStatus.Ended);

            // Moves the trial start 20 days back, past the 14 days a new user starts with, so the
            // trial has ended.
            Admin("users/" + email + "/trial", new { days_ago = 20 });
            var lapsed = users.GetTrialStatus(oauth.AccessToken).Result.TrialStatus;
            Assert.True(lapsed.Ended);
            var settings = SettingsManager.RefreshSettings();
            settings.Preferences.LocalNotificationFlagIsDeprecated = true;
            settings.UpdateUser(oauth);
            Assert.True(settings.IsUserTrialLapsed);
            // A lapsed trial also turns off inserting availability.
            Assert.False(settings.IsInsertAvailabilityEnabled);

            // A user who never had a trial gets no trial status at all (the server answers 404).
            Admin("users/" + email + "/trial", new { start_at = (DateTime?)null });
            // A 404 yields a null result, not an exception.
            Assert.Null(users.GetTrialStatus(oauth.AccessToken).Result);
        }

        [Fact]
        public void OnlyAPaymentEndsTheTrialPlan()
        {
            var email = NewEmail();
            var settings = SignIn(email);
            Assert.True(settings.IsUserOnTrialPlan);

            Admin("users/" + email + "/paid");
            settings.UpdateUser();

            Assert.False(settings.IsUserOnTrialPlan);
            Assert.False(settings.IsUserTrialLapsed);
            // A paid user is neither on trial nor lapsed, and inserting availability stays on.
            Assert.True(settings.IsInsertAvailabilityEnabled);
        }

        /// <summary>
        /// The asynchronous calls fail only when .Result is read, wrapped in AggregateException,
        /// and the base exception carries the 401. GetUserCreationComplete is synchronous and
        /// throws ElviliaHttpException directly.
        /// </summary>
        [Fact]
        public void ARejectedTokenFailsEveryAccountCall()
        {
            var users = new UserService();

            var profile = Assert.Throws<AggregateException>(() => users.GetUserObject("bad-token").Result);
            Assert.Equal(401, ((ElviliaHttpException)profile.GetBaseException()).GetHttpCode());
            var trial = Assert.Throws<AggregateException>(() => users.GetTrialStatus("bad-token").Result);
            Assert.Equal(401, ((ElviliaHttpException)trial.GetBaseException()).GetHttpCode());
            Assert.Throws<ElviliaHttpException>(() => users.GetUserCreationComplete("bad-token"));
            Assert.Throws<AggregateException>(() => new AvailabilityService().GetAvailabilities("bad-token").Result);
        }

        [Fact]
        public void TheRefreshTokenBuysANewAccessToken()
        {
            var settings = SignIn();
            var before = settings.User.OAuth.AccessToken;

            var refreshed = new TokenService().Refresh();
            Assert.NotEqual(before, refreshed.AccessToken);

            var processor = new TokenRefreshProcessor { SettingsManager = settings };
            // The interval is half the token lifetime: an ExpiresIn of 3600 gives 1800 seconds.
            Assert.Equal(TimeSpan.FromSeconds(settings.User.OAuth.ExpiresIn.Value / 2), processor.Interval);
            processor.Process();
            Assert.NotEqual(before, settings.User.OAuth.AccessToken);
            // The server accepts the new token: the profile fetched with it contains the user's
            // address.
            Assert.Contains(settings.User.Email, new UserService().GetUserObject(settings.User.OAuth.AccessToken).Result);

            // A refresh the server refuses shortens the wait before the next try.
            var interval = processor.Interval.Value;
            settings.User.OAuth.RefreshToken = "revoked";
            processor.Process();
            // After a refused refresh the interval halves, but never below 60 seconds: 1800
            // becomes 900, and 100 would become 60.
            Assert.Equal(TimeSpan.FromSeconds(Math.Max(interval.TotalSeconds / 2, 60)), processor.Interval);
        }

        [Fact]
        public void PreferencesAreSavedOnTheServer()
        {
            var settings = SignIn();
            var preferences = settings.User.Preferences;
            // Toggled, so the check cannot pass on the stored default.
            preferences.EventNotifications = !preferences.EventNotifications;

            Assert.True(new UserPreferencesService().Update(preferences).Result);

            // Reloading the user from the server proves the change was saved there, not only in
            // memory.
            settings.UpdateUser();
            Assert.Equal(preferences.EventNotifications, settings.User.Preferences.EventNotifications);
        }
    }
}
