/*
 * Reads whether user creation has completed from JSON.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class UserCreationStatusModel
    {
        [JsonProperty("creation_complete")]
        public bool CreationComplete { get; set; } 
    }
}
