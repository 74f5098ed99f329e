/*
 * Accumulates how many seconds a bit-valued sensor stays at 1. Each handle call compares the new
 * reading with the previous one: a change from 0 to 1 stores the current UTC time, and a change
 * from 1 to 0 adds the seconds since then to the sensor's value. Times are taken when handle runs,
 * so the result is only as fine as the call frequency.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using System;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public class StatisticHandlerBitTimer : StatisticHandlerBase
    {
        double LastValue = 0;
        DateTime LastHighValue = DateTime.MinValue;

        public StatisticHandlerBitTimer(HandlerDevice device, SettingPublishStatisticItem statistic, HandlerStatisticSaveItem save) : base(device, statistic, save)
        {
        }

        public override void handle(ModbusData data)
        {
            if (!SensorFunction.sensorCheck(Device, StatisticItem.Sensor, data))
            {
                return;
            }

            double sensorValue = SensorFunction.formatSensor(data, StatisticItem.Sensor);

            // Any other change, such as to 2, only updates LastValue, so a 1 followed by 2 and
            // then 0 adds nothing.
            if (sensorValue != LastValue)
            {
                if (sensorValue == 1 && LastValue == 0)
                {
                    LastHighValue = DateTime.UtcNow;
                }

                if (sensorValue == 0 && LastValue == 1)
                {
                    // E.g. a high first seen 7 seconds before this low adds 7 to the running
                    // total.
                    Values[StatisticItem.Sensor.Name].Value += (DateTime.UtcNow - LastHighValue).TotalSeconds;
                }

                LastValue = sensorValue;
            }
        }

        public override void fillMeasurement(Device device, SensorGroup parent)
        {
            // Measurement is created on demand so the add below never meets a null.
            if (device.Measurement == null)
            {
                device.Measurement = new Measurement();
            }

            var value = Values[StatisticItem.Sensor.Name];

            // The accumulated total is rounded to whole seconds.
            Sensor sensor = new Sensor(value.Name, Math.Round(value.Value, 0), value.TimeStampUtc);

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
