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
        OK = E.NO_ERROR,
        PROTO = E.WRONG_RESPONSE_FUNCTION_CODE,
        WRONG_RECV_FCT = E.WRONG_RESPONSE_FUNCTION_CODE,
        DATALENGTH = E.WRONG_RESPONSE_REGISTERS,
        ADDRESS = E.EXCEPTION_SERVER_DEVICE_FAILURE,
        VALIDATION_USER_CODE_ID = E.WRONG_RESPONSE_VALUE,
        DATA_IS_EMPTY = E.ZERO_REGISTERS_REQUESTED,
        DATA_IS_TOO_BIG = E.TOO_MANY_REGISTERS_REQUESTED,
        INVALID_DATA = E.WRONG_MESSAGE_LEN,
        OFFSET_OUT_OF_RANGE = E.WRONG_RESPONSE_SUB_FUNCTION_CODE,
        DATA_IS_ZERO = E.AUTHENTICATION_FAILED
    }
}
