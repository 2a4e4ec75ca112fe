using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elvilia.Tests.Backend
{
    /// <summary>
    /// Reaches the backend stand-in that tests/run starts: its sign-in page and its test-only control
    /// calls. Everything else goes through the product's own services.
    /// </summary>
    internal static class BackendStandIn
    {
        private static readonly HttpClient Http = new HttpClient();

        public static JToken Get(string path)
        {
            return JToken.Parse(Http.GetStringAsync(UrlConfig.AppSite + path).Result);
        }

        public static JToken Admin(string path, object body = null)
        {
            var content = new StringContent(body == null ? "{}" : JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            var response = Http.PostAsync(UrlConfig.AppSite + "/_admin/" + path, content).Result;
            response.EnsureSuccessStatusCode();
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public static JArray Records(string name)
        {
            return (JArray)Get("/_admin/records/" + name);
        }

        /// <summary>
        /// A new user's address, unique to the run.
        /// </summary>
        public static string NewEmail()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.test";
        }

        /// <summary>
        /// Signs a new user up as the add-in does: the sign-in page gives the validation token, the
        /// validation gives the OAuth tokens.
        /// </summary>
        public static ElviliaModel.OAuthModel SignUp(string email)
        {
            return new UserService().PostValidate(email, SignInPageCode(email));
        }

        /// <summary>
        /// The validation code the sign-in page shows a new user.
        /// </summary>
        public static string SignInPageCode(string email)
        {
            return (string)Get("/outlook_auth/start?format=json&email=" + Uri.EscapeDataString(email))["validation_token"];
        }

        /// <summary>
        /// Signs a new user up and makes them the program's signed-in user.
        /// </summary>
        public static SettingsManager SignIn(string email = null)
        {
            var oauth = SignUp(email ?? NewEmail());
            var settings = SignedOut();
            settings.UpdateUser(oauth);
            return settings;
        }

        /// <summary>
        /// The program's settings read afresh, with nobody signed in yet.
        /// </summary>
        public static SettingsManager SignedOut()
        {
            var settings = SettingsManager.RefreshSettings();
            settings.Preferences.LocalNotificationFlagIsDeprecated = true;
            return settings;
        }

        /// <summary>
        /// Waits until the condition holds, for what the programs do in the background.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out waiting");
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
