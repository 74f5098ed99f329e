/*
 * Holds a user's contact and preference data as plain strings, shared by UserDetails and
 * ChangeUserProfile. Every field is optional: absent values stay null and are written back as
 * null, since no null handling is set.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.User
{
    public class UserProfile
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("measurementSystem")]
        public string MeasurementSystem { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("preferredLanguage")]
        public string PreferredLanguage { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zip")]
        public string Zip { get; set; }
    }
}
