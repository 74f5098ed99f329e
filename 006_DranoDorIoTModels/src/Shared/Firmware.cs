/*
 * Firmware version and install date; the date stays a string and is never parsed.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Firmware
    {
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("installDate")]
        public string InstallDate { get; set; }
    }
}
