using System.Collections.Generic;
using System.IO.Ports;
using DranoDor.Exceptions;
using DranoDor.MBDeviceSimulator;
using DranoDor.ModbusBase;
using Xunit;

namespace QuabeTro.Tests.Exceptions
{
    public class ModbusExceptionTests
    {
        [Fact]
        public void MissingRegisterComesBackAsModbusExceptionWithItsMessage()
        {
            var fan = new DeviceFan(1, 19200, Parity.Even, StopBits.One, 8);
            var master = new ModbusMasterSimulator(new Dictionary<byte, Datastore> { { 1, fan.Store } });

            // Address 100 is not in the simulated fan's store, so the read fails and gives null;
            // the master keeps that error for the exception.
            Assert.Null(master.readHoldingRegisters(1, 100, 1));
            var exception = new ModbusException(master);
            // The master goes on: the exception still tells of the request that failed.
            Assert.NotNull(master.readHoldingRegisters(1, 2, 1));
            string text = exception.ToString();

            Assert.Contains("FunctionType:             READ_HOLDING_REGISTERS\n", text);
            Assert.Contains("SubFunction:              100\n", text);
            Assert.Contains("Error Message: ILLEGAL DATA ADDRESS\n", text);
        }
    }
}
