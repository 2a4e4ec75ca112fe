/*
 * Exchanges the stored OAuth refresh token for a new token set. Unlike the task-based services,
 * Refresh runs synchronously. It validates the current user's OAuth settings, picks client
 * credentials from app settings by client kind, posts a form-encoded refresh_token grant and
 * returns the parsed model without saving it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using Elvilia.Config;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Exceptions;

namespace Elvilia.Services
{
    public class TokenService : ServiceBase
    {
        private static readonly string TokenUrl = UrlConfig.IdentityApi + "/oauth2/token";

        public virtual OAuthModel Refresh()
        {
            var oauth = SettingsManager.Instance.User.OAuth;

            // The checks run in order, so the first missing piece decides the exception message:
            // credentials, then refresh token, then client.
            oauth.ThrowInvalidOperationIfNull("Cannot refresh access token with no OAuth credentials");
            oauth.RefreshToken.ThrowInvalidOperationIfNull("Cannot refresh access token without refresh token");
            oauth.Client.ThrowInvalidOperationIfNull("Cannot refresh access token without specifying OAuth client");

            string clientId;
            string clientSecret;
            // Each supported client kind maps to its own pair of appSettings keys, and any
            // unlisted value is rejected before a request is made.
            switch (oauth.Client)
            {
                case "outlook":
                    clientId = ConfigurationManager.AppSettings["OutlookClientId"];
                    clientSecret = ConfigurationManager.AppSettings["OutlookClientSecret"];
                    break;
                case "outlook_token":
                    clientId = ConfigurationManager.AppSettings["OutlookTokenClientId"];
                    clientSecret = ConfigurationManager.AppSettings["OutlookTokenClientSecret"];
                    break;
                case "outlook_office365":
                    clientId = ConfigurationManager.AppSettings["OutlookO365ClientId"];
                    clientSecret = ConfigurationManager.AppSettings["OutlookO365ClientSecret"];
                    break;
                case "outlook_microsoft_graph":
                    clientId = ConfigurationManager.AppSettings["OutlookMicrosoftGraphClientId"];
                    clientSecret = ConfigurationManager.AppSettings["OutlookMicrosoftGraphClientSecret"];
                    break;
                default:
                    throw new InvalidOperationException("Unsupported OAuth provider: " + oauth.Client);
            }

            // A plain client is used instead of an authorized one, because the request
            // authenticates with the client id and secret in the form body.
            using (var client = CreateClient())
            {
                var body = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("client_id", clientId),
                    new KeyValuePair<string, string>("client_secret", clientSecret),
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                    new KeyValuePair<string, string>("refresh_token", oauth.RefreshToken),
                };

                var response = client.PostAsync(TokenUrl, new FormUrlEncodedContent(body)).Result;

                // A failed refresh is logged as a warning with its status and then thrown as an
                // ElviliaHttpException carrying the code.
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Warn("Service call to refresh access token returned status {0}", response.StatusCode);
                    throw new ElviliaHttpException("Service call to refresh access token failed", (int)response.StatusCode);
                }

                // The caller receives the new tokens and must store them itself, because
                // SettingsManager is not updated here.
                return response.Content.ReadAsAsync<OAuthModel>().Result;
            }
        }
    }
}
