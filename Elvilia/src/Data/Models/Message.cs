/*
 * Carries one email message in JSON form: sender, recipient arrays, subject, body, tracking key
 * and flags, template ids, and the mailstore identifiers of the stored copy and its thread.
 */
using Elvilia.Data.Models.Templates;
using Newtonsoft.Json;

namespace Elvilia.Data.Models {
    public class Message
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        /// <summary>
        /// The recipient lists are arrays, and a missing key leaves them null rather than empty.
        /// </summary>
        [JsonProperty("to")]
        public string[] To { get; set; }

        [JsonProperty("cc")]
        public string[] CC { get; set; }

        [JsonProperty("bcc")]
        public string[] BCC { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("track_key")]
        public string TrackKey { get; set; }

        /// <summary>
        /// BoolConverter lets is_sent arrive as a boolean or a string like "true", and writes it
        /// back as a lowercase string.
        /// </summary>
        [JsonProperty("is_sent")]
        [JsonConverter(typeof(BoolConverter))]
        public bool IsSent { get; set; }

        /// <summary>
        /// Uses the same string-tolerant conversion as IsSent.
        /// </summary>
        [JsonConverter(typeof(BoolConverter))]
        [JsonProperty("tracked")]
        public bool IsTracked { get; set; }

        [JsonProperty("flags")]
        [JsonConverter(typeof(FeatureFlagsConverter))]
        public FeatureFlags FeatureFlags { get; set; }

        [JsonProperty("template_ids")]
        public int[] TemplateIds { get; set; }

        [JsonProperty("mailstore_id")]
        public string MailstoreId { get; set; }

        [JsonProperty("mailstore_thread_id")]
        public string MailstoreThreadId { get; set; }

        /// <summary>
        /// Nullable so that a message with no thread position stays null instead of 0.
        /// </summary>
        [JsonProperty("mailstore_thread_level")]
        public int? MailstoreThreadLevel { get; set; }

        [JsonProperty("mailstore_type")]
        public string MailstoreType { get; set; }

        [JsonProperty("normalized_subject")]
        public string NormalizedSubject { get; set; }
    }

}
