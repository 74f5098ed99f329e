using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    /// <summary>
    /// Top-level publish entry holding sensors directly and in nested groups.
    /// </summary>
    public class SettingPublishItem
    {
        /// <summary>
        /// Name for display and message assignment
        /// Max 8 character!
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Type for user in azure
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("sensorGroup")]
        public List<SettingPublishSensorGroup> SensorGroup { get; set; }

        [JsonProperty("sensor")]
        public List<SettingPublishSensor> Sensor { get; set; }

        /// <summary>
        /// Both lists start empty so groups and sensors can be added without null checks.
        /// </summary>
        public SettingPublishItem()
        {
            SensorGroup = new List<SettingPublishSensorGroup>();
            Sensor = new List<SettingPublishSensor>();
        }
    }
}
