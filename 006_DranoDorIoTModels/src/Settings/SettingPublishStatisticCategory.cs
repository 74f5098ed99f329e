using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    /// <summary>
    /// One named value range; Min or Max may be null, leaving that side open.
    /// </summary>
    public class SettingPublishStatisticCategory
    {
        public SettingPublishStatisticCategory()
        {

        }

        /// <summary>
        /// Category name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Lower range edge
        /// </summary>
        [JsonProperty("min")]
        public double? Min { get; set; }

        /// <summary>
        /// Upper range edge
        /// </summary>
        [JsonProperty("max")]
        public double? Max { get; set; }
    }
}
