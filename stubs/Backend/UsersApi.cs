// Stand-in for the Elvilia backend, which cannot be had here: users, sign-in, OAuth, trial, Graph mailbox
// status and availabilities, the service pings, and tiny pages for the web pages the add-in opens.
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    internal static class UsersApi
    {
        private static readonly string[] KnownClients = { "outlook", "outlook_token", "outlook_office365", "outlook_microsoft_graph" };

        public static void Register(Router r, Store s)
        {
            r.On("GET", "/api/v1/users", q =>
            {
                var u = s.Authenticate(q);
                return Resp.Json(new
                {
                    user = new
                    {
                        id = u.Id, email = u.Email, domain = u.Email.Split('@')[1], name = u.Name,
                        authentication_token = u.AuthToken, track_id = u.TrackId, elvilia_internal = false,
                        capability_set = Store.CapabilitySet(u),
                        push = new { subscribe_key = Settings.SubscribeKey, cipher_key = u.CipherKey, channel = u.Channel },
                        preferences = u.Preferences, policies = u.Policies, team = (object)null,
                        mailbox_type = u.MailboxType, do_not_update = false
                    }
                });
            });

            r.On("GET", "/api/v1/users/trial", q =>
            {
                var trial = Store.Trial(s.Authenticate(q));
                return trial == null ? Resp.Json(new { error = "no trial" }, 404) : Resp.Json(new { trial });
            });

            r.On("GET", "/api/v1/users/creation_status", q =>
            {
                s.Authenticate(q);
                return Resp.Json(new { creation_complete = true });
            });

            // {email, validation_token, token_type, google_account} -> OAuth tokens; 403 on a wrong token.
            r.On("POST", "/api/v1/users/validate", q =>
            {
                var body = q.JsonObject();
                var u = s.FindUser((string)body["email"]);
                if (u == null || !string.Equals((string)body["validation_token"], u.ValidationToken, StringComparison.OrdinalIgnoreCase))
                    throw new HttpError(403, "e-mail and validation token do not match");
                var client = KnownClients.Contains((string)body["token_type"]) ? (string)body["token_type"] : "outlook_token";
                return Resp.Json(Store.OAuthJson(s.Issue(u, client)));
            });

            // Merges the given preferences (nulls and absent keys leave the stored value).
            r.On("PUT", "/api/v1/users/user_preferences", q =>
            {
                var u = s.Authenticate(q);
                var prefs = q.JsonObject()["preferences"] as JObject ?? throw new HttpError(400, "{\"preferences\":{...}} expected");
                foreach (var p in prefs.Properties().Where(p => p.Value.Type != JTokenType.Null)) u.Preferences[p.Name] = p.Value;
                return Resp.Json(new { preferences = u.Preferences });
            });

            r.On("GET", "/api/v1/users/graph_api_status", q =>
            {
                var u = s.Authenticate(q);
                var active = u.MailboxType == "microsoft_graph";
                return Resp.Json(new { active, last_scanned_at = active ? u.MailboxSetAt : null });
            });

            r.On("GET", "/availabilities/api/availabilities", q =>
            {
                var u = s.Authenticate(q);
                return Resp.Json(new { client = q.Query["client"], plan = Store.Plan(u),
                    availabilities = Store.Availabilities(u).ToDictionary(a => a.Key, a => new { available = a.Value }) });
            });

            // Refresh grant: the client pair must be the one of the token's client; a new access token is
            // issued, the refresh token stays, and earlier access tokens keep working until they expire.
            r.On("POST", "/identity/oauth2/token", q =>
            {
                var form = q.Form();
                if (form["grant_type"] != "refresh_token")
                    return Resp.Json(new { error = "unsupported_grant_type" }, 400);
                var old = s.Tokens.Values.FirstOrDefault(t => t.Refresh == form["refresh_token"] && form["refresh_token"] != null);
                if (old == null) return Resp.Json(new { error = "invalid_grant" }, 400);
                if (!s.Clients.TryGetValue(old.Client, out var pair) || pair[0] != form["client_id"] || pair[1] != form["client_secret"])
                    return Resp.Json(new { error = "invalid_client" }, 401);
                return Resp.Json(Store.OAuthJson(s.Issue(old.User, old.Client, old.Refresh)));
            });

            // Sign-in, a plain stand-in: creates the user and shows the validation token.
            r.On("GET", "/outlook_auth/start", q =>
            {
                var email = q.Query["email"];
                if (string.IsNullOrWhiteSpace(email) || !email.Contains("@"))
                    return Resp.Page("Sign in to Elvilia", "<form method=\"get\"><input name=\"email\" placeholder=\"e-mail\">" +
                                                           "<button>Start</button></form>");
                var u = s.GetOrCreateUser(email);
                if (q.Query["format"] == "json" || (q.Raw.AcceptTypes ?? new string[0]).Any(a => a.Contains("json")))
                    return Resp.Json(new { email = u.Email, validation_token = u.ValidationToken, plan = Store.Plan(u) });
                return Resp.Page("Check your e-mail", string.Format(
                    "<p>Validation token for <b>{0}</b>: <code id=\"validation_token\">{1}</code></p>" +
                    "<p><a href=\"/outlook_auth/complete?email={2}&amp;validation_token={1}\">Continue</a></p>",
                    HttpUtility.HtmlEncode(u.Email), u.ValidationToken, HttpUtility.UrlEncode(u.Email)));
            });

            // Validates like /validate and lands on the success page with the tokens in the fragment.
            r.On("GET", "/outlook_auth/complete", q =>
            {
                var u = s.FindUser(q.Query["email"]);
                if (u == null || !string.Equals(q.Query["validation_token"], u.ValidationToken, StringComparison.OrdinalIgnoreCase))
                    return Resp.Redirect("/outlook_auth/failure");
                var t = s.Issue(u, "outlook");
                return Resp.Redirect(string.Format("/outlook_auth/success#access_token={0}&refresh_token={1}&expires_in={2}&client={3}&email={4}",
                    t.Access, t.Refresh, Settings.TokenLifetime, t.Client, HttpUtility.UrlEncode(u.Email)));
            });

            foreach (var service in new[] { "", "/avalanche", "/availabilities", "/accountcompletion", "/bigbrother", "/identity",
                                            "/presentation", "/mailmerge", "/mezcal", "/savalas", "/monitorlizard", "/gregor",
                                            "/lumberjack", "/pubnub" })
                r.On("GET", service + "/ping", q => Resp.Text("pong"));

            // The web pages the programs open; each answers a tiny page naming itself.
            foreach (var page in new[] { "/account", "/account/{*rest}", "/template_library", "/gateway", "/reports/tracking",
                                         "/experimental/{*rest}", "/outlook_auth/{step}", "/auth/{*rest}", "/api/v1/crm/sidebar",
                                         "/accountcompletion/onboarding/outlook", "/accountcompletion/onboarding/outlook/{*rest}",
                                         "/mezcal/events_feed", "/gregor/gregor", "/mailmerge" })
                r.On("*", page, q => Resp.Page("Elvilia " + q.Path.Trim('/').Replace('/', ' '),
                    "<p>Stand-in page for <code>" + HttpUtility.HtmlEncode(q.Path) + "</code>.</p>"));
            r.On("GET", "/", q => Resp.Page("Elvilia", "<p>Backend stand-in. <a href=\"/outlook_auth/start\">Sign in</a></p>"));
        }
    }
}
