/*
 * Holds the sensor readings and nested sensor groups of one device. Every constructor first
 * creates both lists empty, then replaces whichever lists were passed. A list that is not given
 * stays empty rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.Shared
{
    public class Measurement
    {
        [JsonProperty("sensor")]
        public List<Sensor> Sensors { get; set; }

        [JsonProperty("sensorGroup")]
        public List<SensorGroup> SensorGroups { get; set; }

        public Measurement()
        {
            Sensors = new List<Sensor>();
            SensorGroups = new List<SensorGroup>();
        }
        /// <summary>
        /// The overloads differ only in list element type, so a bare null argument is ambiguous and
        /// will not compile without a cast.
        /// </summary>
        public Measurement(List<Sensor> sens)
            : this()
        {
            Sensors = sens;
        }
        public Measurement(List<SensorGroup> group)
            : this()
        {
            SensorGroups = group;
        }
        public Measurement(List<Sensor> sens, List<SensorGroup> group)
            : this()
        {
            Sensors = sens;
            SensorGroups = group;
        }


    }
}
