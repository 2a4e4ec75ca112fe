/*
 * Maps an email's addresses, subject and HTML body to JSON, with each address field as a string
 * array. MailMergeMessage derives from it without adding members, so it reuses the same mapping.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class MailMessageModel
    {
        [JsonProperty("from")]
        public string[] From { get; set; }

        [JsonProperty("to")]
        public string[] To { get; set; }

        [JsonProperty("cc")]
        public string[] CC { get; set; }

        [JsonProperty("bcc")]
        public string[] BCC { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("html_part_body")]
        public string HtmlBody { get; set; }
    }
}

namespace Elvilia.Data.Models.MailMerge
{
    public class MailMergeMessage : MailMessageModel
    {
        
    }
}
