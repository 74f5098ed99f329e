/*
 * Defines five client connection states; DISCONNECTED is value zero, the default.
 */
namespace DranoDor.IoT.MqttBroker.Enums
{
    public enum CLIENT_STATE
    {
        DISCONNECTED,
        CONNECTED,
        DISCONNECTING,
        CONNECTING,
        RECONNECTING
    }
}
