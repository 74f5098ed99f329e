/*
 * Identifies a device by id along with its firmware, product code and part number; DeviceMessage
 * carries a list of these under "deviceInfo".
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class DeviceInfo
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("firmware")]
        public Firmware Firmware { get; set; }
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }
    }
}
