using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DranoDor.BluetoothLE;
using DranoDor.ModBusBLE;
using DranoDor.ModbusBase;
using FanFirmware;
using Plugin.BluetoothLE;
using Xunit;

namespace QuabeTro.Tests.ModBusBLE
{
    /// <summary>The simulated radio is the process's, as the app's BLE tests use it: one at a time with them.</summary>
    [Collection("App")]
    public class ModbusMasterBLETests
    {
        /// <summary>A fan on the simulated radio, answering its GATT writes with the fan device stand-in.</summary>
        private static SimulatedDevice Advertise(FanDevice fan, string name)
        {
            // GATT writes to the write characteristic are answered with the fan's frames.
            var device = new SimulatedDevice(name, -61, ModbusMasterBLE.SERVICE_ID, ModbusMasterBLE.CHARACTERISTIC_NOTIFY_ID,
                ModbusMasterBLE.CHARACTERISTIC_WRITE_ID, fan.FrameAnswer());
            // The device is added to the process-wide simulated adapter, and each test's finally
            // block removes it so later tests do not see it.
            CrossBleAdapter.Simulated.Add(device);
            return device;
        }

        [Fact]
        public async Task ScansConnectsAndReadsTheFanOverBle()
        {
            var fan = new FanDevice(new FanSettings { UnitId = 1 });
            var device = Advertise(fan, "ZA1402010013370001");
            try
            {
                // The scan is filtered by the Modbus service, and the local name picks out this
                // device within 5 s.
                IScanResult found = await BluetoothLEManager.Instance.StartBleScanAsync(ModbusMasterBLE.SERVICE_ID, "Android")
                    .FirstAsync(result => result.AdvertisementData.LocalName == device.Name).Timeout(TimeSpan.FromSeconds(5));
                await found.Device.ConnectWait();
                // As BluetoothDeviceService connects a saved device known by its id.
                var master = new ModbusMasterBLE(found.Device.Uuid);
                master.connect();
                await master.GetCharacteristics();
                // Notifications are registered before the first request so that its reply is
                // received.
                master.RegisterAndNotify();

                ushort[] registers = master.readInputRegisters(1, 0, 2);

                Assert.Equal(Errors.OK, master.Error);
                Assert.Equal(fan.Fan.Store.InputRegisters.Take(2), registers);
            }
            finally
            {
                device.CancelConnection();
                CrossBleAdapter.Simulated.Remove(device);
            }
        }

        [Fact]
        public async Task ALostLinkFailsTheRequestAndIsReportedOnDisconnectSubject()
        {
            var device = Advertise(new FanDevice(new FanSettings { UnitId = 1 }), "ZA1402010013370002");
            try
            {
                await device.ConnectWait();
                // An RxTimeout of 200 ms makes the request after the lost link fail quickly.
                var master = new ModbusMasterBLE(device) { RxTimeout = 200 };
                master.connect();
                await master.GetCharacteristics();
                // Subscribed before the link is cut so the disconnect is not missed; the value it
                // carries is the device uuid.
                Task<string> lost = master.DisconnectSubject.FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();

                device.CancelConnection();
                // The link is gone, so the read gets no reply, returns null and leaves the master
                // disconnected.
                ushort[] registers = master.readHoldingRegisters(1, 0, 1);

                Assert.Equal(device.Uuid.ToString(), await lost);
                Assert.Null(registers);
                Assert.False(master.Connected);
            }
            finally
            {
                CrossBleAdapter.Simulated.Remove(device);
            }
        }
    }
}
