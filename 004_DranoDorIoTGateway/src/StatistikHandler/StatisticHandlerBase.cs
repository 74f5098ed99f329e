/*
 * Shared base for statistic handlers that accumulate values over repeated Modbus reads. The
 * constructor registers a value for each sensor, reference-sensor and category name, then restores
 * earlier totals from saved items with the same statistic name. Subclasses implement handle to
 * update Values on each read and fillMeasurement to publish them, and can use Period for elapsed
 * time and handleCategories for binning into ranges.
 */
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.IoT.Gateway.StatistikHandler
{
    public abstract class StatisticHandlerBase
    {
        public abstract void handle(ModbusData data);
        public abstract void fillMeasurement(Device device, SensorGroup parent);

        internal HandlerDevice Device { get; set; }
        internal SettingPublishStatisticItem StatisticItem { get; set; }

        public DateTime TimeStampUtc_LastUpdate { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Reading Period has a side effect: it returns the seconds since the last update and
        /// restarts the clock, e.g. a read 10 s after the last one returns 10 and an immediate
        /// second read returns about 0.
        /// </summary>
        internal double Period
        {
            get
            {
                double result = (DateTime.UtcNow - TimeStampUtc_LastUpdate).TotalSeconds;
                TimeStampUtc_LastUpdate = DateTime.UtcNow;
                return result;
            }
        }

        /// <summary>
        /// A device status change restarts the clock, so the next Period counts only time after the
        /// change.
        /// </summary>
        private void Device_DeviceStatusChanged(HandlerDevice sender, string deviceStatus)
        {
            TimeStampUtc_LastUpdate = DateTime.UtcNow;
        }

        public Dictionary<string, HandlerSensorValue> Values = new Dictionary<string, HandlerSensorValue>();

        public StatisticHandlerBase(HandlerDevice device, SettingPublishStatisticItem statistic, HandlerStatisticSaveItem save)
        {
            Device = device;
            Device.DeviceStatusChanged += Device_DeviceStatusChanged;
            StatisticItem = statistic;

            if (StatisticItem.Sensor == null)
            {
                throw new Exception("StatistikHandlerTimerAbsolute sensor equal null");
            }

            if (StatisticItem.Sensor != null)
            {
                Values.Add(StatisticItem.Sensor.Name, new HandlerSensorValue(StatisticItem.Sensor.Name));
            }

            if (StatisticItem.ReferenceSensor != null)
            {
                Values.Add(StatisticItem.ReferenceSensor.Name, new HandlerSensorValue(StatisticItem.ReferenceSensor.Name));
            }

            if (StatisticItem.Categories != null)
            {
                foreach (var category in StatisticItem.Categories)
                {
                    Values.Add(category.Name, new HandlerSensorValue(category.Name));
                }
            }

            // Only names registered above are restored; saved names absent from Values are
            // ignored, and a later matching saved item overwrites an earlier one.
            if (save != null)
            {
                var items = save.Items.Where(i => i.Name.Equals(StatisticItem.Name));

                foreach (var item in items)
                {
                    foreach (var sensor in item.Sensors)
                    {
                        if (Values.ContainsKey(sensor.Name))
                        {
                            Values[sensor.Name].Value = sensor.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds value to the category whose range holds categoryValue, using three separate checks:
        /// lower-open (no Min, below Max), upper-open (no Max, at or above Min) and bounded [Min,
        /// Max), where a null bound makes that comparison false. With ranges below 10, [10,20) and
        /// 20 and up, a categoryValue of 15 adds only to [10,20) and 25 only to the last;
        /// overlapping ranges can each receive the value.
        /// </summary>
        internal void handleCategories(double categoryValue, double value)
        {
            SettingPublishStatisticCategory category = null;

            category = StatisticItem.Categories.Where(i => i.Min == null && categoryValue < i.Max).FirstOrDefault();

            if (category != null)
            {
                Values[category.Name].Value += value;
            }

            category = StatisticItem.Categories.Where(i => i.Max == null && categoryValue >= i.Min).FirstOrDefault();

            if (category != null)
            {
                Values[category.Name].Value += value;
            }

            category = StatisticItem.Categories.Where(i => categoryValue >= i.Min && categoryValue < i.Max).FirstOrDefault();

            if (category != null)
            {
                Values[category.Name].Value += value;
            }
        }
    }
}
