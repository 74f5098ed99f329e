using System.Threading.Tasks;
using QuabeTro.Models;
using Xunit;

namespace QuabeTro.Tests.App
{
    public class SimulatorDeviceTests
    {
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
    }
}
