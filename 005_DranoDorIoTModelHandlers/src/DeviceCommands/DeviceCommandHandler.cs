/*
 * Wraps one Command model so callers can build device commands, convert them to and from JSON, and
 * read their type back as an enum. The Command sits behind a lazily created Value. Constructors
 * seed it from a raw type string, from an enum member translated to its Description text, or from
 * an existing Command, and setJson replaces it wholesale. The setters write into
 * Value.DeviceCommand, and getCommandType maps the stored string back to an enum member by
 * comparing it with each member's Description text.
 */
using System;
using System.Linq;

using DranoDor.IoT.Models.Shared;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.ModelHandlers.Shared;

using Newtonsoft.Json;

namespace DranoDor.IoT.ModelHandlers.DeviceCommands
{
    /// <summary>
    /// The Description texts are the strings stored in DeviceCommand.Type; getCommandType matches
    /// them exactly and case-sensitively.
    /// </summary>
    public enum DEVICE_COMMAND_TYPES
    {
        [Description("request_telemetry")]
        REQUEST_TELEMETRY,
        [Description("request_statistic")]
        REQUEST_STATISTIC,
        [Description("device_restart")]
        DEVICE_RESTART,
    }
    
    public class DeviceCommandHandler
    {

        private Command _Value;

        public DeviceCommandHandler() { }

        public DeviceCommandHandler(string type)
        {
            this.Value = new Command(new DeviceCommand(type));
        }

        public DeviceCommandHandler(DEVICE_COMMAND_TYPES type)
        {
            this.Value = new Command(new DeviceCommand(EnumHelper.getDescription(type)));
        }

        public DeviceCommandHandler(Command command)
        {
            this.Value = command;
        }

        /// <summary>
        /// Reading Value never yields null: if the backing field is null, the getter stores and
        /// returns a new empty Command.
        /// </summary>
        public Command Value
        {
            get
            {
                if(_Value == null)
                {
                    _Value = new Command();
                }

                return _Value;
            }
            private set
            {
                _Value = value;
            }
        }

        public string getJson()
        {
            // Null-valued properties are left out of the output.
            return JsonConvert.SerializeObject(this.Value, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }); 
        }

        public Command setJson(string value) {
            // Replaces the whole Command, so anything set earlier through the setters is
            // discarded.
            this.Value = JsonConvert.DeserializeObject<Command>(value);
            return this.Value;
        }

        public void setCommandType(string type) {
            this.Value.DeviceCommand.Type = type;
        }

        public void setCommandType(DEVICE_COMMAND_TYPES type)
        {
            this.Value.DeviceCommand.Type = EnumHelper.getDescription(type);
        }

        public DEVICE_COMMAND_TYPES getCommandType()
        {

            // For a Type of "device_restart", the loop returns DEVICE_RESTART; "Device_Restart"
            // matches no member and reaches the throw below.
            foreach (DEVICE_COMMAND_TYPES type in (DEVICE_COMMAND_TYPES[])Enum.GetValues(typeof(DEVICE_COMMAND_TYPES)))
            {

                if (this.Value.DeviceCommand.Type == EnumHelper.getDescription(type)){
                    return type;
                }
            }

            throw new System.Exception("Unkown command: " + this.Value.DeviceCommand.Type);
        }

        public void setCommunicationEndPoint(CommunicationEndPoint endPoint)
        {
            this.Value.DeviceCommand.CommunicationEndPoint = endPoint;
        }

        public void setDevice(string device)
        {
            // Skips ids already present, so each id appears once and the first-added order is
            // kept.
            if (!this.Value.DeviceCommand.DeviceIds.Contains(device))
            {
                this.Value.DeviceCommand.DeviceIds.Add(device);
            }
        }
    }
}
