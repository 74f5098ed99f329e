namespace DranoDor.ModBusBase
{
    /// <summary>
    /// Interface to route a Modbus query through an external connection
    /// </summary>
    public interface IModBusExternalQuery
    {
        /// <summary>
        /// Sends the buffer and returns the received answer
        /// </summary>
        byte[] ExternalQuery(byte[] sendBuffer, ref global::ElbeVex.ModbusConnection.Errors state);
    }
}
