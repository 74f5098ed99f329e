using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.Settings
{
    /// <summary>
    /// These properties carry no JsonProperty attributes, so their JSON names are the lower-case
    /// member names as written.
    /// </summary>
    public class SettingAzure
    {
        /// <summary>
        /// Timeout for send data to IoT hub
        /// Default value is 10s
        /// </summary>
        public uint timeoutIotHub { get; set; } = 10000;

        /// <summary>
        /// URL of IoT hub
        /// </summary>
        public string iotHubUrl { get; set; }

        /// <summary>
        /// Device Id
        /// </summary>
        public string deviceId { get; set; }

        /// <summary>
        /// Device key
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// Device password
        /// </summary>
        public string password { get; set; }

        /// <summary>
        /// Authentication mode
        /// </summary>
        public int authMode { get; set; }

        /// <summary>
        /// Authentication URL
        /// </summary>
        public string authUrl { get; set; }

        /// <summary>
        /// Connection data
        /// </summary>
        public BrateVikConnectionData connectionData { get; set; }
    }
}
