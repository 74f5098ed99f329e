/*
 * Wraps one Notification model for building device notifications, converting them to and from
 * JSON, and reading their type as an enum. The Notification sits behind a lazily created Value.
 * Constructors seed it from a type string, from an enum member's Description text, or from an
 * existing Notification, and setJson replaces it wholesale. The setters write into
 * Value.DeviceNotification, and getNotificationType maps the stored string back by exact
 * comparison with each member's Description text.
 */
using System;

using DranoDor.IoT.Models.Shared;
using DranoDor.IoT.Models.DeviceNotifications;
using DranoDor.IoT.ModelHandlers.Shared;

using Newtonsoft.Json;

namespace DranoDor.IoT.ModelHandlers.DeviceNotifications
{
    /// <summary>
    /// These Description texts are the strings stored in DeviceNotification.Type.
    /// </summary>
    public enum DEVICE_NOTIFICATION_TYPES
    {
        [Description("new_firmware_available")]
        NEW_FIRMWARE_AVAILABLE,
        [Description("new_configuration_available")]
        NEW_CONFIGURATION_AVAILABLE
    }

    public class DeviceNotificationHandler
    {

        private Notification _Value;

        public DeviceNotificationHandler() {}

        public DeviceNotificationHandler(string type)
        {
            this.Value = new Notification(new DeviceNotification(type));
        }

        public DeviceNotificationHandler(DEVICE_NOTIFICATION_TYPES type)
        {
            this.Value = new Notification(new DeviceNotification(EnumHelper.getDescription(type)));
        }

        public DeviceNotificationHandler(Notification notification)
        {
            this.Value = notification;
        }

        /// <summary>
        /// Reading Value never yields null: a null backing field is replaced by a new empty
        /// Notification.
        /// </summary>
        public Notification Value
        {
            get
            {
                if(_Value == null)
                {
                    _Value = new Notification();
                }

                return _Value;
            }
            private set
            {
                _Value = value;
            }
        }

        public string getJson()
        {
            // Null-valued properties are left out of the output.
            return JsonConvert.SerializeObject(this.Value, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public Notification setJson(string value) {
            // Replaces the whole Notification, discarding earlier changes made through the
            // setters.
            this.Value = JsonConvert.DeserializeObject<Notification>(value);
            return this.Value;
        }

        public void setNotificationType(string type) {
            this.Value.DeviceNotification.Type = type;
        }

        public void setNotificationType(DEVICE_NOTIFICATION_TYPES type)
        {
            this.Value.DeviceNotification.Type = EnumHelper.getDescription(type);
        }

        public DEVICE_NOTIFICATION_TYPES getNotificationType()
        {

            // "new_firmware_available" returns NEW_FIRMWARE_AVAILABLE; any other spelling or case
            // reaches the throw below.
            foreach (DEVICE_NOTIFICATION_TYPES type in (DEVICE_NOTIFICATION_TYPES[])Enum.GetValues(typeof(DEVICE_NOTIFICATION_TYPES)))
            {

                if (this.Value.DeviceNotification.Type == EnumHelper.getDescription(type)){
                    return type;
                }
            }

            throw new System.Exception("Unkown notification: " + this.Value.DeviceNotification.Type);
        }

        public void setCommunicationEndPoint(CommunicationEndPoint endPoint)
        {
            this.Value.DeviceNotification.CommunicationEndPoint = endPoint;
        }

        public void setDevice(string device)
        {
            // Ids already present are skipped, so each device id appears once.
            if (!this.Value.DeviceNotification.DeviceIds.Contains(device))
            {
                this.Value.DeviceNotification.DeviceIds.Add(device);
            }
        }
    }
}
