// Stand-in for the Elvilia backend, which cannot be had here: S3-style upload policies and uploads,
// presentations, recent templates, CRM search, calendar event maps, tracked-message registration,
// Lumberjack log shipping, BigBrother analytics and the static files of --files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    internal static class ContentApi
    {
        private static readonly byte[] PolicySecret = Encoding.ASCII.GetBytes(Store.RandomHex(20));

        public static void Register(Router r, Store s)
        {
            // Attachments: the user's authentication_token must come with its Bearer token.
            r.On("POST", "/identity/upload_parameters", q =>
            {
                var u = s.Authenticate(q);
                if (q.Query["auth_token"] != u.AuthToken) throw new HttpError(403, "auth_token does not belong to this user");
                var b = q.JsonObject();
                var fields = Policy("attachments", string.Format("{0}/{1}/{2}/{3}", (string)b["directory"] ?? "attachment", u.Id,
                    Store.RandomHex(8), FileName(b)));
                fields["x-amz-server-side-encryption"] = (string)b["encryption"] ?? "AES256";
                return Resp.Json(fields);
            });

            // Logs: no authentication; content_type carries the "{id}_{email}/{installToken}/" prefix.
            r.On("POST", "/lumberjack/upload_parameters", q =>
            {
                var b = q.JsonObject();
                var prefix = (string)b["content_type"] ?? "unknown/" + Store.RandomHex(4) + "/";
                return Resp.Json(Policy("logs", string.Format("{0}/{1}{2}", (string)b["directory"] ?? "outlook_log", prefix, FileName(b))));
            });

            r.On("POST", "/s3", q => S3Post(s, q, "attachments"));
            r.On("POST", "/s3logs", q => S3Post(s, q, "logs"));
            r.On("GET", "/s3/{*key}", q =>
            {
                if (!s.Uploads.TryGetValue("attachments/" + q["key"], out var up)) throw new HttpError(404, "NoSuchKey");
                return new Resp { ContentType = up.ContentType ?? "application/octet-stream", Body = up.Data };
            });

            r.On("POST", "/presentation/presentations", q =>
            {
                var u = s.Authenticate(q);
                var p = q.JsonObject()["presentation"] as JObject ?? throw new HttpError(400, "{\"presentation\":{...}} expected");
                if (string.IsNullOrEmpty((string)p["file_url"]) || string.IsNullOrEmpty((string)p["presentation_key"]))
                    throw new HttpError(422, "file_url and presentation_key are required");
                var created = new JObject(p.Properties())
                {
                    ["id"] = s.NextId(), ["user_id"] = u.Id, ["created_at"] = Store.Now,
                    ["url"] = string.Format("{0}/presentation/{1}/0/{2}", Settings.BaseUrl, u.TrackId, p["presentation_key"])
                };
                s.Record("presentations").Add(created);
                return Resp.Json(new { presentation = created }, 201);
            });

            r.On("GET", "/savalas/api/recent_templates", q =>
            {
                var u = s.Authenticate(q);
                return Resp.Json(s.Templates.Where(t => t.Owner == u).OrderByDescending(t => t.LastUsedAt)
                    .Select(t => new { id = t.RecentId, library_id = t.LibraryId, template_id = t.TemplateId, title = t.Title, last_used_at = t.LastUsedAt }));
            });

            // CRM objects of the type whose Name or Email contains the text (case-insensitive).
            r.On("GET", "/avalanche/objects/search", q =>
            {
                var u = s.Authenticate(q);
                string type = q.Query["object_type"], text = (q.Query["text"] ?? "").Trim();
                if (string.IsNullOrEmpty(type)) throw new HttpError(400, "object_type is required");
                return Resp.Json(s.SeedItems("crm_objects", u)
                    .Where(o => (string)o["attributes"]?["type"] == type)
                    .Where(o => new[] { (string)o["Name"], (string)o["Email"] }.Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    .Select(o => { var c = (JObject)o.DeepClone(); c.Remove("for"); return c; }));
            });

            const string maps = "/api/v1/crm/salesforce/gcal_event_maps";
            r.On("POST", maps, q =>
            {
                var u = s.Authenticate(q);
                var id = s.NextId().ToString();
                var map = new JObject { ["id"] = id, ["user_id"] = u.Id };
                var given = q.Json()?["gcal_event_map"] as JObject;
                if (given != null) Merge(map, given);
                s.EventMaps[id] = map;
                return Resp.Json(Public(map), 201);
            });
            r.On("GET", maps + "/{id}", q => Resp.Json(new { gcal_event_map = Public(EventMap(s, q)) }));
            r.On("PUT", maps + "/{id}", q =>
            {
                var map = EventMap(s, q);
                Merge(map, q.JsonObject()["gcal_event_map"] as JObject ?? throw new HttpError(400, "{\"gcal_event_map\":{...}} expected"));
                return Resp.Json(new { gcal_event_map = Public(map) });
            });

            // Registers a tracked message (the Message model, bare or as {"message":...} with "mail_via_cop" beside
            // it: sent through Outlook rather than the user's Gmail); its track_key ties later opens, clicks and
            // replies to the subject and recipients, and its template_ids count as used.
            r.On("POST", "/api/v1/messages", q =>
            {
                var u = s.Authenticate(q);
                var body = q.JsonObject();
                var m = (JObject)(body["message"] as JObject ?? body).DeepClone();
                if (string.IsNullOrEmpty((string)m["track_key"])) throw new HttpError(422, "track_key is required");
                if (body["message"] is JObject && body["mail_via_cop"] != null) m["mail_via_cop"] = body["mail_via_cop"];
                m["id"] = m["id"] ?? s.NextId().ToString();
                m["user_id"] = u.Id;
                m["registered_at"] = Store.Now;
                s.Record("messages").Add(m);
                foreach (var id in (m["template_ids"] as JArray ?? new JArray()).Select(t => (int)t))
                    foreach (var t in s.Templates.Where(t => t.Owner == u && t.TemplateId == id)) t.LastUsedAt = Store.Now;
                return Resp.Json(new { message = m }, 201);
            });

            r.On("GET", "/lumberjack", q => Resp.Text("lumberjack"));
            r.On("POST", "/lumberjack/messages", q =>
            {
                var entries = Items(q.Json());
                s.Record("lumberjack").AddRange(entries);
                return Resp.Json(new { accepted = entries.Count });
            });

            r.On("POST", "/bigbrother/events", q =>
            {
                var events = Items(q.Json());
                if (events.Any(e => e["event"]?.Type != JTokenType.String)) throw new HttpError(400, "each event needs an \"event\" name");
                s.Record("bigbrother_events").AddRange(events);
                return Resp.Json(new { accepted = events.Count });
            });
            r.On("POST", "/bigbrother/identify", q => { s.Record("bigbrother_identify").Add(q.JsonObject()); return Resp.Json(new { accepted = 1 }); });

            r.On("GET", "/files/{*path}", q =>
            {
                if (Settings.FilesDir == null) throw new HttpError(404, "no --files folder");
                var root = Path.GetFullPath(Settings.FilesDir).TrimEnd('/') + "/";
                var file = Path.GetFullPath(Path.Combine(root, q["path"]));
                if (!file.StartsWith(root) || !File.Exists(file)) throw new HttpError(404, "no such file");
                var ext = Path.GetExtension(file).ToLowerInvariant();
                return new Resp
                {
                    Body = File.ReadAllBytes(file),
                    ContentType = ext == ".xml" || ext == ".manifest" ? "text/xml" : ext == ".json" ? "application/json"
                        : ext == ".html" ? "text/html" : ext == ".msi" ? "application/x-msi" : "application/octet-stream"
                };
            });
        }

        private static string FileName(JObject b)
        {
            var name = Path.GetFileName((string)b["filename"] ?? "");
            if (name.Length == 0) throw new HttpError(422, "filename is required");
            return name;
        }

        /// <summary>S3-style POST-policy fields for one key in one bucket, valid for an hour.</summary>
        private static Dictionary<string, string> Policy(string bucket, string key)
        {
            var policy = new JObject
            {
                ["expiration"] = Store.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["conditions"] = new JArray(new JObject { ["bucket"] = bucket }, new JObject { ["key"] = key },
                                            new JArray("content-length-range", 0, 200 * 1024 * 1024))
            };
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(policy.ToString(Newtonsoft.Json.Formatting.None)));
            return new Dictionary<string, string>
            {
                { "key", key }, { "AWSAccessKeyId", "ELVILIASTANDIN" }, { "acl", "private" }, { "success_action_status", "201" },
                { "policy", encoded }, { "signature", Sign(encoded) }, { "Content-Type", "application/octet-stream" }
            };
        }

        private static string Sign(string policy) => Convert.ToBase64String(new HMACSHA1(PolicySecret).ComputeHash(Encoding.ASCII.GetBytes(policy)));

        /// <summary>Checks the signed policy the form carries, then keeps the file under its key.</summary>
        private static Resp S3Post(Store s, Req q, string bucket)
        {
            var parts = Multipart.Parse(q.Raw.ContentType, q.Body);
            Func<string, string> field = n => parts.FirstOrDefault(p => p.Name == n && p.FileName == null)?.Text;
            var file = parts.FirstOrDefault(p => p.Name == "file");
            var policyText = field("policy");
            // Real S3 answers a wrong signature with SignatureDoesNotMatch and also rejects an
            // AWSAccessKeyId it does not know; this stub gives AccessDenied for the first and
            // never looks at the access key.
            if (policyText == null || field("signature") != Sign(policyText)) return S3Error("AccessDenied", "Invalid policy signature");
            var policy = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(policyText)));
            var conditions = (JArray)policy["conditions"];
            // S3 finds policy conditions by name in any order and requires every other form field
            // to match one of them; this stub takes the bucket from the first condition, the key
            // from the second and the size range from the first array, and checks no other field,
            // so a policy built in another order fails here although S3 would accept it.
            var range = conditions.OfType<JArray>().First();
            if ((DateTime)policy["expiration"] < Store.Now) return S3Error("AccessDenied", "Policy expired");
            if ((string)conditions[0]["bucket"] != bucket) return S3Error("AccessDenied", "Policy is for another bucket");
            if (field("key") != (string)conditions[1]["key"]) return S3Error("AccessDenied", "Key does not match the policy");
            // S3 requires the file to be the last field of the form; this stub takes the first
            // part named file wherever it stands.
            if (file == null) return S3Error("InvalidArgument", "POST requires exactly one file upload per request");
            // S3 also refuses a file smaller than the range's minimum with EntityTooSmall; only
            // the maximum is checked here.
            if (file.Data.Length > (long)range[2]) return S3Error("EntityTooLarge", "File exceeds the policy's size");
            var key = field("key");
            s.Uploads[bucket + "/" + key] = new Upload { Bucket = bucket, Key = key, FileName = file.FileName, Data = file.Data,
                                                         At = Store.Now, ContentType = field("Content-Type") ?? file.ContentType };
            // S3 gives an empty 200 when success_action_status is 200, and an empty 204 when it is
            // 204, missing or invalid; this stub gives 204 for any value other than 201.
            if (field("success_action_status") != "201") return Resp.Empty(204);
            var location = string.Format("{0}/{1}/{2}", Settings.BaseUrl, bucket == "logs" ? "s3logs" : "s3", key);
            var etag = BitConverter.ToString(MD5.Create().ComputeHash(file.Data)).Replace("-", "").ToLowerInvariant();
            return Resp.Text(string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><PostResponse><Location>{0}</Location>" +
                "<Bucket>{1}</Bucket><Key>{2}</Key><ETag>\"{3}\"</ETag></PostResponse>", HttpUtility.HtmlEncode(location), bucket,
                HttpUtility.HtmlEncode(key), etag), 201, "application/xml");
        }

        private static Resp S3Error(string code, string message) =>
            Resp.Text(string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{0}</Code><Message>{1}</Message></Error>",
                code, message), code == "AccessDenied" ? 403 : 400, "application/xml");

        private static JObject EventMap(Store s, Req q)
        {
            var u = s.Authenticate(q);
            if (!s.EventMaps.TryGetValue(q["id"], out var map) || (int)map["user_id"] != u.Id) throw new HttpError(404, "no such event map");
            return map;
        }

        /// <summary>Takes the who/what given; a missing or null one stays as it was.</summary>
        private static void Merge(JObject map, JObject given)
        {
            foreach (var name in new[] { "who", "what" })
                if (given[name] is JObject part) map[name] = part.DeepClone();
        }

        private static JObject Public(JObject map)
        {
            var copy = (JObject)map.DeepClone();
            copy.Remove("user_id");
            return copy;
        }

        private static List<JObject> Items(JToken body)
        {
            if (body is JObject o) return new List<JObject> { o };
            if (body is JArray a && a.All(i => i is JObject)) return a.Cast<JObject>().ToList();
            throw new HttpError(400, "a JSON array of objects is expected");
        }
    }
}
