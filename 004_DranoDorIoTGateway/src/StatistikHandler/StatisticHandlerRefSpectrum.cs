/*
 * Publishes stored values without collecting readings, since handle ignores every ModbusData it
 * receives. fillMeasurement builds one sensor group named after the statistic item. The group
 * holds the reference value when a reference sensor is configured and stored under the item name,
 * then one entry per category, each rounded to a whole number. The group is attached to the device
 * measurement, or to the parent group when one is given.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase.Universal;
using System;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public class StatisticHandlerRefSpectrum : StatisticHandlerBase
    {
        #region public

        public StatisticHandlerRefSpectrum(HandlerDevice device, SettingPublishStatisticItem statistic, HandlerStatisticSaveItem save)
            : base(device, statistic, save)
        {
        }

        public override void handle(ModbusData data)
        {
        }

        public override void fillMeasurement(Device device, SensorGroup parent)
        {
            if (device.Measurement == null) device.Measurement = new Measurement();
            var items = new SensorGroup(StatisticItem.Name);

            // The reference entry is keyed by the item name rather than a sensor name, and it is
            // left out when no such entry exists.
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
