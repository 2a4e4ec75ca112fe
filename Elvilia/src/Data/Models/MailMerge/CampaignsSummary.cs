/*
 * JSON models for a mail merge campaign summary: the stages scheduled to send and the recently
 * finished campaigns. Each stage points to its campaign through DripCampaignId. Both date fields
 * are non-nullable DateTime values, so a missing key leaves DateTime.MinValue and a JSON null
 * fails deserialization.
 */
using System;
using Newtonsoft.Json;

namespace Elvilia.Data.Models.MailMerge
{
    public class CampaignsSummary
    {
        [JsonProperty("scheduled_stages")]
        public ScheduledStage[] ScheduledStages { get; set; }
        [JsonProperty("recent_campaigns")]
        public RecentCampaign[] RecentCampaigns { get; set; }
    }

    public class ScheduledStage
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("drip_campaign_id")]
        public int DripCampaignId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Read from the JSON key "stage_number", not "number".
        /// </summary>
        [JsonProperty("stage_number")]
        public int Number { get; set; }
        [JsonProperty("recipient_count")]
        public int RecipientCount { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// The scheduled send time as parsed from JSON.
        /// </summary>
        [JsonProperty("send_at")]
        public DateTime SendAt { get; set; }
    }

    public class RecentCampaign
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("recipient_count")]
        public int RecipientCount { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// The time the campaign was finalized, as parsed from JSON.
        /// </summary>
        [JsonProperty("finalized_at")]
        public DateTime FinalizedAt { get; set; }
    }
}
