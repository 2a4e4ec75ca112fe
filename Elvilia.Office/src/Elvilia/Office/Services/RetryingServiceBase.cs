using System;
using System.Net.Http;
using Newtonsoft.Json;
using Ninject;
using Elvilia.Data;
using Elvilia.Data.Models.Net;
using Elvilia.Net.Http;
using Elvilia.Services;

namespace Elvilia.Office.Services
{
    /// <summary>
    /// Base of the services whose posts must not be lost: a request is sent once right away, and
    /// one that fails is put on the retry queue, which replays it in the background (also after a
    /// restart, since the queue is kept in the local database).
    /// </summary>
    public abstract class RetryingServiceBase : ServiceBase
    {
        private static readonly JsonSerializerSettings SerializerSettings =
            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        [Inject]
        public IRetryJobProcessor RetryJobProcessor { get; set; }

        /// <summary>
        /// JSON without the keys whose value is null, so the server's defaults apply to them.
        /// </summary>
        protected static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }

        /// <summary>
        /// Blocks until the first attempt is answered; a failure is queued, not thrown.
        /// </summary>
        protected void SendOrQueue(RequestData request)
        {
            try
            {
                using (var client = request.Authenticated ? CreateAuthorizedClient() : CreateClient())
                {
                    var message = new HttpRequestMessage(new HttpMethod(request.Method), request.Url)
                    {
                        Content = new JsonContent(request.JsonBody)
                    };
                    var response = client.SendAsync(message).Result;

                    if (response.IsSuccessStatusCode)
                        return;

                    Logger.Warn("{0} {1} returned status {2}; queueing it for retry", request.Method, request.Url, (int)response.StatusCode);
                }
            }
            catch (Exception e)
            {
                Logger.Warn(string.Format("{0} {1} failed; queueing it for retry", request.Method, request.Url), e);
            }

            if (RetryJobProcessor == null || !RetryJobProcessor.AddRequest(new[] { request }))
            {
                Logger.Error("Could not queue {0} {1} for retry; it is lost", request.Method, request.Url);
            }
        }
    }
}
