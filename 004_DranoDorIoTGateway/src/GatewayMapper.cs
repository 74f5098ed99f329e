using System.Collections.Generic;
using System.Linq;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;

namespace DranoDor.IoT.Gateway
{
    /// <summary>
    /// The gateway's object maps, written by hand: a device setting becomes a HandlerDevice, its
    /// publish and statistic entries HandlerTelemetry and HandlerStatistic items; any other object
    /// maps to itself.
    /// </summary>
    internal class GatewayMapper
    {
        public T Map<T>(object source)
        {
            if (typeof(T) == typeof(HandlerDevice))
            {
                return (T)(object)toHandlerDevice((SettingPublishDevice)source);
            }
            return (T)source;
        }

        private static HandlerDevice toHandlerDevice(SettingPublishDevice device)
        {
            return new HandlerDevice
            {
                Address = device.Address,
                DeviceId = device.DeviceId,
                Description = device.Description,
                ProductCode = device.ProductCode,
                ProductVariant = device.ProductVariant,
                Requests = device.Requests ?? new List<SettingPublishDeviceRequest>(),
                Publish = (device.Publish ?? new List<SettingPublishDevicePublish>())
                    .Select(p => new HandlerTelemetry { name = p.Name, doPublish = p.DoPublish, publishInterval = p.PublishInterval }).ToList(),
                Statistic = (device.Statistics ?? new List<SettingPublishDevicePublish>())
                    .Select(p => new HandlerStatistic { name = p.Name, doPublish = p.DoPublish, publishInterval = p.PublishInterval }).ToList()
            };
        }
    }
}
