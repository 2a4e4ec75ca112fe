// Stand-in for the Elvilia backend and the PubNub service, which cannot be had here: channels of
// published messages with 17-digit time tokens, the long-poll subscribe and the publish calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    /// <summary>Messages per channel; a time token is 100 ns ticks since 1970 and rises with each publish.</summary>
    internal class PushHub
    {
        private readonly object _gate = new object();
        private readonly Dictionary<string, List<KeyValuePair<long, string>>> _channels =
            new Dictionary<string, List<KeyValuePair<long, string>>>();
        private long _last;

        private static long Ticks { get { return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks; } }

        public long Current { get { lock (_gate) return Math.Max(Ticks, _last); } }

        /// <summary>Stores the message (already in its JSON wire form) and wakes waiting subscribers.</summary>
        public long Publish(string channel, string json)
        {
            lock (_gate)
            {
                _last = Math.Max(Ticks, _last + 1);
                if (!_channels.TryGetValue(channel, out var list)) _channels[channel] = list = new List<KeyValuePair<long, string>>();
                list.Add(new KeyValuePair<long, string>(_last, json));
                Monitor.PulseAll(_gate);
                return _last;
            }
        }

        /// <summary>Messages published after the time token, waiting up to the given time for the first;
        /// the new time token is that of the last message, or the old one when none came.</summary>
        public List<string> Wait(string channel, long since, TimeSpan wait, out long timetoken)
        {
            var until = DateTime.UtcNow + wait;
            lock (_gate)
            {
                while (true)
                {
                    var found = _channels.TryGetValue(channel, out var list)
                        ? list.Where(m => m.Key > since).ToList() : new List<KeyValuePair<long, string>>();
                    var left = until - DateTime.UtcNow;
                    if (found.Count > 0 || left <= TimeSpan.Zero)
                    {
                        timetoken = found.Count > 0 ? found.Last().Key : since;
                        return found.Select(m => m.Value).ToList();
                    }
                    Monitor.Wait(_gate, left);
                }
            }
        }

        public List<JToken> All(string channel)
        {
            lock (_gate)
            {
                return _channels.TryGetValue(channel, out var list) ? list.Select(m => JToken.Parse(m.Value)).ToList() : new List<JToken>();
            }
        }
    }

    internal static class PubSubApi
    {
        public static void Register(Router r, Store s)
        {
            // Long poll: [[messages...], "timetoken"]; time token 0 answers at once with the current one.
            r.On("GET", "/pubnub/subscribe/{sub}/{channel}/{callback}/{tt}", q =>
            {
                if (q["sub"] != Settings.SubscribeKey) return InvalidKey("Subscribe");
                if (!long.TryParse(q["tt"], out var since)) throw new HttpError(400, "bad time token");
                if (since == 0) return Resp.Json("[[],\"" + s.Hub.Current + "\"]");
                var messages = s.Hub.Wait(q["channel"], since, TimeSpan.FromSeconds(Settings.PollSeconds), out var tt);
                return Resp.Json("[[" + string.Join(",", messages) + "],\"" + tt + "\"]");
            }, unlocked: true);

            // Publish: the message is the URL-encoded JSON of the last segment, or the body of a POST.
            Func<Req, Resp> publish = q =>
            {
                if (q["pub"] != Settings.PublishKey) return InvalidKey("Publish");
                if (q["sub"] != Settings.SubscribeKey) return InvalidKey("Subscribe");
                var text = q.Match.Groups["message"].Success && q.RawGroup("message").Length > 0 ? q["message"] : q.Text;
                JToken message;
                try { message = JToken.Parse(text); }
                catch (JsonException) { throw new HttpError(400, "the message is not JSON"); }
                var tt = s.Hub.Publish(q["channel"], s.EncodeFor(q["channel"], message));
                return Resp.Json("[1,\"Sent\",\"" + tt + "\"]");
            };
            r.On("*", "/pubnub/publish/{pub}/{sub}/{signature}/{channel}/{callback}/{*message}", publish);
            r.On("POST", "/pubnub/publish/{pub}/{sub}/{signature}/{channel}/{callback}", publish);
            r.On("GET", "/pubnub/time/0", q => Resp.Json("[" + s.Hub.Current + "]"));
        }

        private static Resp InvalidKey(string which)
        {
            return Resp.Json(new { status = 400, message = "Invalid " + which + " Key", error = true, service = "Access Manager" }, 400);
        }
    }
}
