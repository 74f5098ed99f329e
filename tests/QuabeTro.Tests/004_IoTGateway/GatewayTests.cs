using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.API.ResponseMessages;
using DranoDor.IoT.Gateway;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.ModelHandlers.DeviceCommands;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.DeviceNotifications;
using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.Models.MqttBroker;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.MqttBroker;
using DranoDor.IoT.MqttBroker.Enums;
using DranoDor.IoT.MqttBroker.Extensions;
using DranoDor.ModbusBase.Universal;
using IoTHub;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using NLog;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Tests.IoTAPI;
using QuabeTro.Tests.IoTMqttBroker;
using Xunit;

namespace QuabeTro.Tests.IoTGateway
{
    public class GatewayRunTests
    {
        [Fact]
        public async Task GatewayPublishesTheFansRegistersAndResumesSavedStatistics()
        {
            var starts = new SettingPublishStatisticItem { Name = "StartCount", Function = "bitCounter", Sensor = GatewayRig.Sensor("StartCount", 10, stopBit: 0) };
            var temperature = new SettingPublishStatisticItem
            {
                Name = "TemperatureInside", Function = "timerAbsolute", Sensor = GatewayRig.Sensor("TemperatureInside", 23, 10),
                Categories = new() { new SettingPublishStatisticCategory { Name = "TempIn60", Max = 60 }, new SettingPublishStatisticCategory { Name = "TempIn60_", Min = 60 } }
            };
            var saved = new HandlerStatisticSave { Name = "fan1" };
            saved.Statistic.Add(new HandlerStatisticSaveItem { Name = "statistic", Items = { new HandlerStatisticSaveItemStatistic { Name = "StartCount", Sensors = { new HandlerSensorValue("StartCount") { Value = 5 } } } } });
            await using var rig = await GatewayRig.InitAsync(GatewayRig.Setting(starts, temperature), save: saved);
            rig.Fan.Fan.Store.InputRegisters[10] = 1;
            // The device's polling has it in the store that the worker answers from.
            Assert.True(SpinWait.SpinUntil(() => rig.Device.DataStore.InputRegisters.GetValueOrDefault(10) == 1, 10000));

            await rig.Gateway.startAsync();
            var telemetry = GatewayRig.Values(rig.Next("telemetry").Measurement.Sensors);
            Assert.Equal((152.0, 400.0), (telemetry["Speed"], telemetry["MainsVoltage"]));
            var statistic = rig.Next("statistic").Measurement;
            Assert.Equal(6.0, GatewayRig.Values(statistic.Sensors)["StartCount"]);
            Assert.Equal("TemperatureInside", Assert.Single(statistic.SensorGroups).Name);

            await rig.Gateway.stopAsync();
            Assert.Equal(HANDLER_STATE.DISCONNECTED, rig.Gateway.State);
        }

        [Fact]
        public async Task GatewayPublishesAStatisticWithoutGroups()
        {
            var starts = new SettingPublishStatisticItem { Name = "StartCount", Function = "bitCounter", Sensor = GatewayRig.Sensor("StartCount", 10, stopBit: 0) };
            await using var rig = await GatewayRig.InitAsync(GatewayRig.Setting(starts));
            await rig.Gateway.startAsync();
            Assert.Contains("StartCount", GatewayRig.Values(rig.Next("statistic").Measurement.Sensors).Keys);
        }

        [Fact]
        public async Task WrongGatewayPasswordStopsTheStart()
        {
            await using var rig = await GatewayRig.InitAsync(GatewayRig.Setting(), password: "guess");
            await Assert.ThrowsAnyAsync<Exception>(() => rig.Gateway.startAsync());
            Assert.Equal(HANDLER_STATE.DISCONNECTED, rig.Gateway.State);
        }
    }

    public class GatewayCloudToDeviceTests
    {
        [Fact]
        public async Task CloudCommandsAndNotificationsReachTheGateway()
        {
            await using var rig = await GatewayRig.InitAsync(GatewayRig.Setting());
            var restarts = new BlockingCollection<Command>();
            var configurations = new BlockingCollection<Notification>();
            rig.Gateway.GatewayRestartCommand += (sender, command) => restarts.Add(command);
            rig.Gateway.GatewayNewConfiguration += (sender, notification) => configurations.Add(notification);
            await rig.Gateway.startAsync();

            var messages = new DeviceMessagesController(new BaseController(rig.Cloud.Backend.Url + "/devices/", new AuthResponseMessage { access_token = Cloud.Token }));
            Assert.True((await messages.restartDeviceAsync("gw1")).IsSuccessStatusCode);
            Assert.True((await messages.notifyGatewayNewConfigAsync("gw1")).IsSuccessStatusCode);
            Assert.True(restarts.TryTake(out var restart, 10000));
            Assert.Equal("gw1", Assert.Single(restart.DeviceCommand.DeviceIds));
            Assert.True(configurations.TryTake(out var configuration, 10000));
            Assert.Equal("new_configuration_available", configuration.DeviceNotification.Type);

            // Live telemetry for 2 s, every second, ends with a message marked stopped.
            var live = new DeviceCommandHandler(DEVICE_COMMAND_TYPES.REQUEST_TELEMETRY);
            live.setDevice("fan1");
            live.Value.DeviceCommand.Interval = 1;
            live.Value.DeviceCommand.Duration = 2;
            rig.Hub.CloudToDevice("gw1", live.getJson());
            Assert.NotNull(rig.Hub.WaitForEvent("gw1", b => GatewayRig.Parse(b).LiveTelemetryOptions?.Stopped == true, TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public async Task C2DHandlerStopsWhileAReceiveWaits()
        {
            await using var hub = new IoTHubServer();
            await hub.StartAsync();
            using var client = DeviceClient.CreateFromConnectionString($"HostName=127.0.0.1;Port={hub.Port};DeviceId=gw1;SharedAccessKey=key");
            var c2d = new AzureC2DHandler(LogManager.GetLogger("c2d"));
            await c2d.startAsync(client);
            Assert.True(SpinWait.SpinUntil(() => c2d.IsConnteced, 10000));
            await Task.Delay(1000);
            await c2d.stopAsync().WaitAsync(TimeSpan.FromSeconds(15));
        }
    }

    public class GatewayMqttBrokerTests
    {
        [Fact]
        public async Task ConnectMqttBrokerMethodTunnelsModbusToTheFan()
        {
            await using var broker = await TestBroker.StartAsync();
            await using var rig = await GatewayRig.InitAsync(GatewayRig.Setting());
            await rig.Gateway.startAsync();
            var timeout = TimeSpan.FromSeconds(40);
            async Task<DirectMethodMqttBrokerResponse> invoke(string method, int status = 200)
            {
                var reply = await rig.Hub.InvokeMethodAsync("gw1", method, JsonConvert.SerializeObject(broker.Payload()), timeout);
                Assert.Equal(status, reply.Status);
                return JsonConvert.DeserializeObject<DirectMethodMqttBrokerResponse>(reply.Payload);
            }

            // The gateway sets its method handler after startAsync returns: until then the method is not found (501),
            // and a caller in the cloud tries again.
            for (var end = DateTime.UtcNow + timeout; (await rig.Hub.InvokeMethodAsync("gw1", "getMqttBrokerConnectionStatus", "{}", timeout)).Status == 501 && DateTime.UtcNow < end;)
            {
                await Task.Delay(100);
            }
            Assert.Equal((200, "pump1"), ((await invoke("connectMqttBroker")).Status, (await invoke("getMqttBrokerConnectionStatus")).Topic));
            var master = new MqttBrokerMaster(broker.Payload());
            await master.connectBrokerAsync();
            await master.connectDeviceAsync("pump1");
            // Replies are awaited, so no pool thread that the gateway needs is held while one comes.
            var replies = Channel.CreateUnbounded<MqttBrokerMessage>();
            master.setReceiveMessageHandler((sender, setting, topic, message) => replies.Writer.WriteAsync(message).AsTask());
            Task<MqttBrokerMessage> next() => replies.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            // Read input register 14 (speed 152).
            await master.publishBrokerMessageAsync("pump1", MESSAGE_FUNCTIONS.MB, new MqttBrokerMessage { Content = new() { ["pdu"] = "04000E0001" } });
            Assert.Equal("04020098", (await next()).Content["pdu"]);
            // Read input register 200, which the fan refuses (exception 02).
            await master.publishBrokerMessageAsync("pump1", MESSAGE_FUNCTIONS.MB, new MqttBrokerMessage { Content = new() { ["pdu"] = "0400C80001" } });
            Assert.Equal("8402", (await next()).Content["pdu"]);
            await master.publishBrokerMessageAsync("pump1", MESSAGE_FUNCTIONS.MB, new MqttBrokerMessage { Content = new() { ["pdu"] = "04000E0001", ["port"] = "other" } });
            Assert.Equal(ERROR_CODES.ERROR_NO_ACTIVE_MB_CONNECTION, (await next()).getErrorCode());

            await invoke("disconnectMqttBroker");
            Assert.Null((await invoke("getMqttBrokerConnectionStatus")).Topic);
            Assert.Equal(500, (await rig.Hub.InvokeMethodAsync("gw1", "startPump", "{}", timeout)).Status);
            await master.disconnectBrokerAsync();
        }
    }

    /// <summary>
    /// The app's worker, which answers the gateway's requests for one device.
    /// </summary>
    public class AppModbusWorkerTests
    {
        private static ModbusWorkerImpl Worker()
        {
            return new ModbusWorkerImpl(0, new ZAWiFiDevice(new BelteMexLoadMenuManager().GetDeviceMainMenuItem("0100")) { ModbusAddress = 1, IPv4Address = "127.0.0.1", Port = 1 });
        }

        [Fact]
        public async Task ClearingOnePollingRequestStopsOnlyThatOne()
        {
            var worker = Worker();
            // Nothing has been answered yet.
            worker.clear(this, Guid.NewGuid());
            var counts = new ConcurrentDictionary<Guid, int>();
            var requests = new[] { new ModbusData { FunctionCode = 4, Count = 1, Polling = true }, new ModbusData { FunctionCode = 4, Count = 1, Polling = true } };
            foreach (var request in requests)
            {
                worker.execute(this, request, (sender, id, error, data) => { counts.AddOrUpdate(id, 1, (_, n) => n + 1); return Task.CompletedTask; });
            }
            while (counts.Count < 2)
            {
                await Task.Delay(50);
            }
            worker.clear(this, requests[0].ID);
            await Task.Delay(600);
            var before = new Dictionary<Guid, int>(counts);
            await Task.Delay(1200);
            worker.clear(this);
            Assert.Equal(before[requests[0].ID], counts[requests[0].ID]);
            Assert.True(counts[requests[1].ID] > before[requests[1].ID]);
        }

        [Fact]
        public async Task ATunnelledPollThatGetsNoReplyIsNotAnswered()
        {
            // The device is not connected, so the PDU gets no reply.
            var worker = Worker();
            var answered = new TaskCompletionSource<DranoDor.ModbusBase.Errors>();
            worker.execute(this, new ModbusData { PDU = new byte[] { 4, 0, 14, 0, 1 }, Polling = true }, (sender, id, error, data) => { answered.TrySetResult(error); return Task.CompletedTask; });
            await Task.Delay(1000);
            worker.clear(this);
            Assert.False(answered.Task.IsCompleted);
        }
    }
}
