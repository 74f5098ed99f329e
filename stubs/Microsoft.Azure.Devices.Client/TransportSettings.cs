// Stand-in for Microsoft.Azure.Devices.Client (the Azure IoT Hub device SDK, not served): transport
// and authentication settings, the retry policy interface and the communication exception that the
// gateway (004) names. The DeviceClient stand-in takes the MQTT keep-alive from them; every
// transport goes over MQTT on TCP.
using System;
using System.Net;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Amqp_Tcp_Only,
        Mqtt_WebSocket_Only
    }

    public interface ITransportSettings
    {
    }

    public sealed class AmqpTransportSettings : ITransportSettings
    {
        public AmqpTransportSettings(TransportType transportType)
        {
        }
    }

    public interface IAuthenticationMethod
    {
    }

    public sealed class DeviceAuthenticationWithRegistrySymmetricKey : IAuthenticationMethod
    {
        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            DeviceId = deviceId;
            Key = key;
        }

        public string DeviceId { get; }

        public string Key { get; }
    }

    public interface IRetryPolicy
    {
        bool ShouldRetry(int currentRetryCount, Exception lastException, out TimeSpan retryInterval);
    }
}

namespace Microsoft.Azure.Devices.Client.Transport.Mqtt
{
    public sealed class MqttTransportSettings : ITransportSettings
    {
        public MqttTransportSettings(TransportType transportType)
        {
        }

        public TimeSpan DefaultReceiveTimeout { get; set; }

        public int KeepAliveInSeconds { get; set; }

        public IWebProxy Proxy { get; set; }
    }
}

namespace Microsoft.Azure.Devices.Client.Exceptions
{
    public class IotHubCommunicationException : Exception
    {
        public IotHubCommunicationException(string message) : base(message)
        {
        }
    }
}
