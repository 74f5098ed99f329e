using DranoDor.IoT.Models.DeviceCommands;

namespace DranoDor.IoT.Models.DeviceNotifications
{
    /// <summary>
    /// Notification sent to one or more devices by id; it has the layout of a device command.
    /// </summary>
    public class DeviceNotification : DeviceCommand
    {
        public DeviceNotification()
        {
        }

        public DeviceNotification(string deviceNotificationType) : base(deviceNotificationType)
        {
        }
    }
}
