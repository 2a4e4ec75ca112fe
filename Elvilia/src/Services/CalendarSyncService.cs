/*
 * Wraps the calendar sync event map endpoint in create, update and read calls, all under one
 * relative path that resolves against the client's base address. Each call starts a task that
 * opens an authorized client, sends one request, blocks on .Result for the response and then
 * disposes the client. A non-success status becomes an ElviliaHttpException carrying the numeric
 * code. Create returns only the new id, which callers then pass to update and get.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Threading.Tasks;
using Elvilia.Data.Models.CalendarSync;
using Elvilia.Exceptions;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Net.Http;

namespace Elvilia.Services
{
    public class CalendarSyncService : ServiceBase
    {
        private const string CalendarSyncPath = "/api/v1/crm/salesforce/gcal_event_maps";

        public Task<string> CreateEventMap()
        {
            return Task.Factory.StartNew("create calendar sync event map",
                () =>
                {
                    using (var client = CreateAuthorizedClient())
                    {
                        var postUri = new Uri(CalendarSyncPath, UriKind.Relative);

                        // The POST carries no body, so the server builds the map itself and
                        // reports its id.
                        var response = client.PostAsync(postUri, null).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            dynamic responseBody = response.Content.ReadAsAsync<ExpandoObject>().Result;
                            // Because of `as`, a non-string id such as a JSON number yields null
                            // instead of throwing, while a body with no id member fails at runtime
                            // binding.
                            return responseBody.id as string;
                        }
                        throw new ElviliaHttpException("Post failed", (int)response.StatusCode);
                    }
                });
        }

        public Task UpdateEventMap(EventMapModel eventMap)
        {
            // Both checks run on the calling thread before any task is created, so a missing model
            // or id is reported at the call and not through the task.
            eventMap.ThrowArgumentNullIfNull("eventMap");

            var id = eventMap.Id;
            id.ThrowInvalidOperationIfNull("id");

            var message = string.Format("update calendar sync event map, id={0}", id);

            return Task.Factory.StartNew(message,
                () =>
                {
                    using (var client = CreateAuthorizedClient())
                    {
                        // The id is appended as a path segment, so id "abc" gives
                        // /api/v1/crm/salesforce/gcal_event_maps/abc.
                        var putUri = new Uri(CalendarSyncPath + "/" + id, UriKind.Relative);

                        // The model is sent nested under a gcal_event_map key, the same wrapper
                        // that GetEventMap unpacks.
                        var content = new JsonContent(
                            new Dictionary<string, object> {{"gcal_event_map", eventMap}});

                        var response = client.PutAsync(putUri, content).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            return;
                        }
                        throw new ElviliaHttpException("Put failed", (int)response.StatusCode);
                    }
                });
        }

        public Task<EventMapModel> GetEventMap(string id)
        {
            id.ThrowArgumentNullIfNull("id");

            return Task.Factory.StartNew("get calendar sync event map",
                () =>
                {
                    using (var client = CreateAuthorizedClient())
                    {
                        var getUri = new Uri(CalendarSyncPath + "/" + id, UriKind.Relative);

                        var response = client.GetAsync(getUri).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            dynamic responseBody = response.Content.ReadAsAsync<ExpandoObject>().Result;
                            // The map sits under gcal_event_map in the response, so only that
                            // member is converted to the model.
                            EventMapModel eventMap = new JsonTypeConverter().ConvertTo<EventMapModel>(responseBody.gcal_event_map);
                            return eventMap;
                        }
                        throw new ElviliaHttpException("Get failed", (int)response.StatusCode);
                    }
                });
        }
    }
}
