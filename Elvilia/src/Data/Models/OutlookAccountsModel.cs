/*
 * Maps the outlook_accounts JSON object to a string-to-string dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{

    public class OutlookAccountsModel
    {
        [JsonProperty("outlook_accounts")]
        public Dictionary<string, string> Accounts { get; set; } 
    }

}
