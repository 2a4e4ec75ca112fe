using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Elvilia.Data.Models.Templates
{
    public class Team
    {
        /// <summary>
        /// Gets the name of the team
        /// </summary>
        [JsonProperty("team_name")]
        public string TeamName { get; set; }

        /// <summary>
        /// Gets the ID of the team
        /// </summary>
        [JsonProperty("team_id")]
        public int TeamId { get; set; }

        /// <summary>
        /// Matches on TeamId alone, so two teams with different names but the same id are equal.
        /// This hides object.Equals and does not override it.
        /// </summary>
        public bool Equals(object obj)
        {
            var other = obj as Team;

            return other != null && other.TeamId == TeamId;
        }

        /// <summary>
        /// Hides object.GetHashCode and does not override it.
        /// </summary>
        public int GetHashCode()
        {
            return TeamId;
        }
    }
}
