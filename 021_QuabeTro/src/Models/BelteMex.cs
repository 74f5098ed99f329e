using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuabeTro.Services;
using DranoDor.IoT.Models.ProductVariants.Devices;
using NLog;
using Device = DranoDor.IoT.Models.ProductVariants.Devices.Device;
using Plugin.Media.Abstractions;
using DranoDor.DeviceMenu.Models;
using DranoDor.DeviceMenu;
using LiteDB;

namespace QuabeTro.Models
{
    /// <summary>
    /// Base for every stored device. Fields marked BsonIgnore are runtime state, so they come back
    /// with defaults when LiteDB reloads the device.
    /// </summary>
    public abstract class BelteMex : IBelteMex
    {
        private string _imagePathListStatus = "default_list.png";
        private string _deviceType;

        /// <summary>
        /// Worked out live by each subclass from its own connection, so it is never stored.
        /// </summary>
        [BsonIgnore]
        public abstract bool Connected { get; }

        public List<DeviceSpecification> DeviceSpecifications { get; set; } = new List<DeviceSpecification>();
        public List<DeviceParameterOrSubmenu> ParameterVisbilitySettings { get; set; } = new List<DeviceParameterOrSubmenu>();

        private int _AccessLevel;
        private DeviceMenuMainItem _deviceMenu;

        /// <summary>
        /// Menu texts are loaded again for each session rather than stored with the device.
        /// </summary>
        [BsonIgnore]
        public List<DeviceMenuText> Translations { get; set; } = new List<DeviceMenuText>();

        public List<BelteMexError> ErrorLog { get; set; } = new List<BelteMexError>();

        /// <summary>
        /// Runtime values only; a reloaded device starts with an empty store.
        /// </summary>
        [BsonIgnore]
        public TalnoDex DataStore { get; set; } = new TalnoDex();

        public BelteMex()
        {

        }

        /// <summary>
        /// Keeps a caller-given identity, for example one taken from the device's own address,
        /// instead of leaving ID unset.
        /// </summary>
        public BelteMex(DeviceMenuMainItem deviceMenu, Guid guid)
        {
            DeviceMenu = deviceMenu;
            ID = guid;
            CreationDate = DateTime.Now;
        }

        /// <summary>
        /// ID is left as Guid.Empty here, so the subclass or caller has to assign it.
        /// </summary>
        public BelteMex(DeviceMenuMainItem deviceMenu)
        {
            DeviceMenu = deviceMenu;
            CreationDate = DateTime.Now;
        }

        /// <summary>
        /// Get the right instance of the device.
        /// </summary>
        public abstract IDeviceService getDeviceService();
        /// <summary>
        /// Does this device use encryption for communication?
        /// </summary>
        public bool IsEncrypted { get; set; }
        /// <summary>
        /// If it is set to true, that will stop further new master request, if this master is connected to device.
        /// </summary>
        public bool IsMaster { get; set; }
        /// <summary>
        /// Signal strength is only meaningful while scanning, so it is not persisted.
        /// </summary>
        [BsonIgnore]
        public int Rssi { get; set; }
        public DateTime CreationDate { get; set; }
        public string Alias { get; set; }
        public string Title { get; set; }
        public byte ModbusAddress { get; set; }
        public Guid ID { get; set; }
        public string SerialNumber { get; set; }
        public string PartNumber { get; set; }
        /// <summary>
        /// Identifier for device menu XML.
        /// </summary>
        public string ProductCode { get; set; }
        public string Firmware { get; set; }
        public string ProductImage { get; set; }
        /// <summary>
        /// Does device use encryption for communication.
        /// </summary>
        public bool Encryption { get; set; }
        /// <summary>
        /// Reference to STD file with menu description and other parameters.
        /// </summary>
        public DeviceMenuMainItem DeviceMenu { get; set; }
        public ConnectionTechnology ConnectionType { get; set; }
        /// <summary>
        /// Not persisted, so every reloaded device starts unauthenticated and has to log in again.
        /// </summary>
        [BsonIgnore]
        public bool Authenticated { get; set; }

        public string[] MetaDataErrorLog { get; set; }
        /// <summary>
        /// This variable used in device manger to store specific information.
        /// </summary>
        public string Information { get; set; }
        public DranoDor.IoT.Models.ProductVariants.Devices.Device IoTDevice { get; set; }
        /// <summary>
        /// Not persisted; after a reload the level is 0 until it is set again.
        /// </summary>
        [BsonIgnore]
        public int AccessLevel
        {
            get { return _AccessLevel; }
            set { _AccessLevel = value; }
        }

        public string ListStatus { get; set; }

        /// <summary>
        /// Statistic File MonitoringLogFileExcel_ABC1234567_20190202_011308
        /// </summary>
        public byte[] StatisticFileData { get; set; }
        public string[] MetaDataStatisticFile { get; set; }
        /// <summary>
        /// /// Statistic Modbus update MonitoringLogModbusExcel_ABC1234567_20190202_011308
        /// </summary>
        public byte[] StatisticDeviceData { get; set; }
        public string[] MetaDataStatisticDevice { get; set; }

        /// <summary>
        /// Error File from file /// Error Table ErrorTable_SD8F3CXZD20A20C_02.02.2019 11:22:52
        /// </summary>
        public byte[] ErrorFileData { get; set; }
        public string[] MetaDataErrorFile { get; set; }
        /// <summary>
        /// Error Table update from device. /// ExternErrorTable_SD8F3CXZD20A20C_2019017171902/// </summary>
        public byte[] ExtErrorDeviceData { get; set; }
        public string[] MetaDataExtErrorDevice { get; set; }

        /// <summary>
        /// The default has no connection to close and reports success; subclasses that hold one
        /// override this.
        /// </summary>
        public virtual Task<bool> disconnect()
        {
            return Task.FromResult(true);
        }

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    }
}
