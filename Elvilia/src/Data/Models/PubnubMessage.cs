/*
 * Reads the notify field of a JSON push message.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class PubnubMessage
    {
        [JsonProperty("notify")]
        public string Notify { get; set; }
    }
}
