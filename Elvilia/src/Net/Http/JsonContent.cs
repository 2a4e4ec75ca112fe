using System.Text;
using System.Net.Http;
using Newtonsoft.Json;

namespace Elvilia.Net.Http
{
    /// <summary>
    /// UTF-8 application/json request content, either from text that already holds JSON or from an
    /// object serialized here.
    /// </summary>
    public class JsonContent : StringContent
    {
        private const string MediaType = "application/json";

        /// <summary>
        /// Sends the JSON text as it is; a null body (a replayed GET) sends empty content.
        /// </summary>
        public JsonContent(string json) : base(json ?? string.Empty, Encoding.UTF8, MediaType)
        {
        }

        public JsonContent(object value) : base(JsonConvert.SerializeObject(value), Encoding.UTF8, MediaType)
        {
        }
    }
}
