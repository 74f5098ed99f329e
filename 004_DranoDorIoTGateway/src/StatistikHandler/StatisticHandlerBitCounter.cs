/*
 * Counts how often one sensor's reading changes to a value above zero. Each reading that passes
 * sensorCheck is formatted to a number. The count grows only when that number differs from the
 * previous reading and is positive. It is kept in the Values entry keyed by the sensor name and
 * published as a single rounded sensor, at device level or inside the given group.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase.Universal;
using System;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public class StatisticHandlerBitCounter : StatisticHandlerBase
    {
        #region private 

        /// <summary>
        /// Previous formatted reading. It starts at 0, so a first reading of 0 is not a change and
        /// a first positive reading counts once.
        /// </summary>
        private double LastValue;

        #endregion

        #region public

        public StatisticHandlerBitCounter(HandlerDevice device, SettingPublishStatisticItem statistic, HandlerStatisticSaveItem save)
            : base(device, statistic, save)
        {
        }

        public override void handle(ModbusData data)
        {
            if (SensorFunction.sensorCheck(Device, StatisticItem.Sensor, data) == false) return;

            double tempValue = SensorFunction.formatSensor(data, StatisticItem.Sensor);

            // Repeated readings add nothing: 1,1,1 adds one, while 0,1,0,1 adds two because only
            // changes to a positive value increment.
            if (tempValue != LastValue)
            {
                if (tempValue > 0)
                    Values[StatisticItem.Sensor.Name].Value += 1.0;

                LastValue = tempValue;
            }
        }

        public override void fillMeasurement(Device device, SensorGroup parent)
        {
            if (device.Measurement == null) device.Measurement = new Measurement();

            var value = Values[StatisticItem.Sensor.Name];
            // Math.Round defaults to rounding halves to even, so a stored 2.5 is published as 2.
            var sensor = new Sensor(value.Name, Math.Round(value.Value, 0), value.TimeStampUtc);

            if (parent == null)
                device.Measurement.Sensors.Add(sensor);
            else
                parent.Sensors.Add(sensor);
        }
        #endregion
    }
}
