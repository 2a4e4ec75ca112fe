using Newtonsoft.Json;

namespace Elvilia.Data.Models.Templates
{
    public class ReplyRate
    {
        /// <summary>
        /// A null percentage means no rate is known yet, which keeps it distinct from a real 0%.
        /// </summary>
        public ReplyRate()
        {
            PercentRepliedTo = null;
            TotalSent = 0;
        }

        /// <summary>
        /// Gets or sets the integer representation of the percentage 
        /// of times an email sent from the template received a reply
        /// </summary>
        [JsonProperty("percent_replied_to")]
        public int? PercentRepliedTo { get; set; }

        /// <summary>
        /// Gets or sets the total number of emails that have been sent using that template
        /// </summary>
        [JsonProperty("total_sent")]
        public int TotalSent { get; set; }
    }
}
