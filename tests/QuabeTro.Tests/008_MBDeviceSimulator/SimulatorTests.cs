using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using DranoDor.MBDeviceSimulator;
using DranoDor.ModbusBase;
using Xunit;
using Old = ElbeVex.ModbusConnection;

namespace QuabeTro.Tests.MBDeviceSimulator
{
    public class SimulatorTests
    {
        private static ModbusMasterSimulator Connect(Datastore store)
        {
            var master = new ModbusMasterSimulator(new Dictionary<byte, Datastore> { { store.UnitId, store } });
            master.connect();
            return master;
        }

        [Fact]
        public void WritesRegistersAndTheFanRunsTheCommand()
        {
            var fan = new DeviceFan(247, 19200, Parity.Even, StopBits.One, 8);
            var master = Connect(fan.Store);

            master.writeSingleRegister(247, 0, 4653); // FAULT_RESET
            master.writeMultipleRegisters(247, 20, new ushort[] { 900, 800 });
            Assert.Equal(new ushort[] { 4653 }, master.readHoldingRegisters(247, 0, 1));
            Assert.Equal(new ushort[] { 900, 800 }, master.readHoldingRegisters(247, 20, 2));

            fan.RefreshSimulationData();

            Assert.Equal(new ushort[] { 0 }, master.readHoldingRegisters(247, 0, 1));
            Assert.Equal(new ushort[] { 3 }, master.readInputRegisters(247, 49, 1));
            Assert.Equal(Errors.OK, master.Error);
            master.disconnect();
            Assert.False(master.Connected);
        }

        [Fact]
        public void AFanGivenASetpointBelowItsMinimumStandsStill()
        {
            var fan = new DeviceFan(247, 19200, Parity.Even, StopBits.One, 8);
            var master = Connect(fan.Store);

            master.writeSingleRegister(247, 2, 1000); // internal units, below the minimum of 1966
            System.Threading.Thread.Sleep(100);
            fan.RefreshSimulationData();

            Assert.Equal(new ushort[] { 0 }, master.readInputRegisters(247, 27, 1));
        }

        [Fact]
        public void ReadsAndWritesCoils()
        {
            var store = new Datastore(3, 8, 16, 0, 0);
            store.DiscreteInputs[1] = true;
            var written = new List<(Old.ModbusDBTables, object)>();
            store.NewModBusValues = (id, table, address) => written.Add((table, address));
            var master = Connect(store);

            master.writeSingleCoil(3, 2, true);
            master.writeMultipleCoils(3, 8, new[] { true, false, true });

            Assert.Equal(new[] { false, false, true, false, false, false, false, false, true, false, true, false, false, false, false, false },
                master.readCoils(3, 0, 16));
            Assert.Equal(new[] { false, true, false, false, false, false, false, false }, master.readDiscreteInputs(3, 0, 8));
            Assert.Equal(new[] { (Old.ModbusDBTables.COIL_REGISTERS, (object)(ushort)2), (Old.ModbusDBTables.COIL_REGISTERS, (object)(ushort)8) }, written);
        }

        [Theory]
        [InlineData(new byte[] { 0x07 }, Old.Errors.EXCEPTION_ILLEGAL_FUNCTION)]
        [InlineData(new byte[] { 0x03, 0, 0, 0, 0 }, Old.Errors.EXCEPTION_ILLEGAL_DATA_VALUE)]
        [InlineData(new byte[] { 0x10, 0, 0, 0, 2, 4, 0, 1 }, Old.Errors.EXCEPTION_ILLEGAL_DATA_VALUE)]
        public void RefusesWhatItDoesNotServe(byte[] pdu, Old.Errors expected)
        {
            var master = Connect(new Datastore(1, 0, 0, 0, 10));

            Assert.Equal(pdu[0] | 0x80, master.writePDU(1, pdu)[0]);
            Assert.Equal(expected, ((Old.ModbusMaster)master).Error);
        }

        [Fact]
        public void UnknownUnitIdGetsNoReply()
        {
            var master = Connect(new Datastore(1, 0, 0, 0, 10));
            master.RxTimeout = 200;

            Assert.Null(master.readHoldingRegisters(2, 0, 1));
            Assert.Equal(Old.Errors.RX_TIMEOUT, ((Old.ModbusMaster)master).Error);
        }

        [Fact]
        public void TheSlaveOfGivenStoresListensOnTheModbusPortAndStops()
        {
            var fan = new DeviceFan(1, 19200, Parity.Even, StopBits.One, 8);
            var slave = new MBslave(new[] { fan.Store }).Slave;

            slave.StartListen();
            var master = new DranoDor.ModbusWiFi.ModbusMasterWiFi("127.0.0.1", 502, false);
            master.connect();
            Assert.Equal(fan.Store.InputRegisters.Take(2), master.readInputRegisters(1, 0, 2));
            master.disconnect();
            slave.StopListen();

            Assert.False(((ModbusSlaveTCP)slave).IsListening());
        }
    }
}
