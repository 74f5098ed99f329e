/*
 * Describes one device on a publish port: its address byte, its identity strings, and three lists
 * covering what to publish, which statistics to send and which requests to issue.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishDevice
    {
        public SettingPublishDevice()
        {
            Publish = new List<SettingPublishDevicePublish>();
            Requests = new List<SettingPublishDeviceRequest>();
            // Statistics reuses the publish entry type, so each statistic carries a name, a
            // publish flag and an interval.
            Statistics = new List<SettingPublishDevicePublish>();
        }

        /// <summary>
        /// A byte, so only values from 0 to 255 can be held.
        /// </summary>
        [JsonProperty("address")]
        public byte Address { get; set; }

        /// <summary>
        /// Devie ID of the device without $ which equal register $1
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }
        [JsonProperty("productVariant")]
        public string ProductVariant { get; set; }
        [JsonProperty("publish")]
        public List<SettingPublishDevicePublish> Publish { get; set; }
        [JsonProperty("statistics")]
        public List<SettingPublishDevicePublish> Statistics { get; set; }
        [JsonProperty("requests")]
        public List<SettingPublishDeviceRequest> Requests { get; set; }
    }
}
