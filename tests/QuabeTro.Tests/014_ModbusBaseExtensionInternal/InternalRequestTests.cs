using System.Linq;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Extension.Internal;
using FanFirmware;
using Xunit;
using Old = ElbeVex.ModbusConnection;

namespace QuabeTro.Tests.ModbusBaseExtensionInternal
{
    public class InternalRequestTests
    {
        [Fact]
        public void PinUnlocksAreCheckedAgainstTheDeviceSettings()
        {
            var fan = new FanDevice(new FanSettings { Pin = 1234, MasterPin = 9999 });
            var master = fan.InProcessMaster();

            // A wrong PIN returns 0 and sets DATA_IS_ZERO, and the fan stays locked.
            Assert.Equal(0, master.zaAuthenticationUnlockWithPin(1, 4321));
            Assert.Equal(Errors.DATA_IS_ZERO, master.Error);
            Assert.False(fan.Unlocked);
            // The master PIN is checked against its own setting and unlocks the fan.
            Assert.Equal(1, master.zaAuthenticationUnlockWithMasterPin(1, 9999));
            Assert.Equal(Errors.OK, master.Error);
            Assert.True(fan.Unlocked);
        }

        [Fact]
        public void TheBootloaderStartsAndTakesAFirmwareDownloadOnlyWithItsCrc()
        {
            var fan = new FanDevice(new FanSettings());
            var master = fan.InProcessMaster();
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

            // On success the command is echoed back.
            Assert.Equal(BootloaderCommands.BL_CMD_START_BOOTLOADER, master.zaBootloaderCommand(1, BootloaderCommands.BL_CMD_START_BOOTLOADER));
            Assert.True(fan.InBootloader);
            // Blocks of 248 bytes: one full block, then the last 52 bytes passed with the block
            // size to finish the transfer.
            Assert.True(master.zaInitBootloaderFile(1, 248));
            Assert.True(master.zaWriteBootloaderFile(1, image.Take(248).ToArray()));
            Assert.True(master.zaWriteBootloaderFileFinishTransfer(1, image.Skip(248).ToArray(), 248));
            // A CRC over 299 of the 300 bytes fails with the CRC exception and keeps no firmware;
            // the full image is then accepted.
            Assert.False(master.zaWriteBootloaderFileFinishCRC(1, image.Take(299).ToArray()));
            Assert.Equal(Old.Errors.EXCEPTION_CRC_ERROR, (Old.Errors)master.Error);
            Assert.Null(fan.Firmware);
            Assert.True(master.zaWriteBootloaderFileFinishCRC(1, image));
            Assert.Equal(image, fan.Firmware);
        }
    }
}
