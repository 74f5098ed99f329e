using System.Collections.Generic;
using DranoDor.MBDeviceSimulator;
using DranoDor.ModbusBase;
using Xunit;
using Old = ElbeVex.ModbusConnection;

namespace QuabeTro.Tests.ModbusBase
{
    public class ModbusMasterTests
    {
        private static ModbusMasterSimulator Master() =>
            new ModbusMasterSimulator(new Dictionary<byte, Datastore> { { 1, new Datastore(1, 0, 0, 0, 200) } });

        [Fact]
        public void RequestChecksSetTheErrorsOfTheLowercaseApi()
        {
            var master = Master();

            // Modbus allows at most 125 registers per read, so 126 gives null and DATA_IS_TOO_BIG.
            Assert.Null(master.readHoldingRegisters(1, 0, 126));
            Assert.Equal(Errors.DATA_IS_TOO_BIG, master.Error);
            // A count of zero gives null and DATA_IS_EMPTY.
            Assert.Null(master.readInputRegisters(1, 0, 0));
            Assert.Equal(Errors.DATA_IS_EMPTY, master.Error);
        }

        [Fact]
        public void MenuPropertiesADeviceRefusesAreReportedAsAnError()
        {
            var master = Master();

            // This store holds no menu data, so the request is refused: null is returned and an
            // error is set.
            Assert.Null(master.GetMenuProperties(1, 0x0100, 0));
            Assert.NotEqual(Old.Errors.NO_ERROR, ((Old.ModbusMaster)master).Error);
        }

        [Fact]
        public void ErrorTextComesFromTheLanguageResources()
        {
            var master = Master();

            // The texts must match the language resources exactly, spelling included.
            Assert.Equal("SLAVE DEVICE BUSY", master.GetErrMsgString(Old.Errors.EXCEPTION_SERVER_DEVICE_BUSY));
            Assert.Equal("ACKNOLEDGE: Specialized use in conjunction with programming commands", master.GetErrMsgString(Old.Errors.EXCEPTION_ACKNOLEDGE));
        }

        [Fact]
        public void DeviceTextIsCodePage1252()
        {
            var master = Master();

            // In Windows-1252, Ä is 0xC4 and € is 0x80, each a single byte, and the conversion
            // must round-trip.
            Assert.Equal(new byte[] { 0xC4, 0x80, 0x41 }, master.convertFromUTF8toANSIByteArray("Ä€A"));
            Assert.Equal("Ä€A", master.convertFromByteArrayToUTF8(new byte[] { 0xC4, 0x80, 0x41 }));
        }
    }
}
