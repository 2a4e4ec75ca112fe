// Stand-in for the Elvilia backend, which cannot be had here: the in-memory data (users, tokens, seeded
// campaigns/templates/CRM objects, recorded uploads, logs and events) and what is computed from it
// (plan, trial status, capabilities, availabilities) plus the push notifications that follow changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubNubMessaging.Core;

namespace Elvilia.Stubs.Backend
{
    internal static class Settings
    {
        public static int Port = 5055, TrackingPort, PollSeconds = 30, TokenLifetime = 3600;
        public static string FilesDir, SeedFile, ConfigFile;
        public const string SubscribeKey = "sub-c-elvilia-standin", PublishKey = "pub-c-elvilia-standin";
        public static string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
    }

    internal class User
    {
        public int Id, TrialDays = 14;
        public string Email, Name, AuthToken, TrackId, ValidationToken, Channel, CipherKey, MailboxType = "exchange";
        public DateTime? TrialStart, PaidAt, MailboxSetAt;
        public bool Retrial;
        public string LastPlan;  // the plan last announced on the push channel
        public JObject Preferences = JObject.Parse("{'crm_service':null,'event_notification':true,'owner_events':false," +
                                                   "'domain_events':false,'include_bcc':false,'bcc_email':null}");
        public JObject Policies = JObject.Parse("{'hide_tracking':false,'hide_campaigns':false,'hide_link_tracking':false," +
                                                "'hide_crm_integration':false,'show_salesforce_click_to_call':false}");
        public readonly Dictionary<string, bool> AvailabilityOverrides = new Dictionary<string, bool>();
    }

    internal class Token { public string Access, Refresh, Client; public User User; public DateTime ExpiresAt; }

    internal class Campaign { public int Id; public User Owner; public string Name; public List<Stage> Stages = new List<Stage>(); }

    internal class Stage
    {
        public int Id, Number;
        public Campaign Campaign;
        public string Name, ClaimedBy;
        public DateTime SendAt;
        public bool Announced;
        public List<JObject> Messages = new List<JObject>();                          // MailMergeMessageMetadata JSON
        public Dictionary<int, DateTime> Reported = new Dictionary<int, DateTime>();  // row -> reported at
        public bool Finished { get { return Reported.Count >= Messages.Count; } }
        public DateTime? FinishedAt { get { return Finished && Reported.Count > 0 ? Reported.Values.Max() : (DateTime?)null; } }
    }

    internal class Template { public int RecentId, TemplateId; public int? LibraryId; public string Title; public User Owner; public DateTime LastUsedAt; }

    internal class Upload { public string Bucket, Key, ContentType, FileName; public byte[] Data; public DateTime At; }

    internal class Store
    {
        public readonly object Gate = new object();
        public readonly PushHub Hub = new PushHub();
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        public readonly List<Campaign> Campaigns = new List<Campaign>();
        public readonly List<Template> Templates = new List<Template>();
        public readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
        public readonly Dictionary<string, JObject> EventMaps = new Dictionary<string, JObject>();
        /// <summary>Recorded data by name: lumberjack, bigbrother_events, bigbrother_identify, presentations,
        /// mailmerge_sent, message_events, messages, replies.</summary>
        public readonly Dictionary<string, List<JObject>> Records = new Dictionary<string, List<JObject>>();
        /// <summary>OAuth client name -> (client_id, client_secret), read from appSettings.config.</summary>
        public readonly Dictionary<string, string[]> Clients = new Dictionary<string, string[]>();
        public JObject Seed = new JObject();
        private int _seq = 1000;

        public static DateTime Now => DateTime.UtcNow;
        public int NextId() => ++_seq;

        public List<JObject> Record(string name) =>
            Records.TryGetValue(name, out var list) ? list : Records[name] = new List<JObject>();

        public static string RandomHex(int bytes)
        {
            var data = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(data);
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        public void Load()
        {
            if (File.Exists(Settings.SeedFile)) Seed = JObject.Parse(File.ReadAllText(Settings.SeedFile));
            if (!File.Exists(Settings.ConfigFile)) return;
            var settings = XDocument.Load(Settings.ConfigFile).Descendants("add")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            foreach (var pair in new[] { "outlook:Outlook", "outlook_token:OutlookToken", "outlook_office365:OutlookO365",
                                         "outlook_microsoft_graph:OutlookMicrosoftGraph" })
            {
                var names = pair.Split(':');
                string id, secret;
                if (settings.TryGetValue(names[1] + "ClientId", out id) && settings.TryGetValue(names[1] + "ClientSecret", out secret))
                    Clients[names[0]] = new[] { id, secret };
            }
        }

        // ---- users and tokens ----

        public User FindUser(string email) =>
            email != null && Users.TryGetValue(email.Trim().ToLowerInvariant(), out var u) ? u : null;

        public User UserOr404(string email) => FindUser(email) ?? throw new HttpError(404, "no such user: " + email);

        /// <summary>Creates the user on first sight: a 14-day trial from now, its own push channel and
        /// cipher key, and copies of the seeded campaigns and templates meant for it.</summary>
        public User GetOrCreateUser(string email)
        {
            var existing = FindUser(email);
            if (existing != null) return existing;
            email = email.Trim().ToLowerInvariant();
            var u = new User
            {
                Id = NextId(), Email = email, Name = email.Split('@')[0], AuthToken = RandomHex(16), TrackId = RandomHex(4),
                ValidationToken = RandomHex(4).ToUpperInvariant(), Channel = "elvilia-" + RandomHex(8),
                CipherKey = RandomHex(16), TrialStart = Now
            };
            Users[email] = u;
            InstantiateSeed(u);
            Check(u);
            return u;
        }

        /// <summary>The seeded items of a list meant for the user ("for": "*" or the user's e-mail).</summary>
        public IEnumerable<JObject> SeedItems(string list, User u) =>
            (Seed[list] as JArray ?? new JArray()).OfType<JObject>()
                .Where(i => ((string)i["for"] ?? "*") == "*" || string.Equals((string)i["for"], u.Email, StringComparison.OrdinalIgnoreCase));

        private void InstantiateSeed(User u)
        {
            foreach (var t in SeedItems("templates", u))
                Templates.Add(new Template
                {
                    RecentId = NextId(), TemplateId = (int)t["template_id"], LibraryId = (int?)t["library_id"],
                    Title = (string)t["title"], Owner = u, LastUsedAt = Now.AddMinutes(-(double)(t["last_used_minutes_ago"] ?? 60))
                });
            foreach (var c in SeedItems("campaigns", u))
            {
                var campaign = new Campaign { Id = NextId(), Owner = u, Name = (string)c["name"] };
                foreach (var s in (JArray)c["stages"])
                {
                    var stage = new Stage
                    {
                        Id = NextId(), Number = campaign.Stages.Count + 1, Campaign = campaign, Name = (string)s["name"],
                        SendAt = Now.AddMinutes((double)(s["send_in_minutes"] ?? 0))
                    };
                    var row = 0;
                    foreach (var m in (JArray)s["messages"])
                        stage.Messages.Add(JObject.FromObject(new Dictionary<string, object>
                        {
                            { "track_key", RandomHex(16) }, { "send_to_crm?", false }, { "bcc_to_crm?", false },
                            { "track_links?", true }, { "flags", "to" }, { "template_ids", m["template_ids"] ?? new JArray() },
                            { "row", row++ },
                            { "message", new { from = new[] { u.Email }, to = m["to"] ?? new JArray(), cc = m["cc"] ?? new JArray(),
                                               bcc = m["bcc"] ?? new JArray(), subject = (string)m["subject"], html_part_body = (string)m["html"] } }
                        }));
                    campaign.Stages.Add(stage);
                }
                Campaigns.Add(campaign);
            }
        }

        public Token Issue(User u, string client, string refresh = null)
        {
            var t = new Token { Access = RandomHex(20), Refresh = refresh ?? RandomHex(20), Client = client, User = u,
                                ExpiresAt = Now.AddSeconds(Settings.TokenLifetime) };
            Tokens[t.Access] = t;
            return t;
        }

        public static object OAuthJson(Token t) => new { access_token = t.Access, refresh_token = t.Refresh,
            expires_in = Settings.TokenLifetime, token_type = "bearer", client = t.Client };

        /// <summary>The user of the Bearer token; 401 when it is missing, unknown or expired.</summary>
        public User Authenticate(Req req) =>
            req.Bearer != null && Tokens.TryGetValue(req.Bearer, out var t) && t.ExpiresAt > Now
                ? t.User : throw new HttpError(401, "missing, unknown or expired access token");

        // ---- what follows from the user's dates ----

        public static DateTime? TrialEnd(User u) => u.TrialStart?.AddDays(u.TrialDays);

        /// <summary>Professional once paid; Free without a trial; Trial until the trial's end, Lapsed after.</summary>
        public static string Plan(User u) =>
            u.PaidAt.HasValue ? "Professional" : !u.TrialStart.HasValue ? "Free" : Now < TrialEnd(u) ? "Trial" : "Lapsed";

        public static bool Premium(User u) => Plan(u) == "Trial" || Plan(u) == "Professional";

        /// <summary>The plan's name and capabilities: all enabled on Trial and Professional, none otherwise.</summary>
        public static object CapabilitySet(User u)
        {
            var on = new { enabled = Premium(u) };
            return new { name = Plan(u), description = Premium(u) ? "All features" : "Basic features",
                capabilities = new { crm_api_integration = on, crm_interactive = on, attachment_tracking = on, presentation_tracking = on, campaign = on } };
        }

        public static Dictionary<string, bool> Availabilities(User u)
        {
            var premium = Premium(u);
            var result = new Dictionary<string, bool>
            {
                { "find_a_time", premium }, { "meeting_templates", premium }, { "c2c_in_sfdc_for_outlook", premium },
                { "yfo_multi_process", true }, { "outlook_upload_logs", false }
            };
            foreach (var o in u.AvailabilityOverrides) result[o.Key] = o.Value;
            return result;
        }

        /// <summary>The trial record, or null when the user never had a trial.</summary>
        public static object Trial(User u)
        {
            if (!u.TrialStart.HasValue) return null;
            var end = TrialEnd(u).Value;
            var ended = u.PaidAt.HasValue || Now >= end;
            return new
            {
                start_at = u.TrialStart, expected_end_at = end, retrial = u.Retrial, ended,
                days_remaining = ended ? 0 : (int)Math.Ceiling((end - Now).TotalDays),
                ended_reason = u.PaidAt.HasValue ? "upgraded" : ended ? "expired" : null,
                actual_end_at = u.PaidAt.HasValue ? (u.PaidAt < end ? u.PaidAt : end) : ended ? end : (DateTime?)null
            };
        }

        // ---- push notifications ----

        /// <summary>The stored form of a message for a channel: encrypted (a JSON string of base64) when the
        /// channel's user has a cipher key, unless the message already is such a string.</summary>
        public string EncodeFor(string channel, JToken message)
        {
            var json = message.ToString(Formatting.None);
            var owner = Users.Values.FirstOrDefault(u => u.Channel == channel);
            if (owner == null || string.IsNullOrEmpty(owner.CipherKey)) return json;
            if (message.Type == JTokenType.String && PushCipher.TryDecrypt(owner.CipherKey, (string)message, out var plain) && IsJson(plain))
                return json;
            return JsonConvert.ToString(PushCipher.Encrypt(owner.CipherKey, json));
        }

        private static bool IsJson(string text)
        {
            try { JToken.Parse(text); return true; }
            catch (JsonException) { return false; }
        }

        public void Notify(User u, string name)
        {
            Console.WriteLine("push {0} -> {1}", name, u.Email);
            Hub.Publish(u.Channel, EncodeFor(u.Channel, new JObject { ["notify"] = name }));
        }

        /// <summary>Announces plan changes and mail-merge stages that became due; run after each change
        /// and once a second for what time alone brings (a trial running out, a stage's send time).</summary>
        public void Check(User u)
        {
            var plan = Plan(u);
            if (plan != u.LastPlan)
            {
                var previous = u.LastPlan;
                u.LastPlan = plan;
                Notify(u, plan == "Trial" ? (u.Retrial ? "user.retrialStarted" : "user.trialStarted")
                        : plan == "Lapsed" && previous == "Trial" ? "user.trialEnded" : "user.contractChanged");
            }
            foreach (var stage in Campaigns.Where(c => c.Owner == u).SelectMany(c => c.Stages))
            {
                if (stage.Announced || stage.SendAt > Now || stage.Finished) continue;
                stage.Announced = true;
                Notify(u, "mailmerge.changed");
            }
        }

        public void TickLoop()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                lock (Gate)
                    foreach (var u in Users.Values.ToList()) Check(u);
            }
        }
    }
}
