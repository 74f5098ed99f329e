/*
 * A named node in the publish tree that can hold sensors and further groups to any depth. Both
 * lists start empty, so walking the tree needs no null checks unless the JSON sets them to null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishSensorGroup
    {
        public SettingPublishSensorGroup()
        {
            SensorGroup = new List<SettingPublishSensorGroup>();
            Sensor = new List<SettingPublishSensor>();
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sensorGroup")]
        public List<SettingPublishSensorGroup> SensorGroup { get; set; }

        [JsonProperty("sensor")]
        public List<SettingPublishSensor> Sensor { get; set; }
    }
}
