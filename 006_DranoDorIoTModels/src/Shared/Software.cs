/*
 * Operating system version, firmware and app details of a device, nested in DeviceMessage under
 * "software".
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Software
    {
        [JsonProperty("operatingSystemVersion")]
        public string OperatingSystemVersion { get; set; }
        [JsonProperty("firmware")]
        public Firmware Firmware { get; set; }
        [JsonProperty("app")]
        public App App { get; set; }
    }
}
