using System.Linq;
using System.Net;
using System.Net.Sockets;
using DranoDor.ModbusBase;
using DranoDor.ModbusWiFi;
using QuabeTro.Tests.MBDeviceSimulator;
using Xunit;

namespace QuabeTro.Tests.ModbusWiFi
{
    public class ModbusMasterWiFiTests
    {
        [Fact]
        public void ReadsHoldingAndInputRegistersOfTheFan()
        {
            using var device = new FanOnTcp();
            // The last argument is false here and true in the encrypted round-trip test below.
            var master = new ModbusMasterWiFi("127.0.0.1", device.Slave.Port, false);
            master.connect();

            ushort[] holding = device.Fan.Store.HoldingRegisters, input = device.Fan.Store.InputRegisters;
            // The fan's whole register tables are read from address 0 of unit 1, so every register
            // the simulator holds has to match.
            Assert.Equal(holding, master.readHoldingRegisters(1, 0, (ushort)holding.Length));
            Assert.Equal(input, master.readInputRegisters(1, 0, (ushort)input.Length));
            Assert.Equal(Errors.OK, master.Error);
            master.disconnect();
        }

        [Fact]
        public void ARequestAfterDisconnectConnectsAgain()
        {
            using var device = new FanOnTcp();
            var master = new ModbusMasterWiFi("127.0.0.1", device.Slave.Port, false);
            master.connect();
            master.disconnect();

            // No connect() comes between the disconnect and this read: the read itself has to open
            // the link again.
            Assert.Equal(device.Fan.Store.InputRegisters.Take(2), master.readInputRegisters(1, 0, 2));
            Assert.Equal(Errors.OK, master.Error);
            master.disconnect();
        }

        [Fact]
        public void EncryptedRequestAndReplyRoundTrip()
        {
            using var device = new FanOnTcp();
            var master = new ModbusMasterWiFi("127.0.0.1", device.Slave.Port, true);
            master.connect();
            ushort[] values = Enumerable.Range(1, 10).Select(i => (ushort)(i * 111)).ToArray();

            master.writeMultipleRegisters(1, 30, values);
            // Taken before the read, so the checks below see the frame of the write request.
            byte[] wire = master.GetSendBuffer;
            ushort[] read = master.readHoldingRegisters(1, 30, 10);

            Assert.Equal(Errors.OK, master.Error);
            Assert.Equal(values, read);
            Assert.Equal(values, device.Fan.Store.HoldingRegisters.Skip(30).Take(10));
            // Unit id in clear, then whole AES blocks.
            Assert.Equal(wire.Length, 7 + wire[5]);
            // Together with the length check above, this shows that the encrypted part is a whole
            // number of 16-byte blocks.
            Assert.Equal(0, wire[5] % 16);
            master.disconnect();
        }

        [Fact]
        public void ConnectWithoutListenerThrowsAndStaysDisconnected()
        {
            // Binding port 0 and stopping at once gives a loopback port that nothing listens on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var master = new ModbusMasterWiFi("127.0.0.1", port, false);

            Assert.ThrowsAny<SocketException>(() => master.connect());
            // A failed connect must leave the master marked as not connected.
            Assert.False(master.Connected);
        }
    }
}
