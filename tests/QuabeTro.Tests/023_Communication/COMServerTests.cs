using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DranoDor.Communication;
using DranoDor.DeviceMenu.Models;
using DranoDor.Exceptions;
using DranoDor.MBDeviceSimulator;
using DranoDor.ModbusBase;
using FanFirmware;
using Xunit;

namespace QuabeTro.Tests.Communication
{
    public class COMServerTests
    {
        private static Task<Result> Answer(COMServer server, int priority, Request request)
        {
            server.AddRequest(priority, request);
            // The response must yield exactly one result. The 5 s timeout makes a missing answer
            // fail the test instead of hanging it.
            return request.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
        }

        [Fact]
        public async Task ReadsAndWritesTheSimulatedFanThroughTheQueue()
        {
            // As SimulatorDeviceService connects: the fan's store behind ModbusMasterSimulator, unit 247.
            var fan = new DeviceFan(247, 19200, Parity.Even, StopBits.One, 8);
            var master = new ModbusMasterSimulator(new Dictionary<byte, Datastore> { { 247, fan.Store } });
            master.connect();
            var server = new COMServer(master, new CancellationTokenSource());

            Result read = await Answer(server, 2, new Request(247, new ModbusFunction { FunctionCode = 4, StartAddress = 0, RegisterCount = 3 }));
            // Priority 1 write of 1200 to holding register 2.
            Result write = await Answer(server, 1, new Request(247, Request.RequestType.ModbusWrite, Request.FunctionType.WriteMultipleRegisters, 2, (ushort)1200));

            Assert.True(read.Success);
            Assert.Equal(fan.Store.InputRegisters.Take(3), read.Data);
            Assert.True(write.Success);
            // The speed setpoint a master wrote holds through the simulation's next step.
            fan.RefreshSimulationData();
            Assert.Equal(1200, fan.Store.HoldingRegisters[2]);
        }

        [Fact]
        public async Task RequestsFailAsNotConnectedUntilTryConnectRunAgainAfterStopAndNotAfterCancel()
        {
            var master = new FanDevice(new FanSettings()).InProcessMaster();
            // The master starts disconnected, so the first read is refused with
            // DeviceNotConnectedException until TryConnect runs.
            master.disconnect();
            var cts = new CancellationTokenSource();
            var server = new COMServer(master, cts);
            Request Read() => new Request(1, Request.RequestType.ModbusRead, Request.FunctionType.ReadHoldingRegisters, 2, 1);

            Result refused = await Answer(server, 2, Read());
            Result connect = await Answer(server, 1, new Request(1, Request.RequestType.TryConnect, COMServer.ConnectionTechnology.CableCommunication));
            Result read = await Answer(server, 2, Read());
            server.Stop();
            // After Stop, requests are still answered; only cancelling the server's token refuses
            // them.
            Result again = await Answer(server, 2, Read());
            cts.Cancel();
            var late = Read();

            Assert.False(refused.Success);
            Assert.IsType<DeviceNotConnectedException>(refused.Exception);
            Assert.True(connect.Success);
            Assert.True(read.Success && again.Success);
            // Once the token is cancelled, AddRequest returns false and the request's response
            // carries OperationCanceledException.
            Assert.False(server.AddRequest(0, late));
            Assert.IsType<OperationCanceledException>((await late.ModbusResponse).Exception);
        }

        [Fact]
        public async Task ThePriorityZeroRequestRunsBeforeEarlierBackgroundReads()
        {
            // A 20 ms receive timeout makes the unanswered reads end quickly; they are still
            // reported through ResultsDataChanged.
            var master = new GatedMaster { RxTimeout = 20 };
            var server = new COMServer(master, new CancellationTokenSource());
            var order = new List<ushort>();
            // Records the start address of each reported result. TryConnect reports 0.
            server.ResultsDataChanged.Subscribe(result => order.Add(result.Request.StartOrAddress));
            Request Read(ushort address) => new Request(1, Request.RequestType.ModbusRead, Request.FunctionType.ReadInputRegisters, address, 1);

            var connect = Answer(server, 1, new Request(1, Request.RequestType.TryConnect));
            // The worker is held inside connect, so all three reads are queued before any of them
            // can be taken.
            master.Connecting.Wait();
            server.AddRequest(2, Read(10));
            server.AddRequest(2, Read(11));
            Task<Result> last = Answer(server, 0, Read(12));
            master.Gate.Set();
            await connect;
            await last;
            // Gives reads 10 and 11 time to report after 12.
            await Task.Delay(200);

            // The lower priority number runs first: connect, then the priority 0 read, then the
            // priority 2 reads in the order they were added.
            Assert.Equal(new ushort[] { 0, 12, 10, 11 }, order);
        }

        [Fact]
        public async Task ReadsTheFileMatchingAFilterAndWritesAFileWithProgress()
        {
            var settings = new FanSettings();
            // Parts of 200 bytes give progress 200/450, 400/450 and 1 for this 450-byte file, then
            // 200/300 and 1 for the 300-byte upload.
            byte[] log = Enumerable.Range(0, 450).Select(i => (byte)i).ToArray();
            settings.Files["EVENT.300"] = log;
            var server = new COMServer(new FanDevice(settings).InProcessMaster(), new CancellationTokenSource());
            var progress = new List<double>();
            Request Transfer(Request request)
            {
                request.Progress = (name, part) => progress.Add(part);
                return request;
            }

            Result file = await Answer(server, 1, Transfer(new Request(1, Request.RequestType.ReadPDU, Request.FunctionType.Modbus, "*.300")));
            // No file matches "*.100", so the result carries FileNotFoundException.
            Result missing = await Answer(server, 1, new Request(1, Request.RequestType.ReadPDU, Request.FunctionType.Modbus, "*.100"));
            Result upload = await Answer(server, 1, Transfer(new Request(1, Request.RequestType.Statistic, Request.FunctionType.Modbus, log.Take(300).ToArray(), "FW0131.dfw")));

            Assert.Equal(log, file.DataArray);
            Assert.IsType<FileNotFoundException>(missing.Exception);
            Assert.True(upload.Success);
            Assert.Equal(log.Take(300), settings.Files["FW0131.dfw"]);
            Assert.Equal(new[] { 200 / 450.0, 400 / 450.0, 1, 200 / 300.0, 1 }, progress);
        }

        /// <summary>A master whose connect waits for Gate and whose requests get no reply.</summary>
        private sealed class GatedMaster : ModbusMaster
        {
            public readonly ManualResetEventSlim Connecting = new ManualResetEventSlim(), Gate = new ManualResetEventSlim();

            public override void connect()
            {
                // Signalled before blocking, so the test knows the worker is inside connect.
                Connecting.Set();
                Gate.Wait();
                Connected = true;
            }

            protected override void send(byte data)
            {
            }

            /// <summary>
            /// -1 stands for no byte, so every request ends by timeout.
            /// </summary>
            protected override int receiveByte() => -1;
        }
    }
}
