/*
 * One statistic: a function name applied to a sensor, optionally with a reference value, a
 * reference sensor and range categories.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishStatisticItem
    {
        public SettingPublishStatisticItem()
        {
            // Only Sensor is created up front. A new item therefore serializes a sensor object
            // with default fields, while ReferenceValue, ReferenceSensor and Categories appear as
            // null.
            Sensor = new SettingPublishSensor();
        }

        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Supported are sum, min, max, runtime, availability, allocation
        /// Until now allocation is defined and calculated in IOTHubClient
        /// </summary>
        [JsonProperty("function")]
        public string Function { get; set; }
        [JsonProperty("referenceValue")]
        public SettingPublishStatisticReferenceValue ReferenceValue { get; set; }
        [JsonProperty("referenceSensor")]
        public SettingPublishSensor ReferenceSensor { get; set; }
        [JsonProperty("sensor")]
        public SettingPublishSensor Sensor { get; set; }
        [JsonProperty("categories")]
        public List<SettingPublishStatisticCategory> Categories { get; set; }
    }
}
