/*
 * Envelope that nests a DeviceMessage under "deviceMessage"; the parameterless constructor
 * supplies an empty one, while the other stores the given message as is.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.DeviceMessages
{
	public class Message
    {
        public Message()
        {
            DeviceMessage = new DeviceMessage();
        }
        public Message(DeviceMessage message)
        {
            DeviceMessage = message;
        }
        [JsonProperty("deviceMessage")]
        public DeviceMessage DeviceMessage { set; get; }
    }
}
