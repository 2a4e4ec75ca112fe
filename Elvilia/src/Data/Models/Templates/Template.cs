using Newtonsoft.Json;

namespace Elvilia.Data.Models.Templates
{
    /// <summary>
    /// The "id" and "template_id" keys both write the same field, so whichever the serializer reads
    /// last wins.
    /// </summary>
    public class Template
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets the integer identifying the unique ID of the template
        /// </summary>
        [JsonProperty("template_id")]
        public int TemplateId
        {
            // Alias of Id, kept so payloads keyed by "template_id" still fill Id.
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Gets the string representation of the template title
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets the string representation of the subject of the email
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// Gets the string representations of the bodies of the email
        /// </summary>
        [JsonProperty("bodies")]
        public Bodies Bodies { get; set; }

        /// <summary>
        /// Gets the object with keys <c>percent_replied_to</c> and <c>total_sent</c>
        /// </summary>
        [JsonProperty("reply_rate")]
        public ReplyRate ReplyRate { get; set; }

        /// <summary>
        /// Gets an object containing the team name and team ID the template belongs to
        /// </summary>
        [JsonProperty("team")]
        public Team Team { get; set; }
    }
}
