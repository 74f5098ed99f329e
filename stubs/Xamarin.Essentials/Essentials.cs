// Stand-in for Xamarin.Essentials: the calls the app makes, working on this machine. Secure storage is a file
// in the app's data folder, permissions are granted, app info comes from the app's assembly, connectivity is up,
// the file system is the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Headless;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => HeadlessPlatform.DataDirectory ?? Path.GetTempPath();
    }

    public static class AppInfo
    {
        static Version Version =>
            (Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()).GetName().Version;

        public static string VersionString => Version.ToString(3);
        public static string BuildString => Version.Build.ToString();
        /// <summary>
        /// Does nothing in this stub; Xamarin.Essentials opens the app's settings page.
        /// </summary>
        public static void ShowSettingsUI() { }
    }

    public static class SecureStorage
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "SecureStorage.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (gate) return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var all = Load();
                bool removed = all.Remove(key);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
                return removed;
            }
        }
    }

    public enum PermissionStatus { Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// Every permission reads and requests as granted without asking; on a phone the user's
            /// choice decides.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => new T().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => new T().RequestAsync();
    }

    public enum NetworkAccess { Internet }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet in this stub; Xamarin.Essentials reports the device's current access.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static Version Version => Environment.OSVersion.Version;
        public static DevicePlatform Platform =>
            Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? DevicePlatform.iOS : DevicePlatform.Android;
    }

    public class Location { }

    public static class Geolocation
    {
        /// <summary>This machine has no position fix: the answer is the one a phone gives without one.</summary>
        public static Task<Location> GetLocationAsync() => Task.FromResult<Location>(null);
    }
}
