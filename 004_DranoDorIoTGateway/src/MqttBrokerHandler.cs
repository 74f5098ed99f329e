using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.Models.MqttBroker;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.MqttBroker;
using DranoDor.IoT.MqttBroker.Enums;
using DranoDor.IoT.MqttBroker.Extensions;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;
using NLog;

namespace DranoDor.IoT.Gateway
{
    /// <summary>
    /// The gateway's end of a remote Modbus tunnel over an MQTT broker: it listens on a topic,
    /// acknowledges CONNECT and DISCONNECT, and runs each MB message on the worker of a port. An MB message
    /// carries "pdu" (hex), and may name "port" (identifier or alias; the first port otherwise) and
    /// "address" (the port's first device otherwise); the reply is an MB message with the answer's
    /// "pdu", or an ERROR.
    /// </summary>
    public class MqttBrokerHandler
    {
        private readonly Logger _logger;
        private readonly Dictionary<string, IModbusWorker> _workers;
        private readonly List<SettingPublishPort> _ports;
        /// <summary>
        /// Every read and change of _slaves takes its lock, since listening, disconnecting and
        /// SubscribedTopics can run on different threads.
        /// </summary>
        private readonly List<MqttBrokerSlave> _slaves = new List<MqttBrokerSlave>();

        public MqttBrokerHandler(Logger logger, Dictionary<string, IModbusWorker> workers, List<SettingPublishPort> ports)
        {
            _logger = logger;
            _workers = workers;
            _ports = ports;
        }

        /// <summary>
        /// The topics listened on, without suffix.
        /// </summary>
        public IEnumerable<string> SubscribedTopics
        {
            get
            {
                lock (_slaves)
                {
                    // Copied to a list inside the lock, so callers enumerate a snapshot and not
                    // the live list.
                    return _slaves.SelectMany(s => s.getSubscribedTopics(true)).ToList();
                }
            }
        }

        /// <summary>
        /// Joins the broker of the payload and listens on its topic.
        /// </summary>
        public async Task startListeningAsync(DirectMethodMqttBrokerPayload payload)
        {
            var slave = new MqttBrokerSlave(payload, _logger);
            // The handler is set before connecting, so messages that arrive as soon as listening
            // starts are handled.
            slave.setReceiveMessageHandler(receiveAsync);
            await slave.connectBrokerAsync();
            await slave.startListeningAsync(payload.Topic);
            // Added only after connecting and subscribing both succeed; if either throws, the
            // slave never enters the list.
            lock (_slaves)
            {
                _slaves.Add(slave);
            }
        }

        public void disconnectAll()
        {
            List<MqttBrokerSlave> slaves;
            lock (_slaves)
            {
                // Taken and cleared under the lock, then disconnected outside it, so a slow broker
                // does not hold the lock.
                slaves = _slaves.ToList();
                _slaves.Clear();
            }
            foreach (var slave in slaves)
            {
                try
                {
                    // Turned off first, so the disconnect is not undone by a reconnect.
                    slave.AutoReconnect = false;
                    slave.disconnectBrokerAsync().Wait();
                }
                catch (Exception ex)
                {
                    // A failing slave is logged and the others are still disconnected.
                    _logger.Warn(ex);
                }
            }
        }

        private async Task receiveAsync(object sender, DirectMethodMqttBrokerPayload setting, string topic, MqttBrokerMessage message)
        {
            var slave = (MqttBrokerSlave)sender;
            switch (message.Header.getFunction())
            {
                case MESSAGE_FUNCTIONS.CONNECT:
                case MESSAGE_FUNCTIONS.DISCONNECT:
                    await slave.publishAcknowledgeAsync(topic);
                    break;
                case MESSAGE_FUNCTIONS.MB:
                    string portName = value(message, "port");
                    // With no "port" the first port in the list is taken; otherwise the first
                    // whose identifier or alias matches.
                    var port = _ports.FirstOrDefault(p => portName == null || p.Identifier == portName || p.Alias == portName);
                    // Workers are keyed by identifier, so an alias match is looked up through
                    // port.Identifier.
                    if (port == null || !_workers.TryGetValue(port.Identifier, out var worker))
                    {
                        await slave.publishErrorAsync(topic, ERROR_CODES.ERROR_NO_ACTIVE_MB_CONNECTION, "Unknown port " + portName);
                        break;
                    }
                    string address = value(message, "address");
                    // An "address" must parse as a byte (0 to 255) or byte.Parse throws. With
                    // none, the port's first device is used, and First throws when the port has no
                    // devices.
                    var request = new ModbusData
                    {
                        Address = address != null ? byte.Parse(address) : port.Devices.First().Address,
                        PDU = Convert.FromHexString(message.Content["pdu"])
                    };
                    // The reply or error is published from the callback, on the same topic the
                    // request came in on.
                    worker.execute(this, request, async (IModbusWorker w, Guid id, Errors error, ModbusData response) =>
                    {
                        if (error != Errors.OK)
                        {
                            // Worker errors go out as ERROR_NO_ACTIVE_MB_CONNECTION, with the
                            // error's name as the text.
                            await slave.publishErrorAsync(topic, ERROR_CODES.ERROR_NO_ACTIVE_MB_CONNECTION, error.ToString());
                            return;
                        }
                        // The reply carries only "pdu", in the hex form Convert.ToHexString
                        // writes: upper case, no separators.
                        var reply = new MqttBrokerMessage { Content = new Dictionary<string, string> { ["pdu"] = Convert.ToHexString(response.PDU) } };
                        await slave.publishBrokerMessageAsync(topic, MESSAGE_FUNCTIONS.MB, reply);
                    });
                    break;
                default:
                    await slave.publishErrorAsync(topic, ERROR_CODES.ERROR, "Not supported function " + message.Header.Function);
                    break;
            }
        }

        /// <summary>
        /// Null when the message has no content or lacks the key, so callers treat both cases as
        /// absent.
        /// </summary>
        private static string value(MqttBrokerMessage message, string key)
        {
            return message.Content != null && message.Content.TryGetValue(key, out var text) ? text : null;
        }
    }
}
