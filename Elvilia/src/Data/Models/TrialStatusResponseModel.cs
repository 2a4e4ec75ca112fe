/*
 * Wraps the trial status found under the JSON key "trial".
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class TrialStatusResponseModel
    {
        [JsonProperty("trial")]
        public TrialStatusModel TrialStatus { get; set; }
    }
}
