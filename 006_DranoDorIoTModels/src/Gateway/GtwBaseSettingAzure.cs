using Newtonsoft.Json;
using DranoDor.IoT.Models.Settings;

namespace DranoDor.IoT.Models.Gateway
{
    /// <summary>
    /// The gateway's Azure setting: SettingAzure under the names the gateway and the app use.
    /// </summary>
    public class GtwBaseSettingAzure : SettingAzure
    {
        /// <summary>
        /// USER signs in at AuthUrl with device id and password to fetch the connection data;
        /// NORMAL uses IotHubUrl and Key.
        /// </summary>
        public enum AUTH_MODE
        {
            NORMAL = 0,
            USER = 1
        }

        [JsonIgnore]
        public uint TimeoutIotHub { get => timeoutIotHub; set => timeoutIotHub = value; }

        [JsonIgnore]
        public string IotHubUrl { get => iotHubUrl; set => iotHubUrl = value; }

        [JsonIgnore]
        public string DeviceId { get => deviceId; set => deviceId = value; }

        [JsonIgnore]
        public string Key { get => key; set => key = value; }

        [JsonIgnore]
        public string Password { get => password; set => password = value; }

        [JsonIgnore]
        public AUTH_MODE AuthMode { get => (AUTH_MODE)authMode; set => authMode = (int)value; }

        [JsonIgnore]
        public string AuthUrl { get => authUrl; set => authUrl = value; }
    }
}
