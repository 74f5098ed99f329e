namespace DranoDor.IoT.MqttBroker.Enums
{
    /// <summary>
    /// Stored in Content by name, so renaming a member breaks parsing of messages that use the old
    /// name.
    /// </summary>
    public enum ERROR_CODES
    {
        /// <summary>
        /// Something went wrong!
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// Everything is OK
        /// </summary>
        OK,

        /// <summary>
        /// General error
        /// </summary>
        ERROR,

        /// <summary>
        /// General error: ERROR_CONNECT_BROKER
        /// </summary>
        ERROR_CONNECT_BROKER,

        /// <summary>
        /// General error: ERROR_NO_ACTIVE_MB_CONNECTION
        /// </summary>
        ERROR_NO_ACTIVE_MB_CONNECTION,
    }    
}
