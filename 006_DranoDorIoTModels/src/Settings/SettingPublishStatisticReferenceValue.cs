/*
 * A named reference value with a unit and a range. Unlike the nullable bounds in
 * SettingPublishStatisticCategory, a missing min or max here reads as 0.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishStatisticReferenceValue
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public double Value { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("min")]
        public double Min { get; set; }

        [JsonProperty("max")]
        public double Max { get; set; }
    }
}
