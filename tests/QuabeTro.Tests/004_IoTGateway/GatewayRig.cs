using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DranoDor.IoT.Gateway;
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.ModelHandlers.DeviceMessages;
using DranoDor.IoT.Models.DeviceMessages;
using DranoDor.IoT.Models.Gateway;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using FanFirmware;
using IoTHub;
using Newtonsoft.Json;
using NLog;
using QuabeTro.Host;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Tests.IoTAPI;
using Xunit;

namespace QuabeTro.Tests.IoTGateway
{
    /// <summary>
    /// A gateway "gw1" as the app sets it up, registered at the backend stand-in, which points it at
    /// the hub stand-in and hands that its commands, with the simulated fan (unit 1) on its one port:
    /// the app's worker on a WiFi device (product 0100's menu) connected to the fan on TCP, whose
    /// register store the host's background polling fills.
    /// </summary>
    internal sealed class GatewayRig : IAsyncDisposable
    {
        public Cloud Cloud { get; private set; }
        public IoTHubServer Hub { get; } = new IoTHubServer();
        public FanDevice Fan { get; } = new FanDevice(new FanSettings());
        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;
        public BrateVikGateway Gateway { get; private set; }
        private readonly HostBackgroundService polling = new HostBackgroundService();
        public ZAWiFiDevice Device { get; private set; }

        public static async Task<GatewayRig> InitAsync(SettingPublish setting, string password = "secret", HandlerStatisticSave save = null)
        {
            var rig = new GatewayRig();
            rig.Cloud = await Cloud.StartAsync();
            await rig.Hub.StartAsync();
            // The hub is started first, so its port is known before the backend hands it out.
            rig.Cloud.Backend.HubPort = rig.Hub.Port;
            rig.Cloud.Backend.CloudToDevice += rig.Hub.CloudToDevice;
            await DeviceControllerTests.RegisterAsync(rig.Cloud);
            rig.Gateway = new BrateVikGateway(rig.Folder, LogManager.GetLogger("gateway"));
            // The save is written after the gateway is constructed, into its Devices folder.
            // File.WriteAllText does not create that folder. The name must match the device id
            // "fan1" from Setting.
            if (save != null)
            {
                File.WriteAllText(Path.Combine(rig.Folder, "Devices", "fan1.json"), JsonConvert.SerializeObject(save));
            }
            var azure = new GtwBaseSettingAzure { AuthMode = GtwBaseSettingAzure.AUTH_MODE.USER, AuthUrl = rig.Cloud.Backend.Url, DeviceId = "gw1", Password = password };
            // Modbus address 1 matches Address = 1 in Setting. The port is the one the simulated
            // fan listens on.
            var device = rig.Device = new ZAWiFiDevice(new BelteMexLoadMenuManager().GetDeviceMainMenuItem("0100")) { ModbusAddress = 1, IPv4Address = "127.0.0.1", Port = rig.Fan.StartTcp("127.0.0.1") };
            // The device must be connected before background polling starts on its service.
            Assert.True(await device.getDeviceService().ConnectAsync());
            rig.polling.Start(device.DeviceService);
            // Only the first port and its first device get a worker, keyed by the port's
            // Identifier and polling at the first publish interval.
            var workers = new Dictionary<string, IModbusWorker> { [setting.Ports[0].Identifier] = new ModbusWorkerImpl(setting.Ports[0].Devices[0].Publish[0].PublishInterval, device) };
            rig.Gateway.init(setting, azure, workers);
            return rig;
        }

        public static SettingPublishSensor Sensor(string name, ushort register, double divisor = 1, int startBit = 0, int stopBit = 15)
        {
            // Function code 4 reads input registers. Bits 0-15 take the whole register unless the
            // caller narrows them.
            return new SettingPublishSensor { Name = name, FunctionCode = 4, RegisterAddress = register, Divisor = divisor, StartBit = startBit, StopBit = stopBit };
        }

        /// <summary>
        /// Fan "fan1" polled for input registers 10-29, its telemetry (Speed, MainsVoltage) published
        /// every 200 ms and the given statistics, kept in the gateway, every 300 ms.
        /// </summary>
        public static SettingPublish Setting(params SettingPublishStatisticItem[] statistics)
        {
            var device = new SettingPublishDevice { Address = 1, DeviceId = "fan1", ProductVariant = "116144" };
            // Every sensor register used in these tests has to lie in 10-29, or it gets no value.
            device.Requests.Add(new SettingPublishDeviceRequest { Address = 1, FunctionCode = 4, StartAddress = 10, Count = 20 });
            device.Publish.Add(new SettingPublishDevicePublish { Name = "telemetry", DoPublish = true, PublishInterval = 200 });
            device.Statistics.Add(new SettingPublishDevicePublish { Name = "statistic", DoPublish = true, PublishInterval = 300 });
            var port = new SettingPublishPort { TransportMode = SettingPort.TRANSPORT_MODE.TCP_IP, Host = "fan", Port = 502, Devices = { device } };
            var telemetry = new SettingPublishItem { Name = "telemetry", Sensor = { Sensor("Speed", 14), Sensor("MainsVoltage", 21, 1.414) } };
            var statistic = new SettingPublishStatistic { Name = "statistic", Mode = "local" };
            statistic.Statistics.AddRange(statistics);
            return new SettingPublish { Ports = { port }, PublishList = new() { telemetry }, StatisticList = new() { statistic } };
        }

        /// <summary>
        /// The first message of that type from the gateway: its first device.
        /// </summary>
        public Device Next(string type)
        {
            // Messages of other types are passed over. Every body is parsed to read its Type.
            string body = Hub.WaitForEvent("gw1", b => Parse(b).Type == type, TimeSpan.FromSeconds(20));
            Assert.NotNull(body);
            return Parse(body).Devices[0];
        }

        public static DeviceMessage Parse(string body)
        {
            // Used for every message type: the type is read back from the body, whatever the
            // handler was built with.
            return new DeviceMessageHandler(DEVICE_MESSAGE_TYPES.TELEMETRY).setJson(body).DeviceMessage;
        }

        public static Dictionary<string, double> Values(IEnumerable<Sensor> sensors)
        {
            // ToDictionary throws if two sensors share a name.
            return sensors.ToDictionary(s => s.Name, s => s.Value);
        }

        /// <summary>
        /// Teardown runs in reverse of setup. The gateway stops before polling and the device
        /// connection go away, and the folder it writes to is deleted last.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await Gateway.stopAsync();
            polling.Stop();
            await Device.DeviceService.DisconnectDeviceAsync();
            Fan.Stop();
            await Hub.DisposeAsync();
            await Cloud.DisposeAsync();
            Directory.Delete(Folder, true);
        }
    }
}
