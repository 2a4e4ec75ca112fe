/*
 * A JSON model that ties an event id to an optional who entity and an optional what entity. Both
 * entity kinds share an id, a name and a class, and ToSobject turns them into a dictionary keyed
 * "Id", "Name" and "attributes". The "attributes" entry holds "type" set to the class, and the who
 * variant also adds "Email".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvilia.Data.Models.CalendarSync
{
    public class EventMapModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Ignore leaves the property out when serializing a null value and skips null values when
        /// reading.
        /// </summary>
        [JsonProperty("who", NullValueHandling = NullValueHandling.Ignore)]
        public WhoModel Who { get; set; }

        [JsonProperty("what", NullValueHandling = NullValueHandling.Ignore)]
        public WhatModel What { get; set; }

        public abstract class EntityModel
        {
            [JsonProperty("crm_id")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("crm_class")]
            public string Class { get; set; }

            public virtual IDictionary<string, object> ToSobject()
            {
                // Example: Id "1", Name "N", Class "C" gives { Id: "1", Name: "N", attributes: {
                // type: "C" } }. A null field is still written, as a null value.
                return new Dictionary<string, object>
                       {
                           { "Id", Id },
                           { "Name", Name },
                           {
                               "attributes",
                               new Dictionary<string, object>
                               {
                                   { "type", Class }
                               }
                           }
                       };
            }
        }

        public class WhoModel : EntityModel
        {
            [JsonProperty("email")]
            public string EmailAddress { get; set; }

            public override IDictionary<string, object> ToSobject()
            {
                var sobject = base.ToSobject();
                // The indexer adds the key, or replaces it, on the dictionary built by the base
                // class.
                sobject["Email"] = EmailAddress;
                return sobject;
            }
        }

        /// <summary>
        /// Adds no members; only the declared type differs from the who entity.
        /// </summary>
        public class WhatModel : EntityModel
        {

        }
    }
}
