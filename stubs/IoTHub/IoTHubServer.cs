// Stand-in for the Azure IoT hub (not rebuilt): an MQTTnet.Server broker on 127.0.0.1 in the IoT Hub
// topic layout, which the device client stand-in (stubs/Microsoft.Azure.Devices.Client) talks to. It
// keeps the events each device sends (devices/{id}/messages/events/), sends cloud-to-device messages
// (devices/{id}/messages/devicebound/) and invokes direct methods ($iothub/methods/POST/{name}/?$rid=,
// answered on $iothub/methods/res/{status}/?$rid=). Any device may connect.
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace IoTHub
{
    public sealed class IoTHubServer : IAsyncDisposable
    {
        private const string MethodTopic = "$iothub/methods/POST/";
        private readonly List<(string DeviceId, string Body)> _events = new();
        private readonly ConcurrentDictionary<string, (string DeviceId, TaskCompletionSource<(int, string)> Reply)> _calls = new();
        private MqttServer _server;
        private int _lastRequestId;

        public int Port { get; private set; }

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port, or at a free one for 0.
        /// </summary>
        public async Task StartAsync(int port = 0)
        {
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            Port = port;
            var options = new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointPort(port).Build();
            _server = new MqttServerFactory().CreateMqttServer(options);
            _server.InterceptingPublishAsync += OnPublishAsync;
            // A method call goes to the one device it is meant for.
            _server.InterceptingClientEnqueueAsync += e =>
            {
                if (e.ApplicationMessage.Topic.StartsWith(MethodTopic))
                {
                    e.AcceptEnqueue = _calls.TryGetValue(RequestId(e.ApplicationMessage.Topic), out var call) && call.DeviceId == e.ReceiverClientId;
                }
                return Task.CompletedTask;
            };
            await _server.StartAsync();
        }

        /// <summary>
        /// The first event the device has sent since the start that match accepts, waiting up to
        /// timeout for it; null if none came.
        /// </summary>
        public string WaitForEvent(string deviceId, Func<string, bool> match, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (_events)
            {
                for (int seen = 0; ; seen++)
                {
                    while (seen == _events.Count)
                    {
                        TimeSpan left = end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(_events, left))
                        {
                            return null;
                        }
                    }
                    if (_events[seen].DeviceId == deviceId && match(_events[seen].Body))
                    {
                        return _events[seen].Body;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a cloud-to-device message; fits CloudBackendServer.CloudToDevice.
        /// </summary>
        public void CloudToDevice(string deviceId, string json)
        {
            var message = new MqttApplicationMessageBuilder().WithTopic($"devices/{deviceId}/messages/devicebound/").WithPayload(json)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build();
            _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message), CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Invokes a direct method on a device: its status and payload, or 504 when it does not
        /// answer in time.
        /// </summary>
        public async Task<(int Status, string Payload)> InvokeMethodAsync(string deviceId, string methodName, string payload, TimeSpan timeout)
        {
            string requestId = Interlocked.Increment(ref _lastRequestId).ToString();
            var reply = new TaskCompletionSource<(int, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            _calls[requestId] = (deviceId, reply);
            var message = new MqttApplicationMessageBuilder().WithTopic($"{MethodTopic}{methodName}/?$rid={requestId}").WithPayload(payload).Build();
            await _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message), CancellationToken.None);
            if (await Task.WhenAny(reply.Task, Task.Delay(timeout)) != reply.Task)
            {
                _calls.TryRemove(requestId, out _);
                return (504, null);
            }
            return await reply.Task;
        }

        public async ValueTask DisposeAsync()
        {
            if (_server != null)
            {
                await _server.StopAsync();
                _server.Dispose();
            }
        }

        private static string RequestId(string topic)
        {
            return topic.Substring(topic.IndexOf("?$rid=") + 6);
        }

        private Task OnPublishAsync(InterceptingPublishEventArgs e)
        {
            string topic = e.ApplicationMessage.Topic;
            string body = Encoding.UTF8.GetString(e.ApplicationMessage.Payload.ToArray());
            if (topic.StartsWith("$iothub/methods/res/") && _calls.TryRemove(RequestId(topic), out var call))
            {
                call.Reply.TrySetResult((int.Parse(topic.Split('/')[3]), body));
            }
            else if (topic.StartsWith($"devices/{e.ClientId}/messages/events/"))
            {
                lock (_events)
                {
                    _events.Add((e.ClientId, body));
                    Monitor.PulseAll(_events);
                }
            }
            return Task.CompletedTask;
        }
    }
}
