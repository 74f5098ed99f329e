/*
 * Name, version, platform and vendor of an application, written under lower-case keys and nested
 * inside Software as "app".
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class App
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("platform")]
        public string Platform { get; set; }
        [JsonProperty("vendor")]
        public string Vendor { get; set; }
    }
}
