/*
 * Turns one Modbus file read into statistic sensor values and then into measurement entries. The
 * constructor parses the raw bytes into an operation-data object. It then walks every configured
 * statistic, its groups and nested subgroups, and registers a placeholder value under each sensor,
 * reference-sensor and category name. Where the sensor check passes, handle copies the parsed
 * figures into those placeholders. fillMeasurement is called afterwards for each statistic item to
 * copy the collected values into a Device's measurement, at top level or under a parent group, so
 * Values is the state these steps share.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DranoDor.LorneNix.Standard.OperationData;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public class StatisticFileHandler
    {
        public HandlerDevice Device { get; set; }
        public ModbusData ModbusData { get; set; }
        public clsOperationData operationData { get; set; }
        public Dictionary<string, HandlerSensorValue> Values = new Dictionary<string, HandlerSensorValue>();


        public StatisticFileHandler(HandlerDevice device, ModbusData data)
        {
            operationData = new clsOperationData();
            List<string> errors = new List<string>();

            bool errorResponse = false;
            // Null data throws before any property is set, so no handler exists without parsed
            // data.
            if (data != null && !errorResponse)
            {
                List<string> raw = new List<string>();
                operationData.getDataFromBytes(data.Data, ref errorResponse, ref errors, ref raw);
            }
            else
            {
                throw new Exception("Invalid Modbus File Data");
            }


            // Device and ModbusData must be set before the walk below, because
            // responseDataToStatistic passes both to the sensor check.
            Device = device;
            ModbusData = data;

            // Walk order for each statistic: every top-level group's subgroups (recursively), then
            // that group's own items, and last the statistic's ungrouped items.
            foreach (var statistic in device.Statistic)
            {
                foreach (var group in statistic.statisticItem.StatisticGroups)
                {
                    foreach (var subGroup in group.StatisticGroups)
                    {
                        responseDataToStatisticGroup(subGroup);
                    }

                    foreach (var item in group.Statistics)
                    {
                        responseDataToStatistic(item);
                    }
                }

                foreach (var item in statistic.statisticItem.Statistics)
                {
                    responseDataToStatistic(item);
                }
            }
        }

        /// <summary>
        /// Depth-first to any depth: nested subgroups are handled before this group's own items.
        /// </summary>
        private void responseDataToStatisticGroup(SettingPublishStatisticGroup group)
        {
            foreach (var subGroup in group.StatisticGroups)
            {
                responseDataToStatisticGroup(subGroup);
            }

            foreach (var item in group.Statistics)
            {
                responseDataToStatistic(item);
            }
        }

        private void responseDataToStatistic(SettingPublishStatisticItem statisticItem)
        {
            // A statistic without a sensor aborts the whole construction with an exception.
            if (statisticItem.Sensor == null)
            {
                throw new Exception("StatistikHandler sensor equal null");
            }

            if (statisticItem.Sensor != null)
            {
                // Dictionary.Add throws on a duplicate key, so any name repeated across the
                // sensors, reference sensors or categories of all walked items makes the
                // constructor fail.
                Values.Add(statisticItem.Sensor.Name, new HandlerSensorValue(statisticItem.Sensor.Name));
            }

            if (statisticItem.ReferenceSensor != null)
            {
                Values.Add(statisticItem.ReferenceSensor.Name, new HandlerSensorValue(statisticItem.ReferenceSensor.Name));
            }

            if (statisticItem.Categories != null)
            {
                foreach (var category in statisticItem.Categories)
                {
                    Values.Add(category.Name, new HandlerSensorValue(category.Name));
                }
            }

            // Placeholders stay as created unless the sensor check passes for this device and
            // data; only then does handle fill them.
            if (statisticItem.Sensor != null && SensorFunction.sensorCheck(Device, statisticItem.Sensor, ModbusData))
            {
                handle(statisticItem);
            }
        }

        /// <summary>
        /// Builds a sensor group named after the item. The group is attached only in the category
        /// branch and only when it holds at least one sensor; outside that branch the group, with
        /// any reference value in it, is discarded. Assumes device.Measurement is already set.
        /// </summary>
        public void fillMeasurement(IoT.Models.Shared.Device device, IoT.Models.Shared.SensorGroup parent, SettingPublishStatisticItem statisticItem)
        {
            IoT.Models.Shared.SensorGroup group = new IoT.Models.Shared.SensorGroup(statisticItem.Name);

            if (statisticItem.ReferenceValue != null)
            {
                var referenceValue = statisticItem.ReferenceValue;
                var sensor = new Models.HandlerSensorValue(referenceValue.Name);
                // Math.Round with 0 digits rounds halves to even by default, e.g. 2.5 becomes 2
                // and 3.5 becomes 4; the timestamp comes from a newly created HandlerSensorValue.
                group.Sensors.Add(new IoT.Models.Shared.Sensor(referenceValue.Name, Math.Round(referenceValue.Value, 0), sensor.TimeStampUtc));
            }

            if (statisticItem.Categories != null)
            {
                foreach (var category in statisticItem.Categories)
                {
                    if (Values.ContainsKey(category.Name))
                    {
                        HandlerSensorValue value = Values[category.Name];

                        // Categories worth zero are left out, e.g. values 0, 12 and 3 give a group
                        // with two sensors.
                        if (value.Value != 0)
                        {
                            group.Sensors.Add(new IoT.Models.Shared.Sensor(value.Name, Math.Round(value.Value, 0), value.TimeStampUtc));
                        }
                    }
                }

                if (parent == null)
                {
                    if (group.Sensors.Count != 0)
                    {
                        device.Measurement.SensorGroups.Add(group);
                    }
                }
                else
                {
                    if (group.Sensors.Count != 0)
                    {
                        parent.SensorGroups.Add(group);
                    }
                }
            }
            else
            {
                // Looks up by the item's own Name rather than its sensor's name, so a value is
                // added only when that Name is also a registered key.
                if (Values.ContainsKey(statisticItem.Name))
                {
                    HandlerSensorValue value = Values[statisticItem.Name];

                    IoT.Models.Shared.Sensor sensor = new IoT.Models.Shared.Sensor(value.Name, Math.Round(value.Value, 0), value.TimeStampUtc);

                    if (parent == null)
                    {
                        device.Measurement.Sensors.Add(sensor);
                    }
                    else
                    {
                        parent.Sensors.Add(sensor);
                    }
                }
            }


        }

        /// <summary>
        /// Fills Values from the parsed operation data. With categories, the entry whose
        /// IoTSensorName equals the item name is located and each category gets a fresh value from
        /// the matching user-data item; otherwise the single sensor is looked up by its name.
        /// </summary>
        public void handle(SettingPublishStatisticItem statisticItem)
        {
            if (statisticItem.Categories != null && statisticItem?.Categories?.Count != 0)
            {
                clsOperationDataEntry entryGroup = operationData.Entries.Where(x => x.IoTSensorName == statisticItem.Name).FirstOrDefault();

                if (entryGroup == null)
                {
                    return;
                }

                foreach (var statisticCategory in statisticItem.Categories)
                {
                    string categoryName = statisticCategory.Name;
                    HandlerSensorValue value = new HandlerSensorValue(categoryName);

                    var dataEntry = entryGroup.UserData.Where(y => y.IoTSensorName == categoryName).FirstOrDefault();

                    // A missing or zero data item leaves the fresh value as constructed, and it
                    // still replaces the placeholder below.
                    if (dataEntry != null)
                    {

                        if (dataEntry.Value != 0)
                        {
                            value.Value = dataEntry.Value;
                        }
                    }

                    // Indexer assignment replaces the existing placeholder, where Add would throw
                    // on the duplicate key.
                    Values[categoryName] = value;
                }
            }
            else
            {
                string sensorName = statisticItem.Sensor.Name;
                // A file without an UPTIME group, or an UPTIME group without the sensor, falls
                // back to ERROR_COUNT; without either group the value is left unset.
                clsOperationDataEntryItem dataEntry = operationData.Entries.Where(x => x.UserDataGroupType == clsUserDataGroups.USER_DATA_GROUPS.UPTIME).FirstOrDefault()?.UserData.Where(x => x.IoTSensorName == sensorName).FirstOrDefault();

                if (dataEntry == null)
                {
                    dataEntry = operationData.Entries.Where(x => x.UserDataGroupType == clsUserDataGroups.USER_DATA_GROUPS.ERROR_COUNT).FirstOrDefault()?.UserData.Where(x => x.IoTSensorName == sensorName).FirstOrDefault();
                }

                // When neither group holds the sensor, the existing placeholder is kept.
                if (dataEntry != null)
                {
                    HandlerSensorValue value = new HandlerSensorValue(sensorName);
                    value.Value = dataEntry.Value;
                    Values[sensorName] = value;
                }
            }
        }
    }
}
