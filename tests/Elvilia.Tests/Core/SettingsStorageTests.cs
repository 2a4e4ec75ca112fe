/*
 * Storage round trips: local preferences read back by a new instance, the signed-in user kept
 * encrypted and removed by Logout, and objects stored in the key-value store with and without a
 * salt.
 */
using System;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Xunit;

namespace Elvilia.Tests.Core
{
    public class SettingsStorageTests
    {
        [Fact]
        public void LocalPreferencesSurviveARestart()
        {
            var preferences = new LocalPreferences();
            // A new instance already has an InstallTime before anything is saved.
            Assert.NotNull(preferences.InstallTime);
            preferences.GenerateInstallToken();
            preferences.ValidationEmail = "pat@example.test";
            // Waiting on Save makes sure the data is stored before the second instance reads it.
            preferences.Save().Wait();

            var reloaded = new LocalPreferences();

            Assert.Equal(preferences.InstallToken, reloaded.InstallToken);
            Assert.Equal("pat@example.test", reloaded.ValidationEmail);
            Assert.Equal(preferences.InstallTime, reloaded.InstallTime);
        }

        [Fact]
        public void TheSignedInUserIsStoredEncryptedAndReloaded()
        {
            var settings = SettingsManager.RefreshSettings();
            settings.Preferences.LocalNotificationFlagIsDeprecated = true;
            settings.ElviliaModel = new ElviliaModel
            {
                User = new ElviliaModel.UserModel { Id = 42, Email = "pat@example.test", OAuth = new ElviliaModel.OAuthModel { AccessToken = "token-1" } }
            };
            settings.AvailabilitiesModel = new AvailabilitiesModel();
            settings.Save().Wait();

            var stored = SQLite.Instance.Get("user").Result;
            // The raw bytes under "user" do not contain the email address, so the model is not
            // stored as plain text.
            Assert.DoesNotContain("pat@example.test", System.Text.Encoding.UTF8.GetString(stored));

            var reloaded = SettingsManager.RefreshSettings();
            Assert.Equal(42, reloaded.User.Id);
            // The access token is sent with a "Bearer " prefix under the AUTHORIZATION key.
            Assert.Equal("Bearer token-1", reloaded.AuthorizationHeader["AUTHORIZATION"]);

            reloaded.Logout();
            // Logout also clears the stored user, so a fresh refresh finds none.
            Assert.Null(SettingsManager.RefreshSettings().User);
        }

        [Fact]
        public void ObjectsRoundTripThroughTheKeyValueStore()
        {
            var salt = new byte[] { 1, 2, 3, 4 };
            new VersionInfo { Version = "1.2.3" }.SerializeToDatabase("plain").Wait();
            new VersionInfo { Version = "4.5.6" }.SerializeToDatabase("secret", salt).Wait();

            Assert.Equal("1.2.3", new VersionInfo().GetFromDatabase("plain").Version);
            Assert.Equal("4.5.6", new VersionInfo().GetFromDatabase("secret", salt).Version);
            // A key that was never written gives null instead of throwing.
            Assert.Null(new VersionInfo().GetFromDatabase("missing"));
            // Reading with the wrong salt throws a CryptographicException, where a missing key
            // gives null.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(
                () => new VersionInfo().GetFromDatabase("secret", new byte[] { 9 }));
        }
    }
}
