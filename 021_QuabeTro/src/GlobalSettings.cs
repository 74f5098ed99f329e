using System;
using System.Collections.Generic;
using DranoDor.IoT.API.ResponseMessages;
using QuabeTro.Models;
using QuabeTro.Services.Database;
using QuabeTro.ViewModels;
using Splat;
using Xamarin.Forms;

namespace QuabeTro
{
    /// <summary>
    /// The app's settings, one instance for the whole app. App.setAzureEnvironment fills the cloud
    /// settings. The language and the system of units are kept in the application properties
    /// (keys "CurrentLanguage" and "SystemOfUnits", which the start reads back); the device list
    /// sorting and the notification switch are kept on the current user's record.
    /// </summary>
    public sealed class GlobalSettings
    {
        private static readonly Lazy<GlobalSettings> instance = new Lazy<GlobalSettings>(() => new GlobalSettings());

        public static GlobalSettings Instance => instance.Value;

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        private User currentUser;

        private string gatewayId;

        private GlobalSettings()
        {
        }

        public string IotHub { get; set; }
        public string Tenant { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Resource { get; set; }
        public string UserManagementURL { get; set; }
        public string DeviceManagementURL { get; set; }
        public string NotificationHubName { get; set; }
        public string NotificationHubConnectionString { get; set; }
        public string IoTTestDeviceConnectionString { get; set; }
        public string IoTDeviceConnectionString { get; set; }
        /// <summary>
        /// The mobile gateway chosen: the one picked now, else the one stored with the current user.
        /// </summary>
        public string GatewayId
        {
            get => gatewayId ?? CurrentUser?.MobileGateway?.DeviceId;
            set => gatewayId = value;
        }
        public OSAppTheme CurrentTheme { get; set; }
        public AuthResponseMessage AuthResponseMsg { get; set; }
        public bool IsDataBeingTransferred { get; set; }

        /// <summary>
        /// A culture name, "en-US" until another is chosen.
        /// </summary>
        public string CurrentLanguage
        {
            get => Properties.TryGetValue("CurrentLanguage", out var value) && value is string language ? language : "en-US";
            set => Properties["CurrentLanguage"] = value;
        }

        /// <summary>
        /// "IS" or "US", "IS" until another is chosen.
        /// </summary>
        public string MeasurementSystem
        {
            get => Properties.TryGetValue("SystemOfUnits", out var value) && value is string system ? system : "IS";
            set => Properties["SystemOfUnits"] = value;
        }

        /// <summary>
        /// The signed-in user; the local user 0 while nobody is signed in.
        /// </summary>
        public User CurrentUser
        {
            get => currentUser ?? UserDB?.GetUser(0);
            set => currentUser = value;
        }

        public MyDevicesViewModel.MyDevicesListSorting MyDevicesListSorting
        {
            get => CurrentUser?.MyDevicesListSorting ?? default;
            set => ChangeUser(user => user.MyDevicesListSorting = value);
        }

        public bool NotificationsEnabled
        {
            get => CurrentUser?.NotificationsEnabled ?? false;
            set => ChangeUser(user => user.NotificationsEnabled = value);
        }

        private IDictionary<string, object> Properties => Application.Current?.Properties ?? properties;

        private static UserLiteDBService UserDB => Locator.Current.GetService<LiteDBService<User>>() as UserLiteDBService;

        /// <summary>
        /// Writes the change to the stored user and to the signed-in user's object.
        /// </summary>
        private void ChangeUser(Action<User> change)
        {
            var user = CurrentUser;
            if (user == null)
            {
                return;
            }
            UserDB?.Change(user.Id, change);
            if (currentUser != null)
            {
                change(currentUser);
            }
        }
    }
}
