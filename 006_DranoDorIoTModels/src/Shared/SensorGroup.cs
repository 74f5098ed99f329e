using Newtonsoft.Json;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.Shared
{
    /// <summary>
	/// A group of sensors
	/// </summary>
	public class SensorGroup
    {
        /// <summary>
        /// Name for the sensor group
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// The collection of sensor in the group
        /// </summary>
        [JsonProperty("sensor")]
        public List<Sensor> Sensors { get; set; }
        /// <summary>
        /// The collection of sub-groups contained within the group
        /// </summary>
        [JsonProperty("sensorGroup", NullValueHandling = NullValueHandling.Include)]
        public List<SensorGroup> SensorGroups { get; set; }


        /// <summary>
        /// Name is empty and both lists are empty, so nested groups serialize as empty arrays.
        /// </summary>
        public SensorGroup()
        {
            Name = "";
            Sensors = new List<Sensor>();
            SensorGroups = new List<SensorGroup>();
        }
        /// <summary>
        /// Later constructors chain here so any list not passed stays an empty list.
        /// </summary>
        public SensorGroup(string groupName) : this()
        {
            Name = groupName;
        }
        public SensorGroup(string groupName, List<Sensor> groupSensors) : this(groupName)
        {
            Sensors = groupSensors;
        }
        /// <summary>
        /// Groups may nest to any depth; nothing here stops a group from containing itself, which
        /// would make serialization recurse.
        /// </summary>
        public SensorGroup(string groupName, List<SensorGroup> groupSubGroups) : this(groupName)
        {
            SensorGroups = groupSubGroups;
        }
        /// <summary>
        /// Passed lists are stored as given, so a null argument leaves that list null; sub-groups
        /// then serialize as explicit JSON null.
        /// </summary>
        public SensorGroup(string groupName, List<Sensor> groupSensors, List<SensorGroup> groupSubGroups) : this(groupName)
        {
            Sensors = groupSensors;
            SensorGroups = groupSubGroups;
        }
    }
}
