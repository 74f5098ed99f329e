/*
 * Describes a device reached over WiFi by IPv4 address and port. Connection state and
 * communication go through a WiFiDeviceService that is created on first use and then reused.
 */
using System;
using System.Runtime.Serialization;
using DranoDor.DeviceMenu;
using DranoDor.DeviceMenu.Models;
using System.Collections.Concurrent;
using QuabeTro.Services;
using LiteDB;

namespace QuabeTro.Models
{
    [DataContract]
    public class ZAWiFiDevice : BelteMex
    {
        public BlockingCollection<byte> ReceivedData { get; set; }
      
        public string IPv4Address { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Reading Connected blocks until the service's IsConnected task completes, and creates the
        /// service if none exists yet.
        /// </summary>
        public override bool Connected { get { return getDeviceService().IsConnected().Result; } }

        [BsonIgnore]
        public WiFiDeviceService DeviceService { get; private set; }

        public ZAWiFiDevice()
        {

        }

        public ZAWiFiDevice(DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            this.ID = Guid.NewGuid();
            ConnectionType = ConnectionTechnology.WiFi;
        }
        /// <summary>
        /// Uses the passed Guid as the device ID instead of generating a new one.
        /// </summary>
        public ZAWiFiDevice(Guid macAdress, DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            this.ID = macAdress;
            ModbusAddress = 1; //depends on connected device
            ConnectionType = ConnectionTechnology.WiFi;
        }
        
        public override IDeviceService getDeviceService()
        {      
            if (this.DeviceService == null)
            {
                this.DeviceService = new WiFiDeviceService(this);
            }

            return this.DeviceService;
        }

        public Guid GetGuid()
        {
            return ID;
        }

        /// <summary>
        /// Sets only the in-memory flag, since Authenticated is marked BsonIgnore and so is not
        /// stored by LiteDB.
        /// </summary>
        public void setAuthenticated(bool authenticated)
        {
            Authenticated = authenticated;
        }

    }
}
