/*
 * JSON models for message activity: a digest with the time of the last event, a cutoff flag and a
 * list of events. Each event records the subject, the recipients, the event name, the time, the
 * location summary, the device platform and the link details.
 */
using System;
using Newtonsoft.Json;

namespace Elvilia.Data.Models
{
    public class MessageEventDigestModel
    {
        [JsonProperty("last_event_at")]
        public DateTime? LastEventAt { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so it binds by its property name; Json.NET matches names
        /// without regard to case when reading.
        /// </summary>
        public MessageEventModel[] Events { get; set; }

        [JsonProperty("is_cutoff")]
        public bool IsCutoff { get; set; }
    }

    public class MessageEventModel
    {
        [JsonProperty("message_subject")]
        public string MessageSubject { get; set; }

        [JsonProperty("message_to")]
        public string[] MessageTo { get; set; }

        /// <summary>
        /// Nullable, so a missing or null value stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("message_recipient_count")]
        public int? MessageRecipientCount { get; set; }

        [JsonProperty("event")]
        public string Event { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("geoloc_summary")]
        public string GeolocSummary { get; set; }

        [JsonProperty("client_device_platform")]
        public string ClientDevicePlatform { get; set; }

        [JsonProperty("destination_url")]
        public string DestinationUrl { get; set; }

        [JsonProperty("link_text")]
        public string LinkText { get; set; }
    }
}
