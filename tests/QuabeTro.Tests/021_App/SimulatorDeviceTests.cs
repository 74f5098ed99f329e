using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Models;
using Xunit;

namespace QuabeTro.Tests.App
{
    public class SimulatorDeviceTests
    {
        /// <summary>A simulator device as the app adds it (with the menu of product 0100), connected.</summary>
        private static async Task<ZASimulatorDevice> ConnectedSimulatorAsync()
        {
            var device = new ZASimulatorDevice(null);
            Assert.True(await device.getDeviceService().ConnectAsync());
            return device;
        }

        [Fact]
        public async Task SimulatorDeviceServiceWritesAndReadsARegisterThroughTheQueue()
        {
            var device = new ZASimulatorDevice { ModbusAddress = 247 };
            var service = device.getDeviceService();

            Assert.True(await service.ConnectAsync());
            Assert.True(await service.WriteHoldingAsync(10, 1200));
            Assert.Equal((ushort)1200, await service.GetSingleHoldingRegisterAsync(10));
            Assert.Equal(1200, device.SimulatorDataStore.HoldingRegisters[10]);
            Assert.Equal(device.SimulatorDataStore.InputRegisters[0], await service.GetSingleInputRegisterAsync(0));
            await service.DisconnectDeviceAsync();
        }

        [Fact]
        public async Task PollingReadsTheDashboardValuesOfTheSimulatedFanPerTheMenu()
        {
            // The simulator device loads the embedded menu of product 0100 and its texts.
            var device = await ConnectedSimulatorAsync();
            Assert.Equal(new[] { "DE", "EN" }, device.Translations.Select(text => text.LanguageCode).OrderBy(code => code));
            var service = device.DeviceService;
            Assert.Equal(2, await service.GetAccessLevelAsync());

            // The simulation stops, so the polled values can be compared with the fan's.
            device.Stop();
            await Task.Delay(300);
            var polled = device.DataStore.WhenPropertyChanged.Where(name => name == "HoldingRegisters").FirstAsync().ToTask();
            using (var polling = new CancellationTokenSource())
            {
                service.BackgroundParameterPollingAsync(polling.Token);
                await polled.WaitAsync(TimeSpan.FromSeconds(10));
                polling.Cancel();
            }

            var tiles = device.DeviceMenu.Menus.SelectMany(menu => menu.Parameters.Concat(menu.SubMenus.SelectMany(sub => sub.Parameters)))
                .Where(parameter => parameter.ShowOnDashboardTabPage).Select(parameter => parameter.ModbusRegisterItem).ToList();
            Assert.Equal(4, tiles.Count);
            foreach (var register in tiles)
            {
                var fan = register.RegisterType == REGISTER_TYPE.INPUT ? device.SimulatorDataStore.InputRegisters : device.SimulatorDataStore.HoldingRegisters;
                Assert.Equal(fan[register.RegisterAddress], device.DataStore.GetValueForRegisterItem(register));
            }
            await service.DisconnectDeviceAsync();
        }

        [Fact]
        public async Task TheSpeedSetpointHoldsAndTheSimulatedFanFollowsIt()
        {
            var device = await ConnectedSimulatorAsync();
            var service = device.DeviceService;

            Assert.True(await service.WriteHoldingAsync(2, 20000));
            await Task.Delay(300);
            int modulation = device.SimulatorDataStore.InputRegisters[27];
            await Task.Delay(1000);

            Assert.Equal((ushort)20000, await service.GetSingleHoldingRegisterAsync(2));
            int later = device.SimulatorDataStore.InputRegisters[27];
            Assert.True(later == 20000 || Math.Abs(later - 20000) < Math.Abs(modulation - 20000), $"{modulation} -> {later}");
            await service.DisconnectDeviceAsync();
        }

        [Fact]
        public async Task TheErrorHistoryReadsTheEventOfTheSimulatedFan()
        {
            var device = await ConnectedSimulatorAsync();
            var service = device.DeviceService;
            device.SimulatorDataStore.InputRegisters[31] = 42;

            var error = Assert.Single(await service.GetDeviceErrorsAsync());
            Assert.Equal("(#042)", error.Number);
            // The fan's error bits (IR30 = 0x1100) are bits 8 and 12.
            Assert.Equal(2, error.Info.Split('\n').Length);
            await service.DisconnectDeviceAsync();
        }
    }
}
