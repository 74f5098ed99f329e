using System.Linq;

namespace DranoDor.IoT.MqttBroker.Enums
{
    /// <summary>
    /// Function names carried in a message header; getFunction parses header text against these
    /// member names, so renaming a member changes which text is accepted.
    /// </summary>
    public enum MESSAGE_FUNCTIONS
    {
        /// <summary>
        /// Call to an MB protocol function
        /// </summary>
        MB,

        /// <summary>
        /// Call to an CONNECT function
        /// Establish MQTT connection with the server
        /// </summary>
        CONNECT,

        /// <summary>
        /// Call to an DISCONNECT function
        /// Disconnect from MQTT server
        /// </summary>
        DISCONNECT,

        /// <summary>
        /// Call to an ERROR function
        /// </summary>
        ERROR,

        /// <summary>
        /// Call to an ACK function
        /// </summary>
        ACK,

        /// <summary>
        /// Call to an INTERFACES function
        /// </summary>
        INTERFACES
    }
}
