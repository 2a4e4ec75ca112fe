using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Elvilia.Config;
using Elvilia.Data.Settings;

namespace Elvilia.Net
{
    /// <summary>
    /// The HTTP client every backend call goes through: based at the app site, asking for JSON,
    /// naming the client's platform and version, and carrying the user's Bearer token when
    /// authenticated.
    /// </summary>
    public class AppClient : HttpClient
    {
        private const string Platform = "outlook";

        /// <summary>
        /// The running product's version, sent with every request; set once at start-up.
        /// </summary>
        public static string ClientVersionString { get; set; }

        public AppClient(bool authenticated = true)
        {
            if (!string.IsNullOrEmpty(UrlConfig.AppSite))
                BaseAddress = new Uri(UrlConfig.AppSite);

            DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            DefaultRequestHeaders.Add("X-Client-Platform", Platform);
            if (ClientVersionString != null)
                DefaultRequestHeaders.Add("X-Client-Version", ClientVersionString);

            if (!authenticated) return;

            // Without a signed-in user the request goes out unauthenticated and the server
            // answers 401.
            var header = SettingsManager.Instance.AuthorizationHeader;
            if (header != null)
            {
                foreach (string name in header)
                    DefaultRequestHeaders.TryAddWithoutValidation(name, header[name]);
            }
        }
    }
}
