/*
 * Describes a user's org unit: its id, name and type, the ConcatIds and ConcatSubunitNames
 * strings, and two parent ids.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.User
{
    public class UserOrgUnit
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("orgUnitType")]
        public string OrgUnitType { get; set; }

        [JsonProperty("concatIds")]
        public string ConcatIds { get; set; }

        [JsonProperty("concatSubunitNames")]
        public string ConcatSubunitNames { get; set; }

        /// <summary>
        /// These are plain ints, so if the JSON omits them both read as 0.
        /// </summary>
        [JsonProperty("parentOrgId")]
        public int ParentOrgId { get; set; }

        [JsonProperty("parentId")]
        public int ParentId { get; set; }
    }
}
