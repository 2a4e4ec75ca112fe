/*
 * Holds whether the Graph API link is active and when it last scanned, as returned in JSON.
 */
using System;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class GraphApiStatusModel
    {
        [JsonProperty("active")]
        public bool IsActive { get; set; }

        [JsonProperty("last_scanned_at")]
        public DateTime? LastScannedAt { get; set; }
    }
}
