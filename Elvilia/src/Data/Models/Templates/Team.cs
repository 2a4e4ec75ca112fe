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
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Team;

            return other != null && other.TeamId == TeamId;
        }

        /// <summary>
        /// The id, so teams that are equal hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return TeamId;
        }
    }
}
