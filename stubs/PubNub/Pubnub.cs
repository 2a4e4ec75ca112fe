// Stand-in for the PubNub C# SDK, which is not served here: subscribes to channels by long-polling
// {Origin}/subscribe/{subscribe_key}/{channel}/0/{timetoken} (answer: [[messages...], "timetoken"]) and
// hands each message to the caller, decrypted with the cipher key when one is set (see PushCipher.cs).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubNubMessaging.Core
{
    public class Pubnub
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string _subscribeKey;
        private readonly string _cipherKey;
        private readonly object _gate = new object();
        private readonly Dictionary<string, CancellationTokenSource> _subscriptions = new Dictionary<string, CancellationTokenSource>();

        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
            // The publish and secret keys only matter for publishing and signing, which this stand-in does not do.
            _subscribeKey = subscribeKey;
            _cipherKey = cipherKey;
            Origin = (sslOn ? "https" : "http") + "://pubsub.pubnub.com";
        }

        /// <summary>Full base URL of the service, e.g. "http://127.0.0.1:5055/pubnub".</summary>
        public string Origin { get; set; }

        /// <summary>Seconds to wait before polling again after a failed subscribe call.</summary>
        public int RetryIntervalSeconds { get; set; } = 3;

        /// <summary>Longest wait for one subscribe answer; the server itself answers well before.</summary>
        public int SubscribeTimeoutSeconds { get; set; } = 310;

        /// <summary>Starts polling the channel in the background (a second call for the same channel replaces
        /// the first). userCallback gets each message as JSON text; connectCallback gets
        /// [1,"Connected","channel"] after the first successful poll and again after each recovery from an
        /// error; errorCallback gets every failure, after which polling resumes after RetryIntervalSeconds.</summary>
        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            if (string.IsNullOrEmpty(channel)) throw new ArgumentException("A channel is required.", "channel");
            if (userCallback == null) throw new ArgumentNullException("userCallback");
            var stop = new CancellationTokenSource();
            lock (_gate)
            {
                if (_subscriptions.TryGetValue(channel, out var previous)) previous.Cancel();
                _subscriptions[channel] = stop;
            }
            Task.Run(() => PollAsync(channel, userCallback, connectCallback, errorCallback, stop.Token));
        }

        /// <summary>Stops polling the channel; disconnectCallback gets [1,"Unsubscribed from channel","channel"].</summary>
        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback,
                                   Action<PubnubClientError> errorCallback)
        {
            CancellationTokenSource stop;
            lock (_gate)
            {
                if (_subscriptions.TryGetValue(channel ?? "", out stop)) _subscriptions.Remove(channel);
            }
            if (stop == null)
            {
                Report(errorCallback, 0, PubnubErrorSeverity.Info, "Not subscribed to " + channel, channel);
                return;
            }
            stop.Cancel();
            Invoke(disconnectCallback, As<T>(new JArray(1, "Unsubscribed from " + channel, channel).ToString(Formatting.None)));
        }

        /// <summary>Stops every subscription and the requests in flight.</summary>
        public void EndPendingRequests()
        {
            lock (_gate)
            {
                foreach (var stop in _subscriptions.Values) stop.Cancel();
                _subscriptions.Clear();
            }
        }

        private async Task PollAsync<T>(string channel, Action<T> userCallback, Action<T> connectCallback,
                                        Action<PubnubClientError> errorCallback, CancellationToken stop)
        {
            var timetoken = "0";
            var connected = false;
            while (!stop.IsCancellationRequested)
            {
                JArray answer;
                try
                {
                    using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(stop))
                    {
                        timeout.CancelAfter(TimeSpan.FromSeconds(SubscribeTimeoutSeconds));
                        var url = string.Format("{0}/subscribe/{1}/{2}/0/{3}", Origin.TrimEnd('/'),
                            Uri.EscapeDataString(_subscribeKey ?? ""), Uri.EscapeDataString(channel), timetoken);
                        using (var response = await Http.GetAsync(url, timeout.Token).ConfigureAwait(false))
                        {
                            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            if (!response.IsSuccessStatusCode)
                            {
                                Report(errorCallback, (int)response.StatusCode, PubnubErrorSeverity.Warn, body, channel, PubnubMessageSource.Server);
                                connected = false;
                                await PauseAsync(stop).ConfigureAwait(false);
                                continue;
                            }
                            answer = JArray.Parse(body);
                        }
                    }
                }
                catch (OperationCanceledException) when (stop.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception e)
                {
                    // No answer (refused, reset, timed out) or an answer that is not the expected array.
                    var unreachable = !(e is JsonException);
                    Report(errorCallback, 0, unreachable ? PubnubErrorSeverity.Critical : PubnubErrorSeverity.Warn,
                           (unreachable ? "Server unreachable: " : "Bad answer: ") + e.GetBaseException().Message, channel);
                    connected = false;
                    await PauseAsync(stop).ConfigureAwait(false);
                    continue;
                }

                if (stop.IsCancellationRequested) break;
                timetoken = (string)answer[1];
                if (!connected)
                {
                    connected = true;
                    Invoke(connectCallback, As<T>(new JArray(1, "Connected", channel).ToString(Formatting.None)));
                }
                foreach (var message in (JArray)answer[0])
                {
                    string json;
                    if (string.IsNullOrEmpty(_cipherKey)) json = message.ToString(Formatting.None);
                    else if (message.Type != JTokenType.String || !PushCipher.TryDecrypt(_cipherKey, (string)message, out json))
                    {
                        Report(errorCallback, 0, PubnubErrorSeverity.Info, "Could not decrypt a message", channel);
                        continue;
                    }
                    Invoke(userCallback, As<T>(json));
                }
            }
        }

        private async Task PauseAsync(CancellationToken stop)
        {
            try { await Task.Delay(TimeSpan.FromSeconds(RetryIntervalSeconds), stop).ConfigureAwait(false); }
            catch (OperationCanceledException) { }
        }

        private static T As<T>(string json)
        {
            return typeof(T) == typeof(string) || typeof(T) == typeof(object) ? (T)(object)json : JsonConvert.DeserializeObject<T>(json);
        }

        private static void Report(Action<PubnubClientError> callback, int status, PubnubErrorSeverity severity, string message,
                                   string channel, PubnubMessageSource source = PubnubMessageSource.Client)
        {
            Invoke(callback, new PubnubClientError { StatusCode = status, Severity = severity, Message = message, MessageSource = source, Channel = channel });
        }

        /// <summary>A callback that throws must not end the polling.</summary>
        private static void Invoke<TArg>(Action<TArg> callback, TArg value)
        {
            if (callback == null) return;
            try { callback(value); }
            catch (Exception) { }
        }
    }
}
