using E = ElbeVex.ModbusConnection.Errors;

namespace DranoDor.ModbusBase
{
    /// <summary>
    /// Errors of the lowercase master API. ModbusMaster keeps one error field for both APIs, so each
    /// member has the value of the ElbeVex error that the same check sets; other ElbeVex errors
    /// (timeouts, exception replies) keep their ElbeVex values.
    /// </summary>
    public enum Errors
    {
        OK = (int)E.NO_ERROR,
        PROTO = (int)E.WRONG_RESPONSE_FUNCTION_CODE,
        WRONG_RECV_FCT = (int)E.WRONG_RESPONSE_FUNCTION_CODE,
        DATALENGTH = (int)E.WRONG_RESPONSE_REGISTERS,
        ADDRESS = (int)E.EXCEPTION_SERVER_DEVICE_FAILURE,
        VALIDATION_USER_CODE_ID = (int)E.WRONG_RESPONSE_VALUE,
        DATA_IS_EMPTY = (int)E.ZERO_REGISTERS_REQUESTED,
        DATA_IS_TOO_BIG = (int)E.TOO_MANY_REGISTERS_REQUESTED,
        INVALID_DATA = (int)E.WRONG_MESSAGE_LEN,
        OFFSET_OUT_OF_RANGE = (int)E.WRONG_RESPONSE_SUB_FUNCTION_CODE,
        DATA_IS_ZERO = (int)E.AUTHENTICATION_FAILED
    }
}
