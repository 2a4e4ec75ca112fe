/*
 * Identifies a recently used template, with an optional library id.
 */
using Newtonsoft.Json;

namespace Elvilia.Data.Models.Templates
{
    public class RecentTemplate
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        /// <summary>
        /// Nullable, since a recent template may carry no library.
        /// </summary>
        [JsonProperty("library_id")]
        public int? LibraryId { get; set; }
        [JsonProperty("template_id")]
        public int TemplateId { get; set; }
    }
}
