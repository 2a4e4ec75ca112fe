/*
 * Holds the single "available" flag for one named availability entry.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class AvailabilityModel
    {
        [JsonProperty("available")]
        public bool Available { get; set; }
    }
}
