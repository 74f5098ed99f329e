/*
 * Wraps a DeviceCommand under the "deviceCommand" JSON key; the parameterless constructor supplies
 * an empty DeviceCommand, so a new Command starts with a non-null payload.
 */
using Newtonsoft.Json;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.DeviceCommands
{
    public class Command
    {
        public Command()
        {
            DeviceCommand = new DeviceCommand();
        }

        public Command(DeviceCommand message)
        {
            DeviceCommand = message;
        }

        [JsonProperty("deviceCommand")]
        public DeviceCommand DeviceCommand { get; set; }
    }
}
