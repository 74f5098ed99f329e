/*
 * Builds a deviceinfo message made of gateway hardware and software parts plus a list of
 * DeviceInfo entries keyed by DeviceId. The firmware and app setters first create an empty
 * Software if none exists, so either can be set without the other. setDeviceInfoDevice replaces
 * the entry for an id. getDeviceInfoDevice finds the entry for an id or creates and adds one, so
 * setDeviceInfoFirmwareDevice writes into an existing entry or a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.ModelHandlers.DeviceMessages
{
    public class DeviceMessageInfoHandler : DeviceMessageHandler
    {

        public DeviceMessageInfoHandler() : base(DEVICE_MESSAGE_TYPES.DEVICEINFO) { }

        public void setDeviceInfoGatewayHardware(Hardware hardware)
        {
            this.Value.DeviceMessage.Hardware = hardware;
        }

        public void setDeviceInfoGatewaySoftware(Software software)
        {
            this.Value.DeviceMessage.Software = software;
        }

        public void setDeviceInfoGatewayFirmware(Firmware firmware)
        {

            // Without an existing Software, the Firmware assignment below would have no object to
            // write into; an existing Software keeps its App.
            if(this.Value.DeviceMessage.Software == null)
            {
                this.setDeviceInfoGatewaySoftware(new Software { });
            }

            this.Value.DeviceMessage.Software.Firmware = firmware;
        }

        public void setDeviceInfoGatewayApp(App app)
        {

            if (this.Value.DeviceMessage.Software == null)
            {
                this.setDeviceInfoGatewaySoftware(new Software { });
            }

            this.Value.DeviceMessage.Software.App = app;
        }

        public void setDeviceInfoDevice(DeviceInfo deviceInfo)
        {
            if(this.Value.DeviceMessage.DeviceInfos == null)
            {
                this.Value.DeviceMessage.DeviceInfos = new List<DeviceInfo>();
            }
            
            // Drops every entry with the same DeviceId before adding, so after the call the list
            // holds this entry once and it is last.
            this.Value.DeviceMessage.DeviceInfos.RemoveAll(i => i.DeviceId.Equals(deviceInfo.DeviceId));
                 
            this.Value.DeviceMessage.DeviceInfos.Add(deviceInfo);
        }
        
        public void setDeviceInfoFirmwareDevice(Firmware firmware, string deviceId)
        {
            this.getDeviceInfoDevice(deviceId).Firmware = firmware;
        }

        /// <summary>
        /// Get-or-create: the returned entry is always part of the list, so changes to it show up
        /// in the message.
        /// </summary>
        public DeviceInfo getDeviceInfoDevice(string deviceId)
        {

            if (this.Value.DeviceMessage.DeviceInfos == null){
                this.Value.DeviceMessage.DeviceInfos = new List<DeviceInfo>();
            }

            // Takes the first entry whose DeviceId equals the argument.
            DeviceInfo deviceInfo = (from i in this.Value.DeviceMessage.DeviceInfos where i.DeviceId.Equals(deviceId) select i).FirstOrDefault();

            if(deviceInfo == null)
            {
                deviceInfo = new DeviceInfo { DeviceId = deviceId };
                // Adding the new entry means a second call with the same id returns this same
                // object.
                this.Value.DeviceMessage.DeviceInfos.Add(deviceInfo);
            }

            return deviceInfo;
        }
    }
}
