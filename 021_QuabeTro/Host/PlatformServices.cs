// The app's platform code for this machine: the DependencyService implementations that the Android and iOS heads
// hold for the shared code (folders, language, Bluetooth and settings, keyboard, background polling, push
// registration). No notification hub is reached: the push service keeps its registrations in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using QuabeTro.Services;
using Xamarin.Forms;

namespace QuabeTro.Host
{
    /// <summary>The app's files under the data folder: database, log, parameter, protocol and statistic files.</summary>
    public class HostDirectory : IDirectory
    {
        private readonly string _folder;

        public HostDirectory(string folder) => _folder = folder;

        public string GetLogsDir() => Path.Combine(_folder, "logs", "QuabeTro.log");
        public string GetDatabasePath() => GetDatabasePath("QuabeTro.db");
        public string GetDatabasePath(string name) => Path.Combine(_folder, name);
        public void DeleteFile(string path) => File.Delete(path);
        public string GetParamsDir() => Folder("params");
        public string getProtocolDir() => Folder("protocol");
        public string getStatisticDir() => Folder("statistic");
        public string CreatePathToFile(string dir, string fileName) => Path.Combine(dir, fileName);
        public string GetActualPathFromFile(string path) => path;

        private string Folder(string name) => Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
    }

    /// <summary>Sets the culture of the app's threads.</summary>
    public class HostLocalize : ILocalize
    {
        public void SetLocale(CultureInfo culture)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
        }
    }

    /// <summary>The Bluetooth radio is the BLE stand-in's adapter; there are no system settings to open.</summary>
    public class HostMobileDeviceManager : IMobileDeviceManager
    {
        public void GoToAppSettings() { }
        public void GoToSmartphoneSettings() { }

        public bool EnableBluetooth()
        {
            CrossBleAdapter.Simulated.Status = AdapterStatus.PoweredOn;
            return true;
        }

        public bool IsBluetoothEnabled() => CrossBleAdapter.Current.Status == AdapterStatus.PoweredOn;
        public bool IsAdapterStatusUnauthorized() => false;
    }

    /// <summary>This machine lets the app show notifications.</summary>
    public class HostAppSettingsService : IAppSettingsService
    {
        public bool getApplicationNotificationSettings() => true;
    }

    /// <summary>There is no on-screen keyboard.</summary>
    public class HostKeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard() { }
    }

    /// <summary>Runs the device polling on a worker thread until it is stopped.</summary>
    public class HostBackgroundService : IBackgroundService
    {
        private CancellationTokenSource _cts;

        public void Start(DeviceService deviceService)
        {
            _cts = new CancellationTokenSource();
            deviceService._cts = _cts;
            var token = _cts.Token;
            Task.Run(() => deviceService.BackgroundParameterPollingAsync(token));
        }

        public void Stop() => _cts?.Cancel();
    }

    /// <summary>
    /// Push registration with no notification hub behind it: each registration is kept in memory under a new id,
    /// which the app sends on as its PNS handle.
    /// </summary>
    public class HostPushNotificationService : IPushNotificationService
    {
        /// <summary>The registrations: id -> hub name and connection string.</summary>
        public static Dictionary<string, (string HubName, string ConnectionString)> Registrations { get; } =
            new Dictionary<string, (string, string)>();

        public async Task<bool> RegisterForRemoteNotificationsAsync(string connectionString, string hubName)
        {
            var id = Guid.NewGuid().ToString();
            lock (Registrations)
                Registrations[id] = (hubName, connectionString);
            Application.Current.Properties["PnsRegistrationId"] = id;
            await Application.Current.SavePropertiesAsync();
            return true;
        }

        public async Task<bool> UnregisterRemoteNotificationsAsync(string connectionString, string hubName)
        {
            if (!(Application.Current.Properties.TryGetValue("PnsRegistrationId", out var id) && id is string key))
                return false;
            lock (Registrations)
                Registrations.Remove(key);
            Application.Current.Properties.Remove("PnsRegistrationId");
            await Application.Current.SavePropertiesAsync();
            return true;
        }
    }
}
