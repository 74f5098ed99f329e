// Stand-in for Microsoft.Azure.Devices.Client (the Azure IoT Hub device SDK, not served): the device
// client that the gateway (004) and the app call, handed on to an MQTTnet 5 client in the IoT Hub
// topic layout. Every transport type goes over MQTT on TCP to the hub the connection string names
// (HostName, and Port, which the backend stand-in adds); the shared access key is sent as the password.
using System;
using System.Buffers;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;

namespace Microsoft.Azure.Devices.Client
{
    public enum ConnectionStatus
    {
        Connected,
        Disconnected_Retrying,
        Disabled
    }

    public enum ConnectionStatusChangeReason
    {
        Connection_Ok,
        Expired_SAS_Token,
        Device_Disabled,
        Bad_Credential,
        Retry_Expired,
        No_Network,
        Communication_Error,
        Client_Close
    }

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);

    public delegate Task<MethodResponse> MethodCallback(MethodRequest methodRequest, object userContext);

    /// <summary>
    /// One device's connection to the hub. It opens on OpenAsync or on the first call that needs
    /// the hub; cloud-to-device messages wait for ReceiveAsync, direct methods go to the default
    /// method handler.
    /// </summary>
    public sealed class DeviceClient : IDisposable
    {
        private const string MethodTopic = "$iothub/methods/POST/";
        private readonly IMqttClient _mqtt = new MqttClientFactory().CreateMqttClient();
        private readonly SemaphoreSlim _opening = new SemaphoreSlim(1, 1);
        private readonly MqttClientOptions _options;
        private readonly string _deviceId;
        private Channel<Message> _received = Channel.CreateUnbounded<Message>();
        private ConnectionStatusChangesHandler _statusHandler;
        private MethodCallback _methodHandler;
        private object _methodContext;
        private bool _closing;

        private DeviceClient(string host, int port, string deviceId, string key, ITransportSettings[] settings)
        {
            _deviceId = deviceId;
            var builder = new MqttClientOptionsBuilder().WithTcpServer(host, port).WithClientId(deviceId).WithCredentials(host + "/" + deviceId, key);
            var mqttSettings = settings?.OfType<Transport.Mqtt.MqttTransportSettings>().FirstOrDefault();
            if (mqttSettings != null && mqttSettings.KeepAliveInSeconds > 0)
            {
                builder.WithKeepAlivePeriod(TimeSpan.FromSeconds(mqttSettings.KeepAliveInSeconds));
            }
            _options = builder.Build();
            _mqtt.ApplicationMessageReceivedAsync += OnReceivedAsync;
            // Reports Disconnected_Retrying but starts no retry, unlike the SDK, whose default
            // retry policy reconnects. Here the connection opens again only on OpenAsync or on the
            // next call that needs the hub.
            _mqtt.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected && !_closing)
                {
                    _statusHandler?.Invoke(ConnectionStatus.Disconnected_Retrying, ConnectionStatusChangeReason.Communication_Error);
                }
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Time allowed to open and to send an event.
        /// </summary>
        public uint OperationTimeoutInMilliseconds { get; set; } = 240000;

        public static DeviceClient CreateFromConnectionString(string connectionString)
        {
            return CreateFromConnectionString(connectionString, null);
        }

        /// <summary>
        /// Reads HostName, Port (8883 when absent), DeviceId and SharedAccessKey.
        /// </summary>
        public static DeviceClient CreateFromConnectionString(string connectionString, ITransportSettings[] transportSettings)
        {
            var parts = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
            int port = parts.TryGetValue("Port", out var text) ? int.Parse(text) : 8883;
            return new DeviceClient(parts["HostName"], port, parts["DeviceId"], parts["SharedAccessKey"], transportSettings);
        }

        public static DeviceClient Create(string hostname, IAuthenticationMethod authenticationMethod, ITransportSettings[] transportSettings)
        {
            // Only a registry symmetric key is accepted here; any other authentication method
            // throws InvalidCastException, where the SDK also takes SAS tokens and X.509
            // certificates.
            var key = (DeviceAuthenticationWithRegistrySymmetricKey)authenticationMethod;
            return CreateFromConnectionString($"HostName={hostname};DeviceId={key.DeviceId};SharedAccessKey={key.Key}", transportSettings);
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            _statusHandler = statusChangesHandler;
        }

        public Task OpenAsync()
        {
            return OpenAsync(CancellationToken.None);
        }

        private async Task OpenAsync(CancellationToken token)
        {
            await _opening.WaitAsync(token);
            try
            {
                if (_mqtt.IsConnected)
                {
                    return;
                }
                _closing = false;
                _received = Channel.CreateUnbounded<Message>();
                using var timeout = Timeout(token);
                var result = await _mqtt.ConnectAsync(_options, timeout.Token);
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                {
                    throw new Exceptions.IotHubCommunicationException("The hub refused the connection: " + result.ResultCode);
                }
                await _mqtt.SubscribeAsync($"devices/{_deviceId}/messages/devicebound/#", MqttQualityOfServiceLevel.AtLeastOnce, token);
                await _mqtt.SubscribeAsync(MethodTopic + "#", MqttQualityOfServiceLevel.AtMostOnce, token);
            }
            finally
            {
                _opening.Release();
            }
            _statusHandler?.Invoke(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
        }

        public async Task CloseAsync()
        {
            _closing = true;
            _received.Writer.TryComplete();
            if (_mqtt.IsConnected)
            {
                await _mqtt.DisconnectAsync(new MqttClientDisconnectOptionsBuilder().Build(), CancellationToken.None);
            }
            _statusHandler?.Invoke(ConnectionStatus.Disabled, ConnectionStatusChangeReason.Client_Close);
        }

        public Task SendEventAsync(Message message)
        {
            return SendEventAsync(message, CancellationToken.None);
        }

        /// <summary>
        /// Publishes to devices/{id}/messages/events/ with the content type and encoding in the
        /// topic's property bag.
        /// </summary>
        public async Task SendEventAsync(Message message, CancellationToken cancellationToken)
        {
            await OpenAsync(cancellationToken);
            string properties = string.Join("&", new[] { ("$.ct", message.ContentType), ("$.ce", message.ContentEncoding) }
                .Where(p => p.Item2 != null).Select(p => p.Item1 + "=" + Uri.EscapeDataString(p.Item2)));
            using var timeout = Timeout(cancellationToken);
            await _mqtt.PublishAsync(new MqttApplicationMessageBuilder().WithTopic($"devices/{_deviceId}/messages/events/{properties}")
                .WithPayload(message.GetBytes()).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build(), timeout.Token);
        }

        /// <summary>
        /// The next cloud-to-device message; it is acknowledged to the hub by CompleteAsync.
        /// </summary>
        public async Task<Message> ReceiveAsync(CancellationToken cancellationToken)
        {
            await OpenAsync(cancellationToken);
            return await _received.Reader.ReadAsync(cancellationToken);
        }

        public Task CompleteAsync(Message message, CancellationToken cancellationToken)
        {
            return message.Acknowledge?.Invoke(cancellationToken) ?? Task.CompletedTask;
        }

        public async Task SetMethodDefaultHandlerAsync(MethodCallback methodHandler, object userContext)
        {
            _methodHandler = methodHandler;
            _methodContext = userContext;
            await OpenAsync(CancellationToken.None);
        }

        public void Dispose()
        {
            _mqtt.Dispose();
        }

        private CancellationTokenSource Timeout(CancellationToken token)
        {
            var source = CancellationTokenSource.CreateLinkedTokenSource(token);
            source.CancelAfter(TimeSpan.FromMilliseconds(OperationTimeoutInMilliseconds));
            return source;
        }

        private Task OnReceivedAsync(MqttApplicationMessageReceivedEventArgs e)
        {
            string topic = e.ApplicationMessage.Topic;
            byte[] payload = e.ApplicationMessage.Payload.ToArray();
            if (topic.StartsWith(MethodTopic))
            {
                Task.Run(() => AnswerMethodAsync(topic, payload));
            }
            else
            {
                e.AutoAcknowledge = false;
                _received.Writer.TryWrite(new Message(payload) { Acknowledge = e.AcknowledgeAsync });
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs $iothub/methods/POST/{name}/?$rid={id} on the default handler (501 without one, 500
        /// when it throws) and answers on $iothub/methods/res/{status}/?$rid={id}.
        /// </summary>
        private async Task AnswerMethodAsync(string topic, byte[] payload)
        {
            string[] call = topic.Substring(MethodTopic.Length).Split("/?$rid=");
            MethodResponse response;
            try
            {
                response = _methodHandler == null ? new MethodResponse(501) : await _methodHandler(new MethodRequest(call[0], payload), _methodContext);
            }
            catch (Exception)
            {
                response = new MethodResponse(500);
            }
            await _mqtt.PublishAsync(new MqttApplicationMessageBuilder().WithTopic($"$iothub/methods/res/{response.Status}/?$rid={call[1]}")
                .WithPayload(response.Result ?? Array.Empty<byte>()).Build(), CancellationToken.None);
        }
    }
}
