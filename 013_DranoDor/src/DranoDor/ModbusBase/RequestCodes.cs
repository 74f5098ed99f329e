namespace DranoDor.ModbusBase
{
    // Codes of the vendor requests; the values are the bytes the ElbeVex master sends for the same
    // requests (AuthenticateDevice, ZA_USER_CODES_SaveParameterSetIdAndIndex, the bootloader download).

    public enum FUNCTION_CODES { CUSTOM_FUNCTION_CODE_1 = 0x68, CUSTOM_FUNCTION_CODE_3 = 0x67 }

    public enum SUBFUNCTIONS_CRYPTOGRAPHY { AUTHENTICATION = 0x7A }

    public enum AUTHENTICATION_SUBFUNCTIONS { CHECK_PIN = 0x01 }

    public enum SUBFUNCTIONS_PARAMETERSPACE { USER_CODES_AND_SEG_INDEX = 0x55 }

    public enum ZA_USER_CODES { ID_AND_INDEX = 0x01 }

    public enum SUBFUNCTIONS_FILE_TRANSFER { BEGIN_DOWNLOAD = 0x0A }

    /// <summary>Commands of the bootloader command request (0x67 0x55 0xA0, zaBootloaderCommand).</summary>
    public static class BootloaderCommands
    {
        public const ushort BL_CMD_START_BOOTLOADER = 1;
    }
}
