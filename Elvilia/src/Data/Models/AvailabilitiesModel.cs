/*
 * Maps availability names to entries read from JSON. HasAvailability returns true only when the
 * map exists, contains the name, and that entry is marked available.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class AvailabilitiesModel
    {
        [JsonProperty]
        public Dictionary<string, AvailabilityModel> Availabilities { get; set; }

        public bool HasAvailability(string availabilityName)
        {
            return Availabilities != null && Availabilities.ContainsKey(availabilityName) &&
                Availabilities[availabilityName].Available;
        }
    }
}
