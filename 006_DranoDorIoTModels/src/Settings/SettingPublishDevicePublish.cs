/*
 * One publish entry of a device: the name of the value, whether to send it, and the interval
 * between sends.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishDevicePublish
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("doPublish")]
        public bool DoPublish { get; set; }

        [JsonProperty("publishInterval")]
        public int PublishInterval { get; set; }
    }
}
