using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DranoDor.Modbus.Worker;
using DranoDor.Modbus.Worker.Extension;
using DranoDor.Modbus.Worker.Extension.Internal;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase;
using DranoDor.ModbusWiFi;
using FanFirmware;
using Xunit;
using Old = ElbeVex.ModbusConnection;

namespace QuabeTro.Tests.ModbusWorkerExtension
{
    public class ExtensionWorkerTests
    {
        [Fact]
        public async Task AddressesTheFansBehindAGatewayFromTheStartAddressAndSavesTheParameterSet()
        {
            // Two fans behind one gateway, with unit ids 1 and 2 before addressing.
            FanDevice first = new FanDevice(new FanSettings { UnitId = 1 }), second = new FanDevice(new FanSettings { UnitId = 2 });
            var gateway = new FanGateway(first, second);
            var master = new ModbusMasterWiFi("127.0.0.1", gateway.Start("127.0.0.1"), false);
            master.connect();
            var worker = new ModbusMasterWorker(master);
            var addressed = new TaskCompletionSource<(Errors, ushort)>();
            var saved = new TaskCompletionSource<Errors>();

            // The save is queued behind the addressing and targets unit 11, the second address
            // counted from the start address 10, so it reaches the second fan.
            worker.zaAutoadressingStart(this, 10, WORKER_OPTIONS.NORMAL, (s, id, error, count) => addressed.SetResult((error, count)));
            worker.zaSaveParameterSetIdAndIndex(this, 11, 0x0100, 3, WORKER_OPTIONS.NORMAL, (s, id, error) => saved.SetResult(error));

            // The count reports how many fans were addressed: both.
            Assert.Equal(2, (await addressed.Task.WaitAsync(TimeSpan.FromSeconds(10))).Item2);
            Assert.Equal(Errors.OK, await saved.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal((0x0100, 3), (second.ParameterSetId, second.ParameterSetIndex));
            gateway.Stop();
        }

        [Fact]
        public void NetworkKeyUnlockNeedsTheDeviceSerialNumberAndLockLocksAgain()
        {
            var fan = new FanDevice(new FanSettings { NetworkKey = 0x55AA, SerialNumber = "2201/0042" });
            var worker = new ModbusMasterWorker(fan.InProcessMaster());
            var results = new BlockingCollection<(Guid, Errors, ushort)>();

            // The unlock needs the key and the device's serial number. A single differing digit
            // fails with AUTHENTICATION_FAILED and value 0.
            Guid wrong = worker.zaAuthenticationUnlockWithNetworkKeySerialNumber(this, 1, 0x55AA, "2201/0043", WORKER_OPTIONS.NORMAL, (s, id, error, value) => results.Add((id, error, value)));
            Guid right = worker.zaAuthenticationUnlockWithNetworkKeySerialNumber(this, 1, 0x55AA, "2201/0042", WORKER_OPTIONS.NORMAL, (s, id, error, value) => results.Add((id, error, value)));
            Guid locked = worker.zaAuthenticationLockDevice(this, 1, WORKER_OPTIONS.NORMAL, (s, id, error) => results.Add((id, error, 0)));

            // Replies are matched by job id, so the checks do not depend on callback order; each
            // take waits at most 5 s.
            var reported = Enumerable.Range(0, 3).Select(i => results.Take(new CancellationTokenSource(5000).Token)).ToDictionary(r => r.Item1);
            Assert.Equal(((Errors)Old.Errors.AUTHENTICATION_FAILED, (ushort)0), (reported[wrong].Item2, reported[wrong].Item3));
            Assert.Equal((Errors.OK, (ushort)1), (reported[right].Item2, reported[right].Item3));
            Assert.Equal(Errors.OK, reported[locked].Item2);
            // The lock was queued after the successful unlock, so the fan ends locked.
            Assert.False(fan.Unlocked);
        }
    }
}
