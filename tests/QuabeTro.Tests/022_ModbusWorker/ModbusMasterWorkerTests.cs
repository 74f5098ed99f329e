using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DranoDor.Modbus.Worker;
using DranoDor.Modbus.Worker.Extension;
using DranoDor.Modbus.Worker.Extension.Internal;
using DranoDor.Modbus.Worker.Ftp;
using DranoDor.Modbus.Worker.Models;
using DranoDor.Modbus.Worker.Universal;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;
using FanFirmware;
using Xunit;

namespace QuabeTro.Tests.ModbusWorker
{
    public class ModbusMasterWorkerTests
    {
        // Test control always goes to unit 247.
        [Fact]
        public void RunsQueuedRequestsInTurnAndReportsEachResult()
        {
            // Pin 7 matches the unlock call, so it reports 1; the 12-byte file makes the size read
            // report "12".
            var settings = new FanSettings { UnitId = 247, Pin = 7 };
            settings.Files["A.TXT"] = new byte[12];
            var worker = new ModbusMasterWorker(new FanDevice(settings).InProcessMaster());
            var results = new BlockingCollection<(Guid, Errors, object)>();
            var order = new ConcurrentQueue<string>();
            var gate = new ManualResetEventSlim();
            var running = new ManualResetEventSlim();
            WorkerItem Step(string name, WORKER_OPTIONS option)
            {
                var item = new WorkerItem(this);
                // Each step signals that it is running, then blocks on gate, so everything queued
                // after "first" stays queued until gate opens.
                item.setExecuteHandler(master => { running.Set(); gate.Wait(); order.Enqueue(name); });
                worker.setWorkerItem(item, option);
                return item;
            }

            Step("first", WORKER_OPTIONS.NORMAL);
            // The worker holds "first" before the others are queued.
            Assert.True(running.Wait(5000));
            // Throws on the worker thread (unsupported function): no result, and the queue goes on.
            worker.query(this, new ModbusData { Address = 247, FunctionCode = 24 }, WORKER_OPTIONS.NORMAL, (s, id, e, data) => results.Add((id, e, data)));
            Guid test = worker.zaTestcontrol(this, new ushort[] { 0x0102, 0x0304 }, WORKER_OPTIONS.NORMAL, (s, id, e, sum) => results.Add((id, e, sum[0])));
            Guid size = worker.ftpReadFileSize(this, 247, "A.TXT", WORKER_OPTIONS.NORMAL, (s, id, e, text) => results.Add((id, e, text)));
            Guid pin = worker.zaAuthenticationUnlockWithPin(this, 247, 7, WORKER_OPTIONS.NORMAL, (s, id, e, value) => results.Add((id, e, value)));
            Step("last", WORKER_OPTIONS.NORMAL);
            // Queued last, but PRIORITY puts it ahead of "last".
            Step("urgent", WORKER_OPTIONS.PRIORITY);
            gate.Set();

            // Only three results arrive, because the function 24 query reports none. Each wait
            // gives up after 5 s.
            var reported = Enumerable.Range(0, 3).Select(i => results.Take(new CancellationTokenSource(5000).Token)).ToDictionary(r => r.Item1);
            // 10 is the sum of the bytes of the two words sent: 1 + 2 + 3 + 4.
            Assert.Equal((Errors.OK, (object)(ushort)10), (reported[test].Item2, reported[test].Item3));
            Assert.Equal((Errors.OK, (object)"12"), (reported[size].Item2, reported[size].Item3));
            Assert.Equal((Errors.OK, (object)(ushort)1), (reported[pin].Item2, reported[pin].Item3));
            // No fourth result comes within 300 ms.
            Assert.False(results.TryTake(out _, 300));
            Assert.Equal(new[] { "first", "urgent", "last" }, order);
        }
    }
}
