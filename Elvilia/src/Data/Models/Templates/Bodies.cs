using Newtonsoft.Json;

namespace Elvilia.Data.Models.Templates
{
    /// <summary>
    /// The three bodies are independent strings, and any of them may be null.
    /// </summary>
    public class Bodies
    {
        /// <summary>
        /// Gets or sets the HTML version of the template body.
        /// </summary>
        [JsonProperty("html")]
        public string Html { get; set; }

        /// <summary>
        /// Gets or sets the text version of the template body.
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the HTML version of the template body without text wraps.
        /// </summary>
        [JsonProperty("unsafe_html")]
        public string UnsafeHtml { get; set; }
    }
}
