/*
 * Identifies the sending device and when the message was sent. Every constructor chains back to
 * the parameterless one, which stamps the current UTC time. Only the three-argument form replaces
 * that with a time the caller passes in.
 */
using Newtonsoft.Json;
using System;

namespace DranoDor.IoT.Models.Shared
{
	public class CommunicationEndPoint
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("sendTimestamp")]
        public DateTime SendTimestamp { get; set; }
        public CommunicationEndPoint()
        {
            // UtcNow gives a DateTime with Kind Utc, so the default timestamp never depends on the
            // local time zone.
            SendTimestamp = DateTime.UtcNow;
        }
        public CommunicationEndPoint(string device)
            : this()
        {
            DeviceId = device;
        }
        public CommunicationEndPoint(string device, DateTime sendTimeUtc)
            : this(device)
        {
            SendTimestamp = sendTimeUtc;
        }

	}


}
