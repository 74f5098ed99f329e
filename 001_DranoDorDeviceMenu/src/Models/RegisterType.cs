namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// The values equal the Modbus read function codes for coils, holding registers and input
    /// registers.
    /// </summary>
    public enum REGISTER_TYPE
    {
        COIL = 1,
        HOLDING = 3,
        INPUT = 4,
        // The app's names; a value is the function code that reads the register (see ModbusFunction).
        // The names above come first, so ToString (stored by LiteDBService) keeps giving them.
        DiscreteInput = 2,
        HoldingRegister = HOLDING,
        HOLDING_REGISTERS = HOLDING,
        InputRegister = INPUT,
        INPUT_REGISTER = INPUT
    }

    public enum MENU_TYPE
    {
        MENU = 1,
        PARAMETER = 2,
        LANGUAGE = 3,
        EVENTS = 4,
        RESET = 5,
        BACKGROUND_LIGHT = 6,
        EMBEDDED_MENU = 7,
        READ_DEVICE_IDENTIFICATION = 8
    }

}
