/*
 * Builds a devicestatus message with a gateway-level status, status codes and timestamp, plus a
 * list of per-device DeviceStatus entries keyed by DeviceId. The shorter overloads chain to the
 * full ones, passing null codes and DateTime.UtcNow taken at call time. Each per-device call
 * discards any entry for that id and appends a freshly built one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DranoDor.IoT.Models.Shared;
using DranoDor.IoT.Models.DeviceMessages;

namespace DranoDor.IoT.ModelHandlers.DeviceMessages
{
    public class DeviceMessageStatusHandler : DeviceMessageHandler
    {
        
        public DeviceMessageStatusHandler() : base(DEVICE_MESSAGE_TYPES.DEVICESTATUS) { }

        public void setDeviceStatus(string status)
        {
            this.setDeviceStatus(status, null);
        }

        public void setDeviceStatus(string status, List<string> statusCodes) {
           this.setDeviceStatus(status, statusCodes, DateTime.UtcNow);
        }

        /// <summary>
        /// Overwrites all three fields on each call, so passing null codes clears codes set
        /// earlier.
        /// </summary>
        public void setDeviceStatus(string status, List<string> statusCodes, DateTime timeStamp) {

            // Ensures a DeviceMessage exists for the assignments below to write into.
            if (this.Value.DeviceMessage == null)
            {
                this.Value.DeviceMessage = new DeviceMessage();
            }

            this.Value.DeviceMessage.Status = status;
            this.Value.DeviceMessage.StatusCode = statusCodes;
            this.Value.DeviceMessage.StatusTimestamp = timeStamp;
        }

        public void setDeviceStatusDevice(string deviceId, string status)
        {
            this.setDeviceStatusDevice(deviceId, status, null);
        }

        public void setDeviceStatusDevice(string deviceId, string status, List<string> statusCodes)
        {
            this.setDeviceStatusDevice(deviceId, status, statusCodes, DateTime.UtcNow);
        }

        public void setDeviceStatusDevice(string deviceId, string status, List<string> statusCodes, DateTime timeStamp)
        {

            if (this.Value.DeviceMessage == null)
            {
                this.Value.DeviceMessage = new DeviceMessage();
            }

            if (this.Value.DeviceMessage.DeviceStatus == null)
            {
                this.Value.DeviceMessage.DeviceStatus = new List<DeviceStatus>();
            }

            // Only the first entry for this id is removed before the new one is added.
            DeviceStatus currentStatus = (from i in this.Value.DeviceMessage.DeviceStatus where i.DeviceId.Equals(deviceId) select i).FirstOrDefault();

            if(currentStatus != null)
            {
                this.Value.DeviceMessage.DeviceStatus.Remove(currentStatus);
            }

            // A new entry is built instead of updating the old one, so no earlier codes or
            // timestamp carry over.
            DeviceStatus deviceStatus = new DeviceStatus() { 
                DeviceId = deviceId,
                Status = status, 
                StatusCodes = statusCodes, 
                StatusTimestamp = timeStamp
            };

            this.Value.DeviceMessage.DeviceStatus.Add(deviceStatus);
        }
    }
}
