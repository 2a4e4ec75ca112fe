// Stand-in for the Elvilia backend, which cannot be had here: the tracking host (open pixel, tracked links,
// tracked attachments, presentation viewer), which records message events, and the events digest.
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
            // TrackingHost is a host (and path) without scheme; served at the root and under /tracking.
            foreach (var prefix in new[] { "", "/tracking" })
            {
                r.On("GET", prefix + "/t/{trackId}/{trackKey}/spacer.gif", q =>
                {
                    Record(s, q, "open", null, null);
                    var gif = new Resp { ContentType = "image/gif", Body = Gif };
                    gif.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
                    return gif;
                });

                // /tt/{trackId}/{trackKey}/{linkKey}/{host+path+query of the target}; the target's scheme is
                // the one the tracker link was made with, i.e. this request's.
                r.On("GET", prefix + "/tt/{trackId}/{trackKey}/{linkKey}/{*rest}", q =>
                {
                    var query = q.Raw.RawUrl.Contains("?") ? q.Raw.RawUrl.Substring(q.Raw.RawUrl.IndexOf('?')) : "";
                    var target = q.Raw.Url.Scheme + "://" + q.RawGroup("rest") + query;
                    Record(s, q, "click", target, null);
                    return Resp.Redirect(target);
                });

                // /ta/{trackId}/{trackKey}/{md}?n={name}&yta={encoded URL}; md = MD5 of encoded URL + trackId + "0".
                r.On("GET", prefix + "/ta/{trackId}/{trackKey}/{md}", q =>
                {
                    var encoded = q.RawQuery("yta") ?? throw new HttpError(400, "yta is required");
                    if (!string.Equals(Md5(encoded + q["trackId"] + "0"), q["md"], StringComparison.OrdinalIgnoreCase))
                        throw new HttpError(403, "digest does not match");
                    var target = HttpUtility.UrlDecode(encoded);
                    Record(s, q, "file", target, q.Query["n"]);
                    return Resp.Redirect(target);
                });
            }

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
            var message = s.Record("messages").LastOrDefault(m => (string)m["track_key"] == q["trackKey"] && (int)m["user_id"] == owner.Id);
            var to = message?["to"] as JArray ?? new JArray();
            var recipients = new[] { "to", "cc", "bcc" }.Sum(k => (message?[k] as JArray)?.Count ?? 0);
            var agent = q.Raw.UserAgent ?? "";
            s.Record("message_events").Add(new JObject
            {
                ["id"] = s.NextId(), ["user_id"] = owner.Id, ["track_key"] = q["trackKey"], ["event"] = kind,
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
