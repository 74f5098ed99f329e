using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DranoDor.IoT.Gateway;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;
using IoTHub;
using Microsoft.Azure.Devices.Client;
using NLog;
using Xunit;

namespace QuabeTro.Tests.IoTGateway
{
    public class PublishAndDecodeTests
    {
        /// <summary>
        /// Fan 1 with one telemetry holding the given sensors and one local statistic.
        /// </summary>
        private static HandlerDevice Fan(SettingPublishSensor[] sensors, params SettingPublishStatisticItem[] statistics)
        {
            var statistic = new SettingPublishStatistic { Name = "statistic", Mode = "local" };
            statistic.Statistics.AddRange(statistics);
            return new HandlerDevice
            {
                Address = 1, DeviceId = "fan1", ProductVariant = "116144",
                Publish = new() { new HandlerTelemetry { name = "telemetry", publishItem = new SettingPublishItem { Sensor = sensors.ToList() } } },
                Statistic = new() { new HandlerStatistic { name = "statistic", statisticItem = statistic } }
            };
        }

        private static BrateVikGateway Gateway()
        {
            return new BrateVikGateway(Directory.CreateTempSubdirectory().FullName, LogManager.GetLogger("gateway"));
        }

        [Fact]
        public async Task StatusAndInfoReachTheHub()
        {
            await using var hub = new IoTHubServer();
            await hub.StartAsync();
            var device = Fan(new SettingPublishSensor[0]);
            // Errors.OK is published as status "ok".
            device.Error = Errors.OK;
            var client = DeviceClient.CreateFromConnectionString($"HostName=127.0.0.1;Port={hub.Port};DeviceId=gw1;SharedAccessKey=key");
            var publisher = new AzurePublishHandler("gw1", LogManager.GetLogger("publish"));
            await publisher.startAsync(client);

            publisher.publishDeviceStatus(device);
            publisher.publishDeviceInfoAsync(new List<HandlerDevice> { device });
            // Each expected message has 10 s to arrive.
            string Next(string type) => hub.WaitForEvent("gw1", b => GatewayRig.Parse(b).Type == type, TimeSpan.FromSeconds(10));
            var status = GatewayRig.Parse(Next("devicestatus"));
            Assert.Equal(("gw1", "fan1", "ok"), (status.CommunicationEndPoint.DeviceId, status.DeviceStatus[0].DeviceId, status.DeviceStatus[0].Status));
            Assert.Equal("116144", GatewayRig.Parse(Next("deviceinfo")).DeviceInfos.Single(i => i.DeviceId == "fan1").PartNumber);
            await publisher.stopAsync();
            await client.CloseAsync();
        }

        [Fact]
        public async Task ResponseRegistersBecomeSensorValues()
        {
            var speed = GatewayRig.Sensor("Speed", 14);
            var warning = GatewayRig.Sensor("Warning", 10, stopBit: 31);
            warning.Length = 2;
            var igbt = GatewayRig.Sensor("TemperatureIGBT", 22, 10);
            igbt.DataType = SettingPublishSensor.DATA_TYPE.INT16;
            igbt.Decimals = 1;
            var fireMode = GatewayRig.Sensor("FireMode", 10, startBit: 5, stopBit: 5);
            var beyond = GatewayRig.Sensor("Beyond", 23);
            var holding = GatewayRig.Sensor("Holding", 14);
            holding.FunctionCode = 3;
            var device = Fan(new[] { speed, warning, igbt, fireMode, beyond, holding });
            // Thirteen values cover registers 10-22. Beyond (23) lies past the end, and Holding
            // asks for function 3, so neither gets a value.
            var reply = new ModbusData { Address = 1, FunctionCode = 4, StartAdress = 10, Values = new ushort[13] };
            reply.Values[0] = 0x0021;
            reply.Values[1] = 0x0002;
            reply.Values[4] = 152;
            // Read as INT16 this is -125; divided by 10 it gives -12.5.
            reply.Values[12] = unchecked((ushort)-125);

            await Gateway().workerItemResponse(device, reply);
            // Warning spans two registers, with register 11 as the high word: 0x0002 << 16 |
            // 0x0021 = 0x20021. FireMode is bit 5 of 0x0021, so 1.
            Assert.Equal((152.0, 0x20021, -12.5, 1.0), (device.getSensorValue(speed).Value, device.getSensorValue(warning).Value, device.getSensorValue(igbt).Value, device.getSensorValue(fireMode).Value));
            Assert.False(device.SensorValues.ContainsKey(beyond) || device.SensorValues.ContainsKey(holding));
            var other = Fan(new[] { speed });
            other.Address = 2;
            // A reply from address 1 must not fill a device at address 2.
            await Gateway().workerItemResponse(other, reply);
            Assert.Empty(other.SensorValues);
        }
    }
}
