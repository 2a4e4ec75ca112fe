using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class SentMailMergeMessageModel
    {
        /// <summary>
        /// Gets or sets the row number of from the mailmerge (Mailmerge row number starts has index zero)
        /// </summary>
        [JsonProperty("row")]
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the campaign stage id the task belongs to.
        /// </summary>
        [JsonProperty("campaign_stage_id")]
        public int CampaignStageId { get; set; }

        /// <summary>
        /// Gets or sets the canonical Message identifier from the mailstore (GMail, Outlook) for the message.
        /// </summary>
        [JsonProperty("mailstore_id")]
        public string MailstoreId { get; set; }

        /// <summary>
        /// Gets or sets the canonical identifier of the thread (if any) that that the message belongs to within the mailstore.
        /// </summary>
        [JsonProperty("mailstore_thread_id")]
        public string MailstoreThreadId { get; set; }

        /// <summary>
        /// Gets or sets the zero based index of the message within its containing thread.
        /// </summary>
        [JsonProperty("mailstore_thread_level")]
        public int? MailstoreThreadLevel { get; set; }

        /// <summary>
        /// Gets or sets the normalized subject for the sent message.
        /// </summary>
        [JsonProperty("normalized_subject")]
        public string NormalizedSubject { get; set; }

        /// <summary>
        /// Gets or sets the failure message if the message failed to send.
        /// </summary>
        [JsonProperty("failure_message")]
        public string FailureMessage { get; set; }

        /// <summary>
        /// Gets or sets the captured SMTP logs if available.
        /// </summary>
        [JsonProperty("smtp_log")]
        public string SmtpLog { get; set; }
    }
}
