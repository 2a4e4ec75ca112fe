/*
 * Creates a presentation by POSTing a file URL and its options as JSON inside a task, and returns
 * the raw response without checking its status.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Extensions;

namespace Elvilia.Services
{
    public class PresentationService : ServiceBase
    {
        public static readonly string CreatePresentationUrl = string.Format("{0}/presentations", UrlConfig.PresentationApi);

        public virtual Task<HttpResponseMessage> CreatePresentation(string fileUrl, string fileName, string presentationKey, bool downloadable, bool collectNames)
        {
            return Task<HttpResponseMessage>.Factory.StartNew("create presentation", () =>
            {
                using (var client = CreateAuthorizedClient())
                {
                    // The parameter names differ from the JSON fields: fileName is sent as title,
                    // collectNames as active and downloadable as public. The @ prefix lets the
                    // keyword public serve as a property name.
                    return client.PostAsJsonAsync(CreatePresentationUrl,
                        new
                        {
                            presentation = new
                            {
                                file_url = fileUrl,
                                title = fileName,
                                presentation_key = presentationKey,
                                active = collectNames,
                                @public = downloadable
                            }
                        }).Result;
                }
            });
        }
    }
}
