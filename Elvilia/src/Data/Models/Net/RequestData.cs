/*
 * Describes one HTTP request to replay: URL, method, a JSON body kept as text, and whether it
 * needs authentication.
 */
using System.Dynamic;
using Newtonsoft.Json;

namespace Elvilia.Data.Models.Net
{
    public class RequestData
    {
        public string Url { get; set; }
        public string JsonBody { get; set; }
        public string Method { get; set; }
        public bool Authenticated { get; set; }

        /// <summary>
        /// Each call parses JsonBody anew into an ExpandoObject whose members can be read
        /// dynamically.
        /// </summary>
        public ExpandoObject GetJsonBody()
        {
            return JsonConvert.DeserializeObject<ExpandoObject>(JsonBody);
        }
    }
}
