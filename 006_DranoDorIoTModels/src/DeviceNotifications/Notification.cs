using Newtonsoft.Json;

namespace DranoDor.IoT.Models.DeviceNotifications
{
    /// <summary>
    /// JSON envelope that wraps a device notification under the "deviceNotification" key.
    /// </summary>
    public class Notification
    {
        public Notification()
        {
            DeviceNotification = new DeviceNotification();
        }

        public Notification(DeviceNotification notification)
        {
            DeviceNotification = notification;
        }

        [JsonProperty("deviceNotification")]
        public DeviceNotification DeviceNotification { get; set; }
    }
}
