// Stand-in for the Elvilia backend, which cannot be had here: test-only control calls under /_admin
// (the only way a user becomes paid, trial dates, mailbox type, pushes) and read-outs of recorded data.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    internal static class AdminApi
    {
        public static void Register(Router r, Store s)
        {
            const string user = "/_admin/users/{email}";
            r.On("GET", "/_admin/ping", q => Resp.Text("ok"));
            r.On("GET", "/_admin/users", q => Resp.Json(s.Users.Values.Select(u => Summary(s, u))));
            r.On("POST", "/_admin/users", q => Resp.Json(Summary(s, s.GetOrCreateUser(
                (string)q.JsonObject()["email"] ?? throw new HttpError(422, "email is required"))), 201));
            r.On("GET", user, q => Resp.Json(Summary(s, s.UserOr404(q["email"]))));

            Change(r, s, user + "/paid", (u, b) => u.PaidAt = u.PaidAt ?? Store.Now);

            // {"start_at": iso or null (no trial)} or {"days_ago": n}.
            Change(r, s, user + "/trial", (u, b) =>
            {
                if (b["days_ago"] != null) u.TrialStart = Store.Now.AddDays(-(double)b["days_ago"]);
                else if (b.ContainsKey("start_at")) u.TrialStart = (DateTime?)b["start_at"];
            });
            Change(r, s, user + "/mailbox_type", (u, b) =>
            {
                u.MailboxType = (string)b["mailbox_type"] ?? throw new HttpError(422, "mailbox_type is required");
                u.MailboxSetAt = Store.Now;
            });
            // {"name": true|false} overrides an availability; null returns it to the plan's value.
            Change(r, s, user + "/availabilities", (u, b) =>
            {
                foreach (var p in b.Properties())
                    if (p.Value.Type == JTokenType.Null) u.AvailabilityOverrides.Remove(p.Name);
                    else u.AvailabilityOverrides[p.Name] = (bool)p.Value;
            });
            Change(r, s, user + "/policies", (u, b) => { foreach (var p in b.Properties()) u.Policies[p.Name] = p.Value; });
            // What the web pages leave in the user's preferences, such as {"crm_service": "salesforce"} after connecting.
            Change(r, s, user + "/preferences", (u, b) => { foreach (var p in b.Properties()) u.Preferences[p.Name] = p.Value; });
            Change(r, s, user + "/cipher_key", (u, b) => u.CipherKey = (string)b["cipher_key"]);
            Change(r, s, user + "/expire_tokens", (u, b) =>
            {
                foreach (var t in s.Tokens.Values.Where(t => t.User == u)) t.ExpiresAt = Store.Now;
            });

            // Publishes the body (any JSON) to the user's channel, encrypted as the user's cipher key asks.
            r.On("POST", user + "/publish", q =>
            {
                var u = s.UserOr404(q["email"]);
                var message = q.Json() ?? throw new HttpError(400, "a JSON message is expected");
                return Resp.Json(new { channel = u.Channel, timetoken = s.Hub.Publish(u.Channel, s.EncodeFor(u.Channel, message)).ToString() });
            });
            r.On("GET", user + "/channel", q => Resp.Json(s.Hub.All(s.UserOr404(q["email"]).Channel)));

            // Makes a seeded stage due now (it is then announced and claimable).
            r.On("POST", "/_admin/stages/{id}/due", q =>
            {
                var stage = s.Campaigns.SelectMany(c => c.Stages).FirstOrDefault(st => st.Id.ToString() == q["id"])
                            ?? throw new HttpError(404, "no such stage");
                stage.SendAt = Store.Now;
                s.Check(stage.Campaign.Owner);
                return Resp.Json(new { id = stage.Id, send_at = stage.SendAt });
            });

            // lumberjack, bigbrother_events, bigbrother_identify, presentations, mailmerge_sent, message_events, messages, replies
            r.On("GET", "/_admin/records/{name}", q => Resp.Json(s.Record(q["name"])));
            r.On("GET", "/_admin/event_maps", q => Resp.Json(s.EventMaps.Values));
            r.On("GET", "/_admin/campaigns", q => Resp.Json(s.Campaigns.Select(c => new
            {
                id = c.Id, owner = c.Owner.Email, name = c.Name,
                stages = c.Stages.Select(st => new { id = st.Id, number = st.Number, name = st.Name, send_at = st.SendAt,
                    claimed_by = st.ClaimedBy, messages = st.Messages.Count, reported = st.Reported.Keys })
            })));
            r.On("GET", "/_admin/uploads", q => Resp.Json(s.Uploads.Values.Select(up => new
                { bucket = up.Bucket, key = up.Key, size = up.Data.Length, content_type = up.ContentType, file_name = up.FileName, at = up.At })));
            r.On("GET", "/_admin/uploads/{bucket}/{*key}", q =>
            {
                if (!s.Uploads.TryGetValue(q["bucket"] + "/" + q["key"], out var up)) throw new HttpError(404, "no such upload");
                return new Resp { ContentType = "application/octet-stream", Body = up.Data };
            });
        }

        /// <summary>A POST that changes a user with its JSON body (may be empty), then announces what follows.</summary>
        private static void Change(Router r, Store s, string pattern, Action<User, JObject> change)
        {
            r.On("POST", pattern, q =>
            {
                var u = s.UserOr404(q["email"]);
                change(u, q.Json() as JObject ?? new JObject());
                s.Check(u);
                return Resp.Json(Summary(s, u));
            });
        }

        private static object Summary(Store s, User u)
        {
            return new
            {
                id = u.Id, email = u.Email, plan = Store.Plan(u), validation_token = u.ValidationToken,
                authentication_token = u.AuthToken, track_id = u.TrackId, channel = u.Channel, cipher_key = u.CipherKey,
                subscribe_key = Settings.SubscribeKey, publish_key = Settings.PublishKey, mailbox_type = u.MailboxType,
                paid_at = u.PaidAt, trial = Store.Trial(u), availabilities = Store.Availabilities(u),
                preferences = u.Preferences, policies = u.Policies,
                access_tokens = s.Tokens.Values.Where(t => t.User == u && t.ExpiresAt > Store.Now).Select(t => t.Access)
            };
        }
    }
}
