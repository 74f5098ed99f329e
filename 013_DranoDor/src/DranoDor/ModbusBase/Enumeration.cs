namespace DranoDor.ModbusBase
{
    public enum ConnectionType { SERIAL_RTU, SERIAL_ASCII, TCP_IP, UDP_IP, RTU_TCP_IP = 5, BLE_TCP_IP, ONLY_PDU, MQTT };

    public enum DeviceType { MASTER, SLAVE };

    public enum ModbusDBTables { DISCRETE_INPUTS_REGISTERS, COIL_REGISTERS, INPUT_REGISTERS, HOLDING_REGISTERS };

    public enum ModbusSerialType { RTU, ASCII };

    public enum SendReceiveType { send, receive };

    public enum ModbusCodes {
        PDU = -1,
        READ_COILS = 1,
        READ_DISCRETE_INPUTS = 2,
        READ_HOLDING_REGISTERS = 3,
        READ_INPUT_REGISTERS = 4,
        WRITE_SINGLE_COIL = 5,
        WRITE_SINGLE_REGISTER = 6,
        READ_EXCEPTION_STATUS = 7,
        DIAGNOSTIC = 8,
        GET_COM_EVENT_COUNTER = 11,
        GET_COM_EVENT_LOG = 12,
        WRITE_MULTIPLE_COILS = 15,
        WRITE_MULTIPLE_REGISTERS = 16,
        REPORT_SLAVE_ID = 17,
        READ_FILE_RECORD = 20,
        WRITE_FILE_RECORD = 21,
        MASK_WRITE_REGISTER = 22,
        READ_WRITE_MULTIPLE_REGISTERS = 23,
        READ_FIFO_QUEUE = 24,
        READ_DEVICE_IDENTIFICATION = 43,
        ZA_USER_CODES = 103,
        ZA_AUTHENTIFICATION = 104,
        ZA_Menu_SYSTEM = 107,
        // The names 017 uses. A raw PDU goes out as it is (PDU); ReadDeviceIdentification is the MEI
        // type of FC 43 (sent as EncapsulatedInterfaceTransport); Undefined is no function.
        WritePDU = PDU,
        Undefined = 0,
        ReadCoils = READ_COILS,
        ReadDiscreteInputs = READ_DISCRETE_INPUTS,
        ReadHoldingRegisters = READ_HOLDING_REGISTERS,
        ReadInputRegisters = READ_INPUT_REGISTERS,
        WriteSingleCoil = WRITE_SINGLE_COIL,
        WriteSingleRegister = WRITE_SINGLE_REGISTER,
        ReadExceptionStatus = READ_EXCEPTION_STATUS,
        Diagnostic = DIAGNOSTIC,
        GetCommEventCounter = GET_COM_EVENT_COUNTER,
        GetCommEventLog = GET_COM_EVENT_LOG,
        WriteMultipleCoils = WRITE_MULTIPLE_COILS,
        WriteMultipleRegisters = WRITE_MULTIPLE_REGISTERS,
        ReadFileRecord = READ_FILE_RECORD,
        MaskWriteRegister = MASK_WRITE_REGISTER,
        ReadWriteMultipleRegisters = READ_WRITE_MULTIPLE_REGISTERS,
        ReadFIFOQueue = READ_FIFO_QUEUE,
        EncapsulatedInterfaceTransport = READ_DEVICE_IDENTIFICATION,
        ReadDeviceIdentification = 0x0E
    };

    public enum DiagnosticCodes
    {
        RETURN_QUERY_DATA = 0,
        RESTART_COMMUNICATIONS_OPTION = 1,
        RETURN_DIAGNOSTIC_REGISTER = 2,
        CHANGE_ASCII_INPUT_DELIMITER = 3,
        FORCE_LISTEN_ONLY_MODE = 4,
        CLEAR_COUNTERS_AND_DIAGNOSTIC_REGISTER = 10,
        RETURN_BUS_MESSAGE_COUNT = 11,
        RETURN_BUS_COMMUNICATION_ERROR_COUNT = 12,
        RETURN_BUS_EXCEPTION_ERROR_COUNT = 13,
        RETURN_SLAVE_MESSAGE_COUNT = 14,
        RETURN_SLAVE_NO_RESPONSE_COUNT = 15,
        RETURN_SLAVE_NAK_COUNT = 16,
        RETURN_SLAVE_BUSY_COUNT = 17,
        RETURN_BUS_CHARACTER_OVERRUN_COUNT = 18,
        CLEAR_OVERRUN_COUNTER_AND_FLAG = 19
    }

    public enum ReadDeviceIdCode
    {
        // The app's names of the same codes.
        BasicDeviceIdentification = basicDevice,
        RegularDeviceIdentification = regularDevice,
        ExtendedDeviceIdentification = extendedDevice,
        basicDevice =1,
        regularDevice = 2,
        extendedDevice = 3,
        specificIdentification = 4
    }

    public enum ZA_USER_CODES_FTP_Mode
    {
        READ = 1,
        WRITE = 2,
        APPEND = 3
    }
}
