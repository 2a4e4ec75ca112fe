/*
 * Fetches the recently used templates as an array inside a task, with one blocking GET to
 * UrlConfig.RecentTemplatesUrl through an authorized client that is disposed after the call.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Elvilia.Exceptions;
using Elvilia.Data.Models.Templates;
using Elvilia.Config;
using Elvilia.Extensions;

namespace Elvilia.Services
{
    public class RecentTemplateService : ServiceBase
    {
        public virtual Task<RecentTemplate[]> GetRecentTemplates()
        {
            return Task.Factory.StartNew("recent templates",
                () =>
                {
                    using (var client = CreateAuthorizedClient())
                    {
                        // The URL comes whole from UrlConfig, so no path or query is added here,
                        // and blocking on .Result holds the task's thread until the response
                        // arrives.
                        var response = client.GetAsync(UrlConfig.RecentTemplatesUrl)
                            .Result;

                        // Any non-success status becomes an ElviliaHttpException carrying the
                        // numeric code, so callers see it as a faulted task.
                        if (response.IsSuccessStatusCode)
                            return response.Content
                                .ReadAsAsync<RecentTemplate[]>()
                                .Result;
                        throw new ElviliaHttpException(
                            "Could not retrieve recent templates",
                            (int)response.StatusCode);
                    }
                });

        }


    }
}
