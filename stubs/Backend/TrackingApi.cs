// Stand-in for the Elvilia backend, which cannot be had here: the tracking host (open pixel, tracked links,
// tracked attachments, presentation viewer) and the replies found by reply sync, which record message
// events, and the events digest.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    internal static class TrackingApi
    {
        private static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
        private const int DigestLimit = 50;

        public static void Register(Router r, Store s)
        {
            // TrackingHost is a bare host (no port, no path): the tracking routes answer at the root, on the
            // tracking listener (--tracking-port, 80 for a TrackingHost without port) as on the main one.
            r.On("GET", "/t/{trackId}/{trackKey}/spacer.gif", q =>
            {
                Record(s, q, "open", null, null);
                var gif = new Resp { ContentType = "image/gif", Body = Gif };
                gif.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
                return gif;
            });

            // /tt/{trackId}/{trackKey}/{linkKey}/{host+path+query of the target}; the target's scheme is
            // the one the tracker link was made with, i.e. this request's.
            r.On("GET", "/tt/{trackId}/{trackKey}/{linkKey}/{*rest}", q =>
            {
                var query = q.Raw.RawUrl.Contains("?") ? q.Raw.RawUrl.Substring(q.Raw.RawUrl.IndexOf('?')) : "";
                var target = q.Raw.Url.Scheme + "://" + q.RawGroup("rest") + query;
                Record(s, q, "click", target, null);
                return Resp.Redirect(target);
            });

            // /ta/{trackId}/{trackKey}/{md}?n={name}&yta={encoded URL}; md = MD5 of encoded URL + trackId + "0".
            r.On("GET", "/ta/{trackId}/{trackKey}/{md}", q =>
            {
                var encoded = q.RawQuery("yta") ?? throw new HttpError(400, "yta is required");
                if (!string.Equals(Md5(encoded + q["trackId"] + "0"), q["md"], StringComparison.OrdinalIgnoreCase))
                    throw new HttpError(403, "digest does not match");
                var target = HttpUtility.UrlDecode(encoded);
                Record(s, q, "file", target, q.Query["n"]);
                return Resp.Redirect(target);
            });

            // The viewer link of a tracked presentation: {PresentationApi}/{trackId}/{trackKey}/{presentation_key}.
            r.On("GET", "/presentation/{trackId}/{trackKey}/{key}", q =>
            {
                var p = s.Record("presentations").LastOrDefault(x => (string)x["presentation_key"] == q["key"]);
                var owner = s.Users.Values.FirstOrDefault(u => u.TrackId == q["trackId"]);
                if (p == null || owner == null || (int)p["user_id"] != owner.Id) throw new HttpError(404, "no such presentation");
                Record(s, q, "view", (string)p["file_url"], (string)p["title"]);
                var download = (bool?)p["public"] == true
                    ? "<p><a href=\"" + HttpUtility.HtmlAttributeEncode((string)p["file_url"]) + "\">Download</a></p>" : "";
                return Resp.Page((string)p["title"] ?? "Presentation", "<p>Presentation viewer stand-in.</p>" + download);
            });

            // A reply that reply sync found in the user's mailbox: {"reply": Message, "received_at": time}. When it
            // is in the conversation of a message the user registered (same mailstore_thread_id) and comes from
            // someone else, it counts as a reply to that message and is recorded as its "reply" event. A reply
            // reported again (same mailstore_id) is recorded once.
            r.On("POST", "/api/v1/replies", q =>
            {
                var u = s.Authenticate(q);
                var body = q.JsonObject();
                var reply = (JObject)(body["reply"] as JObject ?? throw new HttpError(400, "{\"reply\":{...}} expected")).DeepClone();
                var thread = (string)reply["mailstore_thread_id"];
                if (string.IsNullOrEmpty(thread)) throw new HttpError(422, "mailstore_thread_id is required");
                var replies = s.Record("replies");
                var known = replies.FirstOrDefault(x => (int)x["user_id"] == u.Id && reply["mailstore_id"] != null
                                                        && (string)x["mailstore_id"] == (string)reply["mailstore_id"]);
                if (known != null) return Resp.Json(new { reply = known });

                var fromOwner = string.Equals(((string)reply["from"] ?? "").Trim(), u.Email, StringComparison.OrdinalIgnoreCase);
                var message = fromOwner ? null : s.Record("messages").LastOrDefault(m => (int)m["user_id"] == u.Id
                    && string.Equals((string)m["mailstore_thread_id"], thread, StringComparison.OrdinalIgnoreCase));
                reply["id"] = s.NextId();
                reply["user_id"] = u.Id;
                reply["received_at"] = body["received_at"];
                reply["synced_at"] = Store.Now;
                reply["track_key"] = (string)message?["track_key"];
                replies.Add(reply);
                if (message != null) Record(s, u, (string)message["track_key"], "reply", null, null, q.Raw.UserAgent);
                return Resp.Json(new { reply }, 201);
            });

            r.On("GET", "/api/v1/message_events_summary/grouped", q =>
            {
                var u = s.Authenticate(q);
                var recent = s.Record("message_events").Where(e => (int)e["user_id"] == u.Id && (DateTime)e["created_at"] > Store.Now.AddDays(-1))
                    .OrderByDescending(e => (DateTime)e["created_at"]).ToList();
                return Resp.Json(new
                {
                    last_event_at = recent.Count > 0 ? (DateTime?)recent[0]["created_at"] : null,
                    events = recent.Take(DigestLimit).Select(e =>
                    {
                        var copy = (JObject)e.DeepClone();
                        foreach (var name in new[] { "id", "user_id", "track_key" }) copy.Remove(name);
                        return copy;
                    }),
                    is_cutoff = recent.Count > DigestLimit
                });
            });
        }

        /// <summary>Records an event for the owner of the track id, with the subject and recipients of the
        /// message registered under the track key (if any), and tells the owner's channel.</summary>
        private static void Record(Store s, Req q, string kind, string destination, string linkText)
        {
            var owner = s.Users.Values.FirstOrDefault(u => u.TrackId == q["trackId"]);
            if (owner == null) return;
            Record(s, owner, q["trackKey"], kind, destination, linkText, q.Raw.UserAgent);
        }

        private static void Record(Store s, User owner, string trackKey, string kind, string destination, string linkText, string agent)
        {
            var message = s.Record("messages").LastOrDefault(m => (string)m["track_key"] == trackKey && (int)m["user_id"] == owner.Id);
            var to = message?["to"] as JArray ?? new JArray();
            var recipients = new[] { "to", "cc", "bcc" }.Sum(k => (message?[k] as JArray)?.Count ?? 0);
            agent = agent ?? "";
            s.Record("message_events").Add(new JObject
            {
                ["id"] = s.NextId(), ["user_id"] = owner.Id, ["track_key"] = trackKey, ["event"] = kind,
                ["created_at"] = Store.Now, ["message_subject"] = (string)message?["subject"], ["message_to"] = to.DeepClone(),
                ["message_recipient_count"] = message == null ? null : (int?)recipients, ["geoloc_summary"] = null,
                ["client_device_platform"] = agent.Contains("iPhone") ? "iPhone" : agent.Contains("Android") ? "Android"
                    : agent.Contains("Mac") ? "Mac" : agent.Contains("Windows") ? "Windows" : "Desktop",
                ["destination_url"] = destination, ["link_text"] = linkText
            });
            s.Notify(owner, "events.changed");
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }
    }
}
