/*
 * Message model carrying a type string, the sending endpoint and device measurements. It can also
 * hold message-level status, per-device status and info lists, live telemetry options, and
 * hardware and software descriptions. The constructors chain like DeviceCommand's, so only the
 * endpoint and the device list get defaults. Every other reference member starts null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.DeviceMessages
{
	public  class DeviceMessage
    {
        /// <summary>
        /// Builds an endpoint stamped with the current UTC time and an empty device list; the
        /// status, info and hardware/software members are not created here and stay null.
        /// </summary>
        public DeviceMessage()
        {
            CommunicationEndPoint = new CommunicationEndPoint();
            Devices = new List<Device>();
        }
		public DeviceMessage(string deviceMessageType) : this()
        {
            Type = deviceMessageType;
        }
        public DeviceMessage(string deviceMessageType, CommunicationEndPoint endPoint) : this(deviceMessageType)
        {
            CommunicationEndPoint = endPoint;
        }
        /// <summary>
        /// Stores the given list in place of the empty one created by the parameterless
        /// constructor; passing null leaves Devices null.
        /// </summary>
        public DeviceMessage(string deviceMessageType, CommunicationEndPoint endPoint, List<Device> devices)
            : this(deviceMessageType, endPoint)
        {
            Devices = devices;
        }

        /// <summary>
		/// Describes the type of device message
		/// </summary>
        [JsonProperty("type")]
        public string Type { set; get; }
        /// <summary>
        /// Describes the communication endpoint.
        /// </summary>
        [JsonProperty("communicationEndPoint")]
        public CommunicationEndPoint CommunicationEndPoint { set; get; }

        /// <summary>
        /// Device measurement
        /// </summary>
        [JsonProperty("device")]
        public List<Device> Devices { set; get; }
        /// <summary>
        /// No constructor allocates this, so it is null unless a caller or the JSON sets it.
        /// </summary>
        [JsonProperty("liveTelemetryOptions")]
        public LiveTelemetryOptions LiveTelemetryOptions { set; get; }
        /// <summary>
        /// Message-level status that sits beside the per-device entries in DeviceStatus; both use
        /// the keys status, statusCode and statusTimestamp.
        /// </summary>
        [JsonProperty("status")]
        public string Status { set; get; }
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        [JsonProperty("statusCode")]
        public List<string> StatusCode { set; get; }

        /// <summary>
        /// Gets or sets the status timestamp.
        /// </summary>
        /// <value>
        /// The status timestamp.
        /// </value>
        [JsonProperty("statusTimestamp")]
        public System.DateTime? StatusTimestamp { get; set; }
        /// <summary>
        /// One entry per device, each with its own id, status, codes and timestamp.
        /// </summary>
        [JsonProperty("deviceStatus")]
        public List<DeviceStatus> DeviceStatus { set; get; }

        [JsonProperty("deviceInfo")]
        public List<DeviceInfo> DeviceInfos { set; get; }
        [JsonProperty("hardware")]
        public Hardware Hardware { set; get; }
        [JsonProperty("software")]
        public Software Software { set; get; }


    }

}
