using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// Root of a device menu tree. ModbusFunctions and UserDataSet are derived from the parameters
    /// by DeviceMenuFunctions.getDeviceMenu.
    /// </summary>
    public class DeviceMenuMainItem:Base
    {
        /// <summary>
        /// CreationDateUTC is the construction time. When Json.NET loads a menu, a value present in
        /// the JSON replaces it. UserDataSet stays null until the blocks are built.
        /// </summary>
        public DeviceMenuMainItem()
        {
            Menus = new List<DeviceMenuItem>();
            ModbusFunctions = new List<ModbusFunction>();
            MaximumRegisterCount = new Dictionary<REGISTER_TYPE, int>();
            CreationDateUTC = DateTime.UtcNow;
        }

        public DeviceMenuMainItem(System.Guid id)
            :this()
        {
            ID = id;
        }

        public DeviceMenuMainItem(System.Guid id, System.Guid name, string productCode)
            :this(id)
        {
            DeviceName = name;
            DeviceProductCode = productCode;
        }

        public System.Guid ID { get; set; }
        public System.Guid DeviceName { get; set; }
        public string DeviceProductCode { get; set; }
        /// <summary>
        /// The device image as integrated base64 string
        /// </summary>
        public string ProductImage { get; set; }
        /// <summary>
        /// Holds the UTC time stamp when this item was created
        /// </summary>
        public DateTime CreationDateUTC { get; set; }
        /// <summary>
        /// List of all register addresses that need to be read or to write from toolbox
        /// </summary>
        public List<ModbusFunction> ModbusFunctions { get; set; }
        /// <summary>
        /// User defined register area
        /// </summary>
        public List<ModbusFunction> UserDataSet { get; set; }
        /// <summary>
        /// Holds the addresss of a special location where the device product code is located
        /// </summary>
        public DeviceModbusRegisterItem LocationProductCode { get; set; }
        /// <summary>
        /// Holds the addresss of a special location where the access level can be changed
        /// </summary>
        public DeviceModbusRegisterItem LocationAccessLevel { get; set; }
        /// <summary>
        /// Holds the addresss of a special location where to pin for the next access level
        /// </summary>
        public DeviceModbusRegisterItem LocationPinInput { get; set; }
        /// <summary>
        /// Holds the addresss of a special location where the device version is located
        /// </summary>
        public DeviceModbusRegisterItem LocationVersion { get; set; }
        /// <summary>
        /// Holds the addresss of a special location where the last error code is located on the device
        /// </summary>
        public DeviceModbusRegisterItem LocationErrorLog { get; set; }
        /// <summary>
        /// Holds the max register range per function code
        /// </summary>
        public Dictionary<REGISTER_TYPE, int> MaximumRegisterCount { get; set; }

        public List<DeviceMenuItem> Menus { get; set; }

        /// <summary>
        /// Collects DeviceName, the ids of the location registers, and those of every menu.
        /// Register items return no ids, so only DeviceName and the menus add entries. Duplicates
        /// are kept.
        /// </summary>
        public override List<Guid?> getTextIds(bool withDrescription)
        {
            List<Guid?> list = new List<Guid?>();

            list.Add(DeviceName);

            if (LocationProductCode != null)
                list.AddRange(LocationProductCode.getTextIds(withDrescription));

            if (LocationAccessLevel != null)
                list.AddRange(LocationAccessLevel.getTextIds(withDrescription));

            if (LocationPinInput != null)
                list.AddRange(LocationPinInput.getTextIds(withDrescription));

            if (LocationVersion != null)
                list.AddRange(LocationVersion.getTextIds(withDrescription));

            if (LocationErrorLog != null)
                list.AddRange(LocationErrorLog.getTextIds(withDrescription));

            if (Menus != null)
            {
                foreach (DeviceMenuItem item in Menus)
                {
                    list.AddRange(item.getTextIds(withDrescription));
                }
            }

            return list;
        }
    }
}
