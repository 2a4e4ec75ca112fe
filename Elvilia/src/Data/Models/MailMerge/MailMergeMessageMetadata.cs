/*
 * One mail merge message as received from JSON, with its tracking key, the CRM and link-tracking
 * switches, the raw flags string, the template ids, the row number and the message itself.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models.MailMerge
{
    public class MailMergeMessageMetadata
    {
        [JsonProperty("track_key")]
        public string TrackKey { get; set; }

        /// <summary>
        /// The JSON keys end with a literal "?", which must match exactly for these three booleans
        /// to bind.
        /// </summary>
        [JsonProperty("send_to_crm?")]
        public bool ShouldSendToCrm { get; set; }

        [JsonProperty("bcc_to_crm?")]
        public bool ShouldBccToCrm { get; set; }

        [JsonProperty("track_links?")]
        public bool ShouldTrackLinks { get; set; }

        [JsonProperty("flags")]
        public string Flags { get; set; }

        [JsonProperty("template_ids")]
        public int[] TemplateIds { get; set; }

        [JsonProperty("row")]
        public int Row { get; set; }

        [JsonProperty("message")]
        public MailMergeMessage Message { get; set; }
    }
}
