/*
 * Fetches the grouped message events summary with one blocking GET inside a task, and returns the
 * parsed digest or throws ElviliaHttpException with the status code.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Exceptions;
using Elvilia.Extensions;

namespace Elvilia.Services
{
    public class MessageEventsService : ServiceBase
    {
        private const string MessageEventsPath = "/api/v1/message_events_summary/grouped";

        public virtual Task<MessageEventDigestModel> GetMessageEvents()
        {
            return Task.Factory.StartNew("getting message events",
            () => {
                HttpResponseMessage response;
                // The client is disposed as soon as the response arrives, and its status and body
                // are read afterwards.
                using (var client = CreateAuthorizedClient())
                    response = client.GetAsync(MessageEventsPath).Result;

                if (response.IsSuccessStatusCode)
                    return response.Content.ReadAsAsync<MessageEventDigestModel>().Result;
                throw new ElviliaHttpException("Get message events failed", (int)response.StatusCode);
            });
        }
    }
}
