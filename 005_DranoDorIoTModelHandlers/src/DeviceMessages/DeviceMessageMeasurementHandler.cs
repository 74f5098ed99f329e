/*
 * Shared base for telemetry and statistic messages, keeping a tree of devices keyed by DeviceId.
 * Each device's Measurement holds Sensors and SensorGroups, and groups can hold further groups.
 * Devices and groups are replaced by id or name. Sensors are replaced by name only when
 * overrideExistsSensor is true; otherwise they are appended even if a sensor with that name
 * exists. getDevice always re-adds the device through setDevice, so looking up a device also moves
 * it to the end of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.ModelHandlers.DeviceMessages
{
    public class DeviceMessageMeasurementHandler : DeviceMessageHandler
    {

        /// <summary>
        /// The subclasses pass a fixed type here, either telemetry or statistic.
        /// </summary>
        public DeviceMessageMeasurementHandler(DEVICE_MESSAGE_TYPES type) : base(type) {}

        public void setDevice(Device device)
        {
            
            // Only the first device with a matching id is removed; the new device is then appended
            // at the end.
            Device sameDevice = (from i in this.Value.DeviceMessage.Devices
                                 where i.DeviceId.Equals(device.DeviceId)
                                 select i).FirstOrDefault();

            if(sameDevice != null) {
                this.Value.DeviceMessage.Devices.Remove(sameDevice);
            }

            this.Value.DeviceMessage.Devices.Add(device);
        }

        /// <summary>
        /// Get-or-create. Because setDevice removes and re-adds, Devices [A, B] becomes [B, A]
        /// after getDevice("A"), and an unknown id is appended.
        /// </summary>
        public Device getDevice(string deviceId)
        {
            
            Device device = (from i in this.Value.DeviceMessage.Devices
                        where i.DeviceId.Equals(deviceId)
                        select i).FirstOrDefault();

            if(device == null)
            {
                device = new Device(deviceId);
            }

            this.setDevice(device);

            return device;
        }

        /// <summary>
        /// Adds a sensor to the device with this id, creating the device if it does not exist.
        /// </summary>
        public void setDeviceSensor(string deviceId, Sensor sensor, bool overrideExistsSensor)
        {

            Device device = this.getDevice(deviceId);

            // Sensor allready set in this message
            if (overrideExistsSensor)
            {
                // With override on, the first sensor with the same Name is removed. With it off,
                // adding "temp" where "temp" exists leaves two "temp" sensors.
                Sensor sameSensor = (from i in device.Measurement.Sensors
                                     where i.Name.Equals(sensor.Name)
                                     select i).FirstOrDefault();

                if (sameSensor != null)
                {
                    device.Measurement.Sensors.Remove(sameSensor);
                }
            }

            // The sensor always lands at the end of the list, including when it replaces an
            // earlier one.
            device.Measurement.Sensors.Add(sensor);
        }

        /// <summary>
        /// Same rule as setDeviceSensor, applied directly to a group the caller already holds, with
        /// no device lookup.
        /// </summary>
        public void setSensorGroupSensor(SensorGroup group, Sensor sensor, bool overrideExistsSensor)
        {

            if (overrideExistsSensor)
            {
                Sensor sameSensor = (from i in @group.Sensors
                                     where i.Name.Equals(sensor.Name)
                                     select i).FirstOrDefault();

                if (sameSensor != null)
                {
                    group.Sensors.Remove(sameSensor);
                }
            }

            group.Sensors.Add(sensor);
        }

        /// <summary>
        /// Replaces the first group with the same Name in the device's top-level groups and appends
        /// the new one at the end.
        /// </summary>
        public void setDeviceSensorGroup(string deviceId, SensorGroup group)
        {

            Device device = this.getDevice(deviceId);

            SensorGroup existsGroup = (from i in device.Measurement.SensorGroups
                                       where i.Name.Equals(@group.Name)
                                       select i).FirstOrDefault();

            if (existsGroup != null)
            {
                device.Measurement.SensorGroups.Remove(existsGroup);
            }

            device.Measurement.SensorGroups.Add(group);
        }

        /// <summary>
        /// Nested form: the replace-by-name rule applies inside parentGroup's own child groups.
        /// </summary>
        public void setDeviceSensorGroup(SensorGroup parentGroup, SensorGroup group)
        { 
            SensorGroup existsGroup = (from i in parentGroup.SensorGroups
                                       where i.Name.Equals(@group.Name)
                                       select i).FirstOrDefault();

            if (existsGroup != null)
            {
                parentGroup.SensorGroups.Remove(existsGroup);
            }

            parentGroup.SensorGroups.Add(group);
        }
    }
}
