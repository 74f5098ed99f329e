/*
 * Command payload holding a type string, the sending endpoint, target device ids, and optional
 * interval and duration. Each constructor chains to the one with one fewer argument. Members not
 * passed in therefore keep the defaults set by the parameterless constructor.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.DeviceCommands
{
    public class DeviceCommand
    {
        /// <summary>
        /// Creates a fresh endpoint, stamped with the current UTC time by its own constructor, and
        /// an empty id list, so callers can add ids without a null check.
        /// </summary>
        public DeviceCommand()
        {
            CommunicationEndPoint = new CommunicationEndPoint();
            DeviceIds = new List<string>();
        }

        public DeviceCommand(string deviceMessageType)
            : this()
        {
            Type = deviceMessageType;
        }

        public DeviceCommand(string deviceMessageType, CommunicationEndPoint endPoint)
            : this(deviceMessageType)
        {
            CommunicationEndPoint = endPoint;
        }

        public DeviceCommand(string deviceMessageType, CommunicationEndPoint endPoint, List<string> deviceIds)
            : this(deviceMessageType, endPoint)
        {
            DeviceIds = deviceIds;
        }

        [JsonProperty("type")]
        public string Type { set; get; }

        [JsonProperty("communicationEndPoint")]
        public CommunicationEndPoint CommunicationEndPoint { set; get; }

        /// <summary>
        /// Serialized under the singular key "deviceId" even though it holds a list of ids.
        /// </summary>
        [JsonProperty("deviceId")]
        public List<string> DeviceIds { set; get; }

        /// <summary>
        /// Nullable, and no constructor sets interval or duration, so both stay null unless
        /// assigned.
        /// </summary>
        [JsonProperty("interval")]
        public int? Interval { set; get; }

        [JsonProperty("duration")]
        public int? Duration { set; get; }
    }
}
