/*
 * Describes a trial in JSON: its start, days remaining, whether and why it ended, actual and
 * expected end times, and whether it is a retrial.
 */
using System;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class TrialStatusModel
    {
        [JsonProperty("start_at")]
        public DateTime? StartAt { get; set; }

        /// <summary>
        /// Not nullable, so a missing key reads as 0.
        /// </summary>
        [JsonProperty("days_remaining")]
        public int DaysRemaining { get; set; }

        [JsonProperty("ended")]
        public bool Ended { get; set; }

        [JsonProperty("ended_reason")]
        public string EndedReason { get; set; }

        [JsonProperty("actual_end_at")]
        public DateTime? ActualEndAt { get; set; }

        [JsonProperty("expected_end_at")]
        public DateTime? ExpectedEndAt { get; set; }

        [JsonProperty("retrial")]
        public bool Retrial { get; set; }
    }
}
