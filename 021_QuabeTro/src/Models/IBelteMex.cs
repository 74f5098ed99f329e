using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Services;

namespace QuabeTro.Models
{
    /// <summary>
    /// A stored device (BelteMex and its BLE, WiFi and simulator forms).
    /// </summary>
    public interface IBelteMex
    {
        bool Connected { get; }
        List<DeviceSpecification> DeviceSpecifications { get; set; }
        List<DeviceParameterOrSubmenu> ParameterVisbilitySettings { get; set; }
        List<DeviceMenuText> Translations { get; set; }
        List<BelteMexError> ErrorLog { get; set; }
        TalnoDex DataStore { get; set; }
        /// <summary>
        /// The service that talks to this device; connecting and checking the PIN both go through
        /// it.
        /// </summary>
        IDeviceService getDeviceService();
        bool IsMaster { get; set; }
        int Rssi { get; set; }
        DateTime CreationDate { get; set; }
        string Title { get; set; }
        /// <summary>
        /// The device's Modbus unit address, one byte.
        /// </summary>
        byte ModbusAddress { get; set; }
        /// <summary>
        /// Secure storage keeps the device's PIN under this ID as a string.
        /// </summary>
        Guid ID { get; set; }
        string SerialNumber { get; set; }
        string PartNumber { get; set; }
        string ProductCode { get; set; }
        string Firmware { get; set; }
        DeviceMenuMainItem DeviceMenu { get; set; }
        ConnectionTechnology ConnectionType { get; set; }
        bool Authenticated { get; set; }
        string[] MetaDataErrorLog { get; set; }
        DranoDor.IoT.Models.ProductVariants.Devices.Device IoTDevice { get; set; }
        int AccessLevel { get; set; }
        string ListStatus { get; set; }
        /// <summary>
        /// Each byte array below is paired with the MetaData string array named after it.
        /// </summary>
        byte[] StatisticFileData { get; set; }
        string[] MetaDataStatisticFile { get; set; }
        byte[] StatisticDeviceData { get; set; }
        string[] MetaDataStatisticDevice { get; set; }
        byte[] ErrorFileData { get; set; }
        string[] MetaDataErrorFile { get; set; }
        byte[] ExtErrorDeviceData { get; set; }
        string[] MetaDataExtErrorDevice { get; set; }
    }
}
