/*
 * A single named reading with a double value and optional timestamp.
 */
using Newtonsoft.Json;
using System;

namespace DranoDor.IoT.Models.Shared
{
	public class Sensor
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public double Value { get; set; }
        [JsonProperty("sensorTimestamp")]
        public DateTime? SensorTimestamp { get; set; }
        /// <summary>
        /// Sets an empty name, a zero value and a null timestamp. Each other overload chains here
        /// and overrides only what it receives.
        /// </summary>
        public Sensor()
        {
            Name = "";
            Value = 0;
            SensorTimestamp = null;
        }

        public Sensor(string sensorName) : this()
        {
            Name = sensorName;
        }
        public Sensor(string sensorName, double sensorValue) : this(sensorName)
        {
            Value = sensorValue;
        }
        /// <summary>
        /// The timestamp becomes non-null only through this overload or the setter; the parameter
        /// name suggests it should be passed as UTC.
        /// </summary>
        public Sensor(string sensorName, double sensorValue, DateTime sensorTimestampUtc) : this(sensorName, sensorValue)
        {
            SensorTimestamp = sensorTimestampUtc;
        }
    }
}
