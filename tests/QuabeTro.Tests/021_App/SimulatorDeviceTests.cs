using System;
using System.Threading.Tasks;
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
    }
}
