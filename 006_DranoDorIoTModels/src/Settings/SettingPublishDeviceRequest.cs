using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishDeviceRequest
    {
        [JsonProperty("functionCode")]
        public int FunctionCode { get; set; }

        /// <summary>
        /// This is for file access as a master, search for file in this mask
        /// </summary>
        [JsonProperty("fileNameFilter")]
        public string FileNameFilter { get; set; }

        /// <summary>
        /// Unlike the sensor's int, this sub function code is a ushort, so it must fit 0 to 65535.
        /// </summary>
        [JsonProperty("subFunctionCode")]
        public ushort SubFunctionCode { get; set; }

        [JsonProperty("address")]
        public byte Address { get; set; }

        [JsonProperty("startAddress")]
        public ushort StartAddress { get; set; }

        /// <summary>
        /// Count is a ushort, so a request covers at most 65535 units from StartAddress.
        /// </summary>
        [JsonProperty("count")]
        public ushort Count { get; set; }
    }
}
