using System.Collections.Generic;
using System.Reflection;
using DranoDor.IoT.ModelHandlers.DeviceMessages;
using DranoDor.IoT.Models.Settings;
using Microsoft.Azure.Devices.Client;

namespace DranoDor.IoT.Gateway.Models
{
    public enum HANDLER_STATE
    {
        INIT,
        CONNECTING,
        CONNECTED,
        DISCONNECTING,
        DISCONNECTED
    }

    /// <summary>
    /// How the gateway reaches the hub, with the numbers of GtwBaseSettingAzure.AUTH_MODE: Normal
    /// with the hub URL and key, BrateVik with the connection data the cloud service hands out.
    /// </summary>
    public enum AZURE_AUTH_MODE
    {
        Normal = 0,
        BrateVik = 1
    }

    /// <summary>
    /// The status texts a device reports.
    /// </summary>
    public static class DEVICE_STATUS
    {
        public const string OK = "ok";
        public const string ERROR = "error";
    }

    /// <summary>
    /// A message waiting to be sent to the hub.
    /// </summary>
    public class MessageQueueItem
    {
        public List<string> Devices { get; set; }
        public Message Message { get; set; }
        public DEVICE_MESSAGE_TYPES Type { get; set; }
    }

    /// <summary>
    /// Version, title, product and company of the gateway library, as its device info reports them.
    /// </summary>
    public class DllAssemblyInfo
    {
        private static readonly Assembly assembly = typeof(DllAssemblyInfo).Assembly;

        public string AssemblyVersion => assembly.GetName().Version.ToString();
        public string Title => assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
        public string Product => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
        public string Company => assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
    }

    public enum STATISTIC_MODE
    {
        FILE_CSV,
        TimerAndBitCount
    }

    /// <summary>
    /// What a kind of device publishes: its device setting, telemetry and statistics.
    /// </summary>
    public abstract class DeviceTemplate
    {
        public string Name { get; set; }
        public STATISTIC_MODE STATISTIC_MODE { get; set; }

        public abstract SettingPublishDevice DeviceSetting(byte Address, string DeviceId);
        public abstract SettingPublishItem PublishSetting();
        public abstract SettingPublishStatistic StatisticSetting();
    }
}
