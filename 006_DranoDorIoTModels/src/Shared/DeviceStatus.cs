using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.Shared
{
    /// <summary>
    /// Status of a single device within a message.
    /// </summary>
    public class DeviceStatus
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        [JsonProperty("statusCode")]
        public List<string> StatusCodes { get; set; }
        /// <summary>
        /// Gets or sets the status timestamp.
        /// </summary>
        /// <value>
        /// The status timestamp.
        /// </value>
        [JsonProperty("statusTimestamp")]
        public DateTime? StatusTimestamp { get; set; }
    }
}
