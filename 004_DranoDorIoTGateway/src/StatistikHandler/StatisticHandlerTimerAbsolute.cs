/*
 * Keeps the latest formatted reading of one sensor as an absolute value and passes it, together
 * with Period, to the base category handling. Readings rejected by sensorCheck leave all stored
 * values unchanged. fillMeasurement later gathers the optional reference value and each category
 * value into a group named after the statistic item. Every value is rounded to a whole number
 * before the group is attached to the device measurement or to a parent group.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase.Universal;
using System;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public class StatisticHandlerTimerAbsolute : StatisticHandlerBase
    {
        #region public

        public StatisticHandlerTimerAbsolute(HandlerDevice device, SettingPublishStatisticItem statistic, HandlerStatisticSaveItem save)
            : base(device, statistic, save)
        {
        }

        public override void handle(ModbusData data)
        {
            if (SensorFunction.sensorCheck(Device, StatisticItem.Sensor, data) == false) return;

            double value = SensorFunction.formatSensor(data, StatisticItem.Sensor);

            // The value is overwritten rather than accumulated, so this entry holds the most
            // recent accepted reading.
            Values[StatisticItem.Sensor.Name].Value = value;

            handleCategories(value, Period);
        }

        public override void fillMeasurement(Device device, SensorGroup parent)
        {
            if (device.Measurement == null) device.Measurement = new Measurement();
            var items = new SensorGroup(StatisticItem.Name);

            if (StatisticItem.ReferenceSensor != null && Values.ContainsKey(StatisticItem.Name))
            {
                var value = Values[StatisticItem.Name];
                items.Sensors.Add(new Sensor(value.Name, Math.Round(value.Value, 0), value.TimeStampUtc));
            }

            if (StatisticItem.Categories != null)
                foreach (var category in StatisticItem.Categories)
                {
                    var value = Values[category.Name];
                    items.Sensors.Add(new Sensor(value.Name, Math.Round(value.Value, 0), value.TimeStampUtc));
                }

            if (parent == null)
                device.Measurement.SensorGroups.Add(items);
            else
                parent.SensorGroups.Add(items);
        }
        #endregion

    }
}
