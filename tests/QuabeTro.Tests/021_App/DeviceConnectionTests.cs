using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DranoDor.BluetoothLE;
using DranoDor.DeviceMenu.Models;
using DranoDor.LorneNix.Standard.OperationData;
using DranoDor.LorneNix.Standard.Protocol;
using FanFirmware;
using Plugin.BluetoothLE;
using QuabeTro.Models;
using QuabeTro.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;
using Xunit;

namespace QuabeTro.Tests.App
{
    [Collection("App")]
    public class DeviceConnectionTests
    {
        [Fact]
        public async Task BluetoothDeviceServiceConnectsToAScannedFanAndReadsOnceThePinIsRight()
        {
            var fan = new FanDevice(new FanSettings { UnitId = 1, Pin = 4711 });
            var radio = new SimulatedDevice("ZA1402010013370001", -58, CyleRo.SERVICE_ID, CyleRo.CHARACTERISTIC_NOTIFY_ID,
                CyleRo.CHARACTERISTIC_WRITE_ID, fan.FrameAnswer());
            CrossBleAdapter.Simulated.Add(radio);
            try
            {
                IScanResult found = await BluetoothLEManager.Instance.StartBleScanAsync(CyleRo.SERVICE_ID, Device.Android)
                    .FirstAsync(result => result.AdvertisementData.LocalName == radio.Name).Timeout(TimeSpan.FromSeconds(5));
                var device = new CyleRo(found, new DeviceMenuMainItem());
                var service = device.getDeviceService();

                Assert.True(await service.ConnectAsync());
                Assert.False(await service.AuthenticateDevice("1234"));
                Assert.True(await service.AuthenticateDevice("4711"));
                Assert.Equal(("added", fan.Fan.Store.HoldingRegisters[4]), (device.ListStatus, await service.GetSingleHoldingRegisterAsync(4)));
            }
            finally
            {
                radio.CancelConnection();
                CrossBleAdapter.Simulated.Remove(radio);
            }
        }

        /// <summary>A fan at unit 247 on 127.0.0.1, entered as a WiFi device, connected through its service.</summary>
        private static async Task<IDeviceService> ConnectWiFi(FanDevice fan)
        {
            int port = fan.StartTcp("127.0.0.1");
            var device = new ZAWiFiDevice(new DeviceMenuMainItem()) { IPv4Address = "127.0.0.1", Port = port, ModbusAddress = 247, ProductCode = "0100" };
            IDeviceService service = device.getDeviceService();
            Assert.True(await service.ConnectAsync());
            return service;
        }

        [Fact]
        public async Task WiFiDeviceServiceConnectsToTheFanOnTcpAndReads()
        {
            var fan = new FanDevice(new FanSettings { UnitId = 247 });
            IDeviceService service = await ConnectWiFi(fan);

            Assert.Equal(fan.Fan.Store.InputRegisters[1], await service.GetSingleInputRegisterAsync(1));
            Assert.True(await service.DisconnectDeviceAsync());
            fan.Stop();
        }

        [Fact]
        public async Task DeviceServiceReadsTheFansProductionDataStatisticsAndProtocolFiles()
        {
            HeadlessPlatform.Init(System.IO.Directory.CreateTempSubdirectory().FullName);
            DependencyService.RegisterSingleton<IBackgroundService>(new NoPolling());
            var fan = new FanDevice(new FanSettings { UnitId = 247, SerialNumber = "12345678/001" });
            fan.AddDefaultFiles();
            IDeviceService service = await ConnectWiFi(fan);
            bool hasErrors = false;
            List<string> errors = null, notes = new List<string>();

            var production = await service.getProductionData();
            var statistics = new clsOperationData();
            statistics.getDataFromBytes(await service.GetStatisticDataFile(), ref hasErrors, ref errors, ref notes);
            var protocol = new clsProtocolData().getDataFromBytes(await service.GetProtocolFile(), ref hasErrors, ref errors, ref notes);

            Assert.Equal(("12345678/001", 0x0100), (production.SerialNumber, (int)production.Header.ProductCodeDevice));
            Assert.Equal(1200u, Assert.Single(statistics.Entries).OperatingHours);
            Assert.Equal(new[] { PROTOCOL_ENTRY_TYPE.ERROR_COMING, PROTOCOL_ENTRY_TYPE.ERROR_GOING }, protocol.Entries.ConvertAll(entry => entry.Type));
            Assert.Equal(new List<double> { 12.5, 13 }, Assert.Single(protocol.Entries[0].Entrys).Values);
            fan.Stop();
        }

        private sealed class NoPolling : IBackgroundService
        {
            public void Start(DeviceService deviceService)
            {
            }

            public void Stop()
            {
            }
        }
    }
}
