/*
 * The JSON result for the next mail merge stage: its stage id, its campaign name and a status
 * string.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models.MailMerge
{
    public class ClaimNextStage
    {
        [JsonProperty("campaign_stage_id")]
        public int CampaignStageId { get; set; }

        [JsonProperty("campaign_name")]
        public string CampaignName { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
