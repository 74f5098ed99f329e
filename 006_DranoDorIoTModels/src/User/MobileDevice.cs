/*
 * Links a user, by id, to a platform name and a notification identifier, as listed in
 * UserDetails.MobileDevices.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.User
{
    public class MobileDevice
    {
        [JsonProperty("userId")]
        public int UserId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("notificationIdentifier")]
        public string NotificationIdentifier { get; set; }
    }
}
