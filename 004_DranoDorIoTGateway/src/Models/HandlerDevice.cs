using System;
using System.Collections.Generic;
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.IoT.Gateway.StatistikHandler;
using DranoDor.IoT.Models.Settings;
using DranoDor.ModbusBase;
using NLog;

namespace DranoDor.IoT.Gateway.Models
{
    public delegate void DeviceStatusChangedHandler(HandlerDevice sender, string deviceStatus);

    /// <summary>
    /// One device of a port as the gateway runs it: its setting, the worker of its port, the last
    /// value of each sensor and its statistics. The result of each poll sets Error, which decides
    /// whether it is connected and its status.
    /// </summary>
    public class HandlerDevice
    {
        private Errors _error;

        public byte Address { get; set; }
        public string DeviceId { get; set; }
        public string Description { get; set; }
        public string ProductCode { get; set; }
        public string ProductVariant { get; set; }
        public List<SettingPublishDeviceRequest> Requests { get; set; }
        public List<HandlerTelemetry> Publish { get; set; }
        public List<HandlerStatistic> Statistic { get; set; }

        public Logger Logger { get; set; }
        public IModbusWorker MbWorker { get; set; }
        public HandlerStatisticSave StatisticSave { get; set; }
        public Dictionary<SettingPublishSensor, HandlerSensorValue> SensorValues { get; set; } = new Dictionary<SettingPublishSensor, HandlerSensorValue>();
        public Dictionary<SettingPublishStatisticItem, StatisticHandlerBase> StatisticValues { get; set; } = new Dictionary<SettingPublishStatisticItem, StatisticHandlerBase>();
        public StatisticFileHandler StatisticFileHandler { get; set; }
        public DateTime LastAutoSaveStatisticUtc { get; set; }

        /// <summary>
        /// Raised when the status changes, e.g. from OK to ERROR when the device stops answering.
        /// </summary>
        public event DeviceStatusChangedHandler DeviceStatusChanged;

        public string DeviceStatus { get; private set; }
        public bool IsConnteced { get; private set; }

        public Errors Error
        {
            get { return _error; }
            set
            {
                _error = value;
                IsConnteced = value == Errors.OK;
                string status = IsConnteced ? DEVICE_STATUS.OK : DEVICE_STATUS.ERROR;
                if (status != DeviceStatus)
                {
                    DeviceStatus = status;
                    DeviceStatusChanged?.Invoke(this, status);
                }
            }
        }

        public HandlerDevice Clone()
        {
            return (HandlerDevice)MemberwiseClone();
        }

        /// <summary>
        /// The sensor's last value; a sensor not read yet gets 0.
        /// </summary>
        public HandlerSensorValue getSensorValue(SettingPublishSensor sensor)
        {
            lock (SensorValues)
            {
                if (!SensorValues.TryGetValue(sensor, out var value))
                {
                    value = SensorValues[sensor] = new HandlerSensorValue(sensor.Name);
                }
                return value;
            }
        }

        public void setSensorValue(SettingPublishSensor sensor, double value)
        {
            lock (SensorValues)
            {
                SensorValues[sensor] = new HandlerSensorValue(sensor.Name) { Value = value };
            }
        }
    }

    /// <summary>
    /// A telemetry the device publishes: the publish list item of that name, and how often.
    /// </summary>
    public class HandlerTelemetry
    {
        public string name { get; set; }
        public bool doPublish { get; set; }
        public int publishInterval { get; set; }
        public SettingPublishItem publishItem { get; set; }
    }

    /// <summary>
    /// A statistic the device publishes: the statistic list item of that name, and how often.
    /// </summary>
    public class HandlerStatistic
    {
        public string name { get; set; }
        public bool doPublish { get; set; }
        public int publishInterval { get; set; }
        public SettingPublishStatistic statisticItem { get; set; }
    }
}
