/*
 * A batch of mail merge messages, with the total message count and a status string, as read from
 * JSON.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models.MailMerge
{
    public class NextMessages
    {
        [JsonProperty("messages")]
        public MailMergeMessageMetadata[] Messages { get; set; }

        [JsonProperty("messages_total")]
        public int MessagesTotal { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
