/*
 * Turns each accepted reading of one sensor into a percentage of the configured reference value.
 * The percentage is stored under the sensor name and handed, together with Period, to the base
 * category handling, so categories see percentages rather than raw readings. fillMeasurement
 * publishes the optional reference value and one entry per category as a group named after the
 * statistic item. Values are rounded to whole numbers and the group goes under the device
 * measurement or a parent group.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase.Universal;
using System;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public class StatisticHandlerTimerPercentage : StatisticHandlerBase
    {
        #region public

        public StatisticHandlerTimerPercentage(HandlerDevice device, SettingPublishStatisticItem statistic, HandlerStatisticSaveItem save)
            : base(device, statistic, save)
        {
        }

        public override void handle(ModbusData data)
        {
            if (SensorFunction.sensorCheck(Device, StatisticItem.Sensor, data) == false) return;

            double value = SensorFunction.formatSensor(data, StatisticItem.Sensor);
            // With a reference of 200, a reading of 50 gives 100/200*50 = 25. A reading above the
            // reference yields more than 100.
            value = (100.0 / StatisticItem.ReferenceValue.Value) * value;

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
