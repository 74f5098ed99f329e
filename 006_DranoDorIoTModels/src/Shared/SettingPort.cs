using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    /// <summary>
    /// Connection settings for one device port over serial, TCP/IP or Bluetooth LE.
    /// </summary>
    public class SettingPort
    {
        /// <summary>
        /// Describes the Modbus protocol
        /// </summary>
        public enum PROTOCOL
        {
            /// <summary>
            /// Enum values are serialized as their integer numbers by default, so renumbering
            /// changes the JSON.
            /// </summary>
            MODBUS = 0,
        }

        /// <summary>
        /// Describes the transport mode
        /// </summary>
        public enum TRANSPORT_MODE
        {
            /// <summary>
            /// These integers appear in JSON as-is; renumbering would break stored or exchanged
            /// settings.
            /// </summary>
            SERIAL = 0,
            TCP_IP = 1,
            BLE = 2
        };

        /// <summary>
        /// The unique identifier for the port. This property can also be used to show 
        /// which port is being read from when grouping data.
        /// </summary>
        [JsonIgnore]
        public string Identifier
        {
            // The identifier depends on the transport mode, so only that mode's fields need to be
            // set.
            get
            {
                switch (TransportMode)
                {
                    case TRANSPORT_MODE.SERIAL:
                        return PortName;
                    case TRANSPORT_MODE.BLE:
                        return BluetoothAddress;
                    case TRANSPORT_MODE.TCP_IP:
                        return Host + ":" + Port;
                    default:
                        // Reached only for values outside the enum, returning their number as
                        // text.
                        return TransportMode.ToString();

                }
            }
        }

        #region universal parameters
        /// <summary>
        ///Current Modbus protocol as read from the device
        /// </summary>
        [JsonProperty("protocol", Required = Newtonsoft.Json.Required.Always)]
        public PROTOCOL Protocol { get; set; }

        /// <summary>
        /// Current transport mode as read from the device
        /// </summary>
        [JsonProperty("transportMode", Required = Newtonsoft.Json.Required.Always)]
        public TRANSPORT_MODE TransportMode { get; set; }
        #endregion
        /// <summary>
        /// Alias for the port
        /// </summary>
        [JsonProperty("alias")]
        public string Alias { get; set; }

        #region serial parameters
        /// <summary>
        ///Port for serial transport mode
        /// </summary>
        [JsonProperty("portName")]
        public string PortName { get; set; }
        /// <summary>
        ///Baudrate for serial transport mode
        /// </summary>
        [JsonProperty("baudrate")]
        public int Baudrate { get; set; }

        /// <summary>
        ///Parity for serial transport mode
        /// </summary>
        [JsonProperty("parity")]
        public int Parity { get; set; }

        /// <summary>
        ///Stop bits for serial transport mode
        /// </summary>
        [JsonProperty("stopBits")]
        public int StopBits { get; set; }

        /// <summary>
        ///Data bits for serial transport mode
        /// </summary>
        [JsonProperty("dataBits")]
        public int DataBits { get; set; }
        #endregion
        #region shared parameters
        /// <summary>
        /// Timeout for connection (modbus and serial)
        /// </summary>
        [JsonProperty("timeout")]
        public int Timeout { get; set; }

        /// <summary>
        /// Poll interval
        /// </summary>
        [JsonProperty("pollInterval")]
        public int PollInterval { get; set; }
        #endregion

        #region tcp parameters
        /// <summary>
        ///Host for tcp transport mode
        /// </summary>
        [JsonProperty("host")]
        public string Host { get; set; }

        /// <summary>
        /// Port for tcp transport mode
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; }
        #endregion

        #region ble parameters
        /// <summary>
        ///Bluetooth address for bluetooth transport mode
        /// </summary>
        [JsonProperty("bluetoothAddress")]
        public string BluetoothAddress { get; set; }

        #endregion

        #region authentification parameters
        /// <summary>
        /// Serial number of the device that should be connected to.
        /// </summary>
        [JsonProperty("authSerialNumber")]
        public string AuthSerialNumber { get; set; }
        /// <summary>
        /// PIN to authenticate to the device.
        /// </summary>
        [JsonProperty("authPin")]
        public ushort AuthPin { get; set; }
        /// <summary>
        /// The address of the device on the current port.
        /// </summary>
        [JsonProperty("authAddress")]
        public int AuthAddress { get; set; }
        #endregion
    }
}
