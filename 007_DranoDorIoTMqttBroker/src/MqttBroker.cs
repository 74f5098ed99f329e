/*
 * Wraps one MQTTnet client in a TLS connection whose settings come from a
 * DirectMethodMqttBrokerPayload. It tracks a connection state and can reconnect automatically
 * after an unplanned disconnect. It sends and receives JSON-encoded MqttBrokerMessage objects,
 * stamping each outgoing message with a header. Subclasses decide the topic suffixes and receive
 * the client's events through the abstract hooks. The usual order is to construct, connect,
 * subscribe and publish, and then disconnect. Incoming topics have their suffix removed before a
 * subclass sees them.
 */
using MQTTnet;
using newNLog = NLog;
using MQTTnet.Diagnostics.Logger;
using MQTTnet.Diagnostics;
using System;
using System.Threading.Tasks;
using MQTTnet.Protocol;
using System.Threading;
using System.Collections.Generic;
using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.Models.MqttBroker;
using Newtonsoft.Json;
using DranoDor.IoT.MqttBroker.Enums;
using DranoDor.IoT.MqttBroker.Extensions;

namespace DranoDor.IoT.MqttBroker
{
    public abstract class MqttBroker
    {
        private IMqttClient mqttClient;
        /// <summary>
        /// Holds the full topic names as subscribed, suffix included. Subscribe and unsubscribe
        /// change the list under a lock on it. The list keeps duplicates when a topic is subscribed
        /// twice.
        /// </summary>
        private List<String> subscribedTopics = new List<string>();
        /// <summary>
        /// Built once in createBroker and used for every explicit connect; auto-reconnect builds
        /// its own options.
        /// </summary>
        private MqttClientOptions Options { set; get; }
        /// <summary>
        /// These settings are passed unchanged to every hook, event and StateChanged call.
        /// </summary>
        private DirectMethodMqttBrokerPayload Setting = null;
        private MqttClientFactory factory = new MqttClientFactory();

        /// <summary>
        /// Set on the first connect so the client's event handlers are attached only once;
        /// attaching them again would run each handler several times per event.
        /// </summary>
        private bool handlersRegistered;
        private CLIENT_STATE _state;
        private Mutex mutex_state = new Mutex();
        /// <summary>
        /// Guarded by a System.Threading.Mutex, which the owning thread can re-enter. The setter
        /// raises StateChanged with the new value before storing it, so a handler on the same
        /// thread that reads ClientState still sees the old value.
        /// </summary>
        private CLIENT_STATE ClientState
        {
            get
            {
                try
                {
                    mutex_state.WaitOne();
                    return _state;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    mutex_state.ReleaseMutex();
                }
            }
            set
            {
                try
                {
                    mutex_state.WaitOne();
                    StateChanged?.Invoke(this, Setting, value);
                    _state = value;
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    mutex_state.ReleaseMutex();
                }
            }
        }
        public event DisconnectedHandler BrokerDisconnected;
        public event ConnectedHandler BrokerConnected;
        public event StateChangedHandler StateChanged;
        /// <summary>
        /// Both checks in the disconnect handler read this value, so setting it to false during the
        /// 5-second wait still stops the retry.
        /// </summary>
        public bool AutoReconnect { set; get; } = true;
        internal newNLog.Logger _logger;
        public MqttBroker(DirectMethodMqttBrokerPayload setting) : this(setting, newNLog.LogManager.GetCurrentClassLogger()) { }
        public MqttBroker(DirectMethodMqttBrokerPayload setting, newNLog.Logger logger)
        {
            _logger = logger;
            createBroker(setting);
        }
        public MqttBroker(string connectionString, int port, string user, string pwd) : this(connectionString, port, user, pwd, newNLog.LogManager.GetCurrentClassLogger()) { }
        public MqttBroker(string connectionString, int port, string user, string pwd, newNLog.Logger logger)
        {
            _logger = logger;
            createBroker(new DirectMethodMqttBrokerPayload()
            {
                ConnectionString = connectionString,
                Port = port,
                User = user,
                Pwd = pwd
            });
        }
        private void createBroker(DirectMethodMqttBrokerPayload setting)
        {
            // Each instance gets a random GUID client id and TLS. Clean session asks the broker to
            // drop session state from earlier connections.
            Options = new MqttClientOptionsBuilder().WithClientId(Guid.NewGuid().ToString()).WithTcpServer(setting.ConnectionString, setting.Port).WithCredentials(setting.User, setting.Pwd).WithTlsOptions(o => o.UseTls()).WithCleanSession(true).Build();
            Setting = setting;
            factory = new MqttClientFactory();
            // The MQTTnet event logger raises LogMessagePublished for library messages, which
            // Logger_LogMessagePublished forwards to NLog.
            var logger = new MqttNetEventLogger();
            logger.LogMessagePublished += Logger_LogMessagePublished;
            mqttClient = factory.CreateMqttClient(logger);
        }

        /// <summary>
        /// Only Info, Warning and Error are forwarded; any other level produces no output. Any
        /// failure while logging is caught and logged as an error.
        /// </summary>
        void Logger_LogMessagePublished(object sender, MqttNetLogMessagePublishedEventArgs e)
        {
            try
            {
                switch (e.LogMessage.Level)
                {
                    case MqttNetLogLevel.Info:
                        _logger.Info(e.LogMessage.Message);
                        break;
                    case MqttNetLogLevel.Warning:
                        _logger.Warn(e.LogMessage.Exception, e.LogMessage.Message);
                        break;
                    case MqttNetLogLevel.Error:
                        _logger.Error(e.LogMessage.Exception, e.LogMessage.Message);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// The first call attaches the disconnected, received and connected handlers, then
        /// connects. Later calls only connect. A refused connect throws through throwIfRefused.
        /// </summary>
        internal async Task connectBrokerInternalAsnyc(CancellationToken token)
        {
            // The state is set before the connect attempt, so a connect that throws leaves it at
            // CONNECTING.
            ClientState = CLIENT_STATE.CONNECTING;
            _logger.Info("Connecting...");

            if (handlersRegistered)
            {
                throwIfRefused(await mqttClient.ConnectAsync(Options, token).ConfigureAwait(true));
                return;
            }
            handlersRegistered = true;
            // The handlers are registered on the first call only; later calls just connect again.
            mqttClient.DisconnectedAsync += async e =>
            {
                if (e.Exception != null)
                {
                    _logger.Info(e.Exception, "Disconnected");
                }
                else
                {
                    _logger.Info("Disconnected");
                }
                // disconnectBrokerInternalAsnyc sets DISCONNECTING before disconnecting, so a
                // requested disconnect ends here as DISCONNECTED instead of reconnecting.
                if (!AutoReconnect || ClientState == CLIENT_STATE.DISCONNECTING)
                {
                    ClientState = CLIENT_STATE.DISCONNECTED;
                    disconnectedInternal(e, Setting);
                    BrokerDisconnected?.Invoke(this, Setting, e);
                    return;
                }
                ClientState = CLIENT_STATE.RECONNECTING;
                autoReconnectInternal(e, Setting);
                // After the 5-second pause the same check runs again, because a disconnect may
                // have been requested or AutoReconnect switched off in the meantime.
                await Task.Delay(TimeSpan.FromSeconds(5.0)).ConfigureAwait(true);
                if (!AutoReconnect || ClientState == CLIENT_STATE.DISCONNECTING)
                {
                    ClientState = CLIENT_STATE.DISCONNECTED;
                    disconnectedInternal(e, Setting);
                    BrokerDisconnected?.Invoke(this, Setting, e);
                    return;
                }

                try
                {
                    _logger.Info("Auto reconnect");
                    // The reconnect uses fresh options with a new GUID client id and
                    // CancellationToken.None, so it does not depend on the token of the original
                    // connect.
                    var _options = new MqttClientOptionsBuilder().WithClientId(Guid.NewGuid().ToString()).WithTcpServer(Setting.ConnectionString, Setting.Port).WithCredentials(Setting.User, Setting.Pwd).WithTlsOptions(o => o.UseTls()).Build();
                    throwIfRefused(await mqttClient.ConnectAsync(_options, CancellationToken.None).ConfigureAwait(true));
                }
                catch (Exception exception)
                {
                    // A failed reconnect is only logged. The state stays RECONNECTING unless a
                    // later client event changes it.
                    _logger.Error(exception, "Auto reconnect failed");
                }
            };

            mqttClient.ApplicationMessageReceivedAsync += async x =>
            {
                // The payload text is deserialized into MqttBrokerMessage. The suffix is stripped
                // from the topic before the hook runs, so "pump_SLAVE" arrives as "pump".
                var message = JsonConvert.DeserializeObject<MqttBrokerMessage>(x.ApplicationMessage.ConvertPayloadToString());
                receiveBrokerMessageInternal(Setting, removeTopicSuffix(x.ApplicationMessage.Topic), message);
            };

            // Runs on the first connect and after each successful auto-reconnect.
            mqttClient.ConnectedAsync += async e =>
            {
                ClientState = CLIENT_STATE.CONNECTED;
                _logger.Info("Connected");
                connectedInternal(e, Setting);
                BrokerConnected?.Invoke(this, Setting, e);
            };
            throwIfRefused(await mqttClient.ConnectAsync(Options, token).ConfigureAwait(true));

        }
        /// <summary>
        /// MQTTnet 5 returns a refused connect as its result; it is thrown as MQTTnet 3 did.
        /// </summary>
        private static void throwIfRefused(MqttClientConnectResult result)
        {
            // Any result code other than Success becomes an MqttConnectingFailedException that
            // names the code.
            if (result.ResultCode != MqttClientConnectResultCode.Success)
            {
                throw new MQTTnet.Adapter.MqttConnectingFailedException($"Connecting with MQTT server failed ({result.ResultCode}).", null);
            }
        }
        internal async Task disconnectBrokerInternalAsnyc()
        {
            // DISCONNECTING is set first so the disconnected handler reports DISCONNECTED and does
            // not reconnect.
            ClientState = CLIENT_STATE.DISCONNECTING;
            var topics = subscribedTopics;
            // ToArray takes a snapshot, because unsubscribeTopicInternalAsync removes entries from
            // this same list while the loop runs.
            foreach (string topic in topics.ToArray())
            {
                await unsubscribeTopicInternalAsync(topic, CancellationToken.None);
            }
            await mqttClient.DisconnectAsync();
        }
        internal async Task subscribeTopicInternalAsync(String topic, CancellationToken token)
        {
            // The topic is added to the list only after the broker subscribe completes without an
            // exception.
            await mqttClient.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(topic).Build());
            _logger.Info("Subscribed topic " + topic);
            lock (subscribedTopics)
            {
                subscribedTopics.Add(topic);
            }
        }
        internal async Task unsubscribeTopicInternalAsync(String topic, CancellationToken token)
        {
            await mqttClient.UnsubscribeAsync(topic).ConfigureAwait(true);
            _logger.Info("Unsubscribed topic " + topic);
            lock (subscribedTopics)
            {
                // List.Remove drops only the first matching entry and does nothing if the topic is
                // absent.
                subscribedTopics.Remove(topic);
            }
        }
        internal async Task publishBrokerMessageInternalAsync(String publisher, String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message, CancellationToken token)
        {
            // Any header the caller set is replaced. Function stores the enum name as text, and
            // the timestamp is UTC.
            message.Header = new MqttBrokerMessageHeader()
            {
                Function = function.ToString(),
                Publisher = publisher,
                Timestamp = DateTime.UtcNow,
                Version = 1
            };
            await publishBrokerMessagePrivateAsync(topic, message, token);
        }
        internal async Task publishErrorInternalAsync(String publisher, String topic, ERROR_CODES err, String msg, CancellationToken token)
        {
            MqttBrokerMessage message = new MqttBrokerMessage()
            {
                Header = new MqttBrokerMessageHeader()
                {
                    Function = MESSAGE_FUNCTIONS.ERROR.ToString(),
                    Publisher = publisher.ToString(),
                    Timestamp = DateTime.UtcNow,
                    Version = 1
                }
            };
            message.setErrorCode(err);
            // The message text is optional; null leaves it unset and sends only the error code.
            if (msg != null)
            {
                message.setErrorMessage(msg);
            }
            await publishBrokerMessagePrivateAsync(topic, message, token);
        }
        internal async Task publishAcknowledgeInternalAsync(String publisher, String topic, CancellationToken token)
        {
            // An acknowledge carries only the header and no body data.
            MqttBrokerMessage message = new MqttBrokerMessage()
            {
                Header = new MqttBrokerMessageHeader()
                {
                    Function = MESSAGE_FUNCTIONS.ACK.ToString(),
                    Publisher = publisher.ToString(),
                    Timestamp = DateTime.UtcNow,
                    Version = 1
                }
            };
            await publishBrokerMessagePrivateAsync(topic, message, token);
        }
        private async Task publishBrokerMessagePrivateAsync(String topic, MqttBrokerMessage message, CancellationToken token)
        {
            // Every message is sent with QoS ExactlyOnce and the retain flag set. With the retain
            // flag, the broker keeps the last message on each topic and delivers it to clients
            // that subscribe later.
            string json = JsonConvert.SerializeObject(message);
            var _message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(json)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                .WithRetainFlag(true)
                .Build();
            await mqttClient.PublishAsync(_message, token);
        }
        internal String removeTopicSuffix(string topic)
        {
            // Every occurrence anywhere in the topic is removed. For example, "line_MASTER"
            // becomes "line" and "a_SLAVE_MASTER" becomes "a".
            topic = topic.Replace("_MASTER", "");
            topic = topic.Replace("_SLAVE", "");
            return topic;
        }
        /// <summary>
        /// Reads the client's own connection flag, not ClientState.
        /// </summary>
        public Boolean IsConnected
        {
            get
            {
                return mqttClient.IsConnected;
            }
        }
        /// <summary>
        /// Returns a new list, so changes made by the caller do not affect the subscriptions being
        /// tracked.
        /// </summary>
        public List<String> getSubscribedTopics(Boolean withoutSuffix)
        {
            List<String> topics = new List<string>();
            foreach (var topic in subscribedTopics)
            {
                if (withoutSuffix)
                {
                    topics.Add(removeTopicSuffix(topic));
                }
                else
                {
                    topics.Add(topic);
                }
            }
            return topics;
        }
        /// <summary>
        /// The base class calls these hooks synchronously from inside the MQTTnet client's event
        /// handlers.
        /// </summary>
        internal abstract void receiveBrokerMessageInternal(DirectMethodMqttBrokerPayload setting, String topic, MqttBrokerMessage message);
        internal abstract void disconnectedInternal(MqttClientDisconnectedEventArgs message, DirectMethodMqttBrokerPayload setting);
        internal abstract void autoReconnectInternal(MqttClientDisconnectedEventArgs message, DirectMethodMqttBrokerPayload setting);
        internal abstract void connectedInternal(MqttClientConnectedEventArgs message, DirectMethodMqttBrokerPayload setting);

        public abstract Task connectBrokerAsync();
        public abstract Task connectBrokerAsync(CancellationToken token);
        public abstract Task disconnectBrokerAsync();
        public abstract Task disconnectBrokerAsync(CancellationToken token);
        public delegate Task ReceiveBrokerMessageHandler(object sender, DirectMethodMqttBrokerPayload setting, string topic, MqttBrokerMessage message);
        public abstract void setReceiveMessageHandler(ReceiveBrokerMessageHandler handler);
        public delegate Task DisconnectedHandler(object sender, DirectMethodMqttBrokerPayload setting, MqttClientDisconnectedEventArgs message);
        public abstract void setDisconnectedMessageHandler(DisconnectedHandler handler);
        public delegate Task ConnectedHandler(object sender, DirectMethodMqttBrokerPayload setting, MqttClientConnectedEventArgs message);
        public abstract void setConnectedMessageHandler(ConnectedHandler handler);
        public delegate void StateChangedHandler(object sender, DirectMethodMqttBrokerPayload setting, CLIENT_STATE state);
        public abstract void setAutoReconnectMessageHandler(DisconnectedHandler handler);
        public abstract Task publishErrorAsync(string topic, ERROR_CODES err, string msg);
        public abstract Task publishErrorAsync(string topic, ERROR_CODES err, string msg, CancellationToken token);
        public abstract Task publishAcknowledgeAsync(string topic);
        public abstract Task publishAcknowledgeAsync(string topic, CancellationToken token);
        public abstract Task publishBrokerMessageAsync(String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message);
        public abstract Task publishBrokerMessageAsync(String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message, CancellationToken token);

    }
}
