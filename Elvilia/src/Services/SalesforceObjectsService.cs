using System.Net.Http;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Elvilia.Config;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Exceptions;
using Elvilia.Extensions;

namespace Elvilia.Services
{
    /// <summary>
    /// Searches CRM objects by type and text through the objects search endpoint.
    /// </summary>
    public class SalesforceObjectsService : ServiceBase
    {
        private static readonly string SearchUrl =
            UrlConfig.AvalancheApi + "/objects/search";

        public Task<IEnumerable<ExpandoObject>> Search(string objectType, string text)
        {
            // Both checks run before the task starts, so null arguments throw on the caller's
            // thread.
            objectType.ThrowArgumentNullIfNull("objectType");
            text.ThrowArgumentNullIfNull("text");

            // The task description includes the raw search text.
            var message = string.Format("salesforce object search, objectType={0}, text={1}", objectType, text);

            return Task.Factory.StartNew(message,
                () => {
                    using (var client = CreateAuthorizedClient())
                    {
                        var uri = new System.Uri(SearchUrl);

                        // Both values go in as query parameters, object_type and text, added to
                        // the absolute search URL.
                        uri = uri.ExtendQuery(new Dictionary<string, string> { { "object_type", objectType }, { "text", text } });

                        var response = client.GetAsync(uri).Result;
                        if (response.IsSuccessStatusCode)
                            return response.Content.ReadAsAsync<List<ExpandoObject>>().Result.AsEnumerable();
                        throw new ElviliaHttpException("Get search failed", (int)response.StatusCode);
                    }
                });
        }

        /// <summary>
        /// Same as Search(), but makes a seperate API request for each of the object types, and
        /// returns an array of Tasks in the order that the requests were made.
        /// This is intended to be nicer than making one HTTP request serially for each 
        /// object type that we need to search, but is still backwards compatable with
        /// older Avalanche versions that don't support multiple object types.
        /// </summary>
        /// <param name="objectTypes">Object types to search</param>
        /// <param name="text">Text to search for</param>
        /// <returns>An array of tasks, each corresponding with an object type</returns>
        public Task<IEnumerable<ExpandoObject>>[] Search(IEnumerable<string> objectTypes, string text)
        {
            // Each element is not checked here; a null object type throws from the single-type
            // Search while the array is built.
            objectTypes.ThrowArgumentNullIfNull("objectTypes");
            text.ThrowArgumentNullIfNull("text");

            // ToArray forces every request to start now, and the array order matches objectTypes.
            // An empty input gives an empty array.
            return objectTypes.Select(objectType => Search(objectType, text)).ToArray();
        }
    }
}
