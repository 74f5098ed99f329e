using System;
using System.Collections.Concurrent;
using DranoDor.Modbus.Worker;
using DranoDor.Modbus.Worker.Models;
using DranoDor.Modbus.Worker.Universal;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;
using FanFirmware;
using Xunit;

namespace QuabeTro.Tests.ModbusWorkerUniversal
{
    public class UniversalWorkerTests
    {
        [Fact]
        public void QueuedModbusDataComeBackWithTheReplies()
        {
            var settings = new FanSettings();
            settings.Identification[1] = "0100";
            var worker = new ModbusMasterWorker(new FanDevice(settings).InProcessMaster());
            var replies = new BlockingCollection<(Guid, Errors, ModbusData)>();
            QueryResponse response = (sender, id, error, data) => replies.Add((id, error, data));

            // Function 16 writes 900 and 800 to registers 20 and 21, and the read queued after it
            // expects those values.
            Guid write = worker.query(this, new ModbusData { Address = 1, FunctionCode = 16, StartAdress = 20, Values = new ushort[] { 900, 800 } }, WORKER_OPTIONS.NORMAL, response);
            Guid read = worker.query(this, new ModbusData { Address = 1, FunctionCode = 3, StartAdress = 20, Count = 2 }, WORKER_OPTIONS.NORMAL, response);
            // A raw PDU reading register 21; the reply PDU is function 3, a byte count of 2 and
            // 800 as 0x03 0x20.
            Guid pdu = worker.query(this, new ModbusData { Address = 1, PDU = new byte[] { 3, 0, 21, 0, 1 } }, WORKER_OPTIONS.NORMAL, response);
            // Function 43 reads device identification; object 1 comes back as set in the fan's
            // identification.
            Guid rdi = worker.query(this, new ModbusData { Address = 1, FunctionCode = 43, ReadDeviceIdCode = 4, ObjectId = 1 }, WORKER_OPTIONS.NORMAL, response);

            // Replies are keyed by job id, so their arrival order is not relied on.
            var results = new ConcurrentDictionary<Guid, (Errors, ModbusData)>();
            for (int i = 0; i < 4; i++)
            {
                Assert.True(replies.TryTake(out var reply, 5000));
                results[reply.Item1] = (reply.Item2, reply.Item3);
            }
            Assert.All(results.Values, r => Assert.Equal(Errors.OK, r.Item1));
            Assert.Equal(new ushort[] { 900, 800 }, results[read].Item2.Values);
            Assert.Equal(new byte[] { 3, 2, 0x03, 0x20 }, results[pdu].Item2.PDU);
            Assert.Equal("0100", results[rdi].Item2.RDI[1]);
            Assert.True(results.ContainsKey(write));
        }
    }
}
