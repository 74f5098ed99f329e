/*
 * Device type, hardware version and SIM card, all kept as strings, nested in DeviceMessage under
 * "hardware".
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Hardware
    {
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("simCard")]
        public string SimCard { get; set; }
    }
}
