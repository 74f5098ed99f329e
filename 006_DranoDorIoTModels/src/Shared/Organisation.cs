/*
 * Organization record with a numeric id, name, type, customer number, country and service level,
 * all under lower-case JSON keys.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Organisation
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("organizationType")]
        public string OrganizationType { get; set; }
        [JsonProperty("customerNumber")]
        public string CustomerNumber { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("serviceLevel")]
        public string ServiceLevel { get; set; }
    }
}
