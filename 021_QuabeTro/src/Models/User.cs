/*
 * Stores one app user's settings and caches in LiteDB: email and ID, device list and its sort
 * order, cached notifications, saved parameter settings, language, measurement system, and the
 * linked IoT account and mobile gateway.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using DranoDor.DeviceMenu.Models;
using DranoDor.IoT.API;
using DranoDor.IoT.Models.ProductVariants.Devices;
using DranoDor.IoT.Models.User;
using QuabeTro.ViewModels;
using LiteDB;

namespace QuabeTro.Models {
    public class User {
        public string Email { get; set; }

        /// <summary>
        /// Marks Id as the LiteDB document key with automatic ID generation off, so callers must
        /// set it before inserting.
        /// </summary>
        [BsonId(false)]
        public int Id { get; set; }

        public MyDevicesViewModel.MyDevicesListSorting MyDevicesListSorting { get; set; }

        public List<IBelteMex> Devices { get; set; }

        public List<RemoteNotification> Notifications { get; set; } // Cache for received notifications

        public List<DeviceParameterItem> ParameterSettings { get; set; } // savedSettings for devices 

        /// <summary>
        /// Internal setter: only code in this assembly can change the measurement system or the
        /// preferred language.
        /// </summary>
        public string MeasurementSystem { get; internal set; }

        public string PreferredLanguage { get; internal set; }
        public bool NotificationsEnabled { get; set; }

        public UserDetails IoTuser { get; set; }

        public DranoDor.IoT.Models.ProductVariants.Devices.Device MobileGateway { get; set; }

        public User() {
        }

        public User(UserDetails iotUser)
        {
            this.IoTuser = iotUser;
        }
    }
}
