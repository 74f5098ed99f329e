/*
 * Implements the slave side of a topic pairing, mirroring MqttBrokerMaster. The slave listens on
 * "<topic>_MASTER" and publishes on "<topic>_SLAVE". Instead of a handshake, startListeningAsync
 * and stopListeningAsync subscribe and unsubscribe the master's topic. Incoming messages,
 * including the master's CONNECT and DISCONNECT, go only to the handler set with
 * setReceiveMessageHandler. An acknowledge from publishAcknowledgeAsync is what completes the
 * master's connectDeviceAsync wait.
 */
using MQTTnet;
using newNLog = NLog;
using MQTTnet.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Threading;
using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.Models.MqttBroker;
using Newtonsoft.Json;
using DranoDor.IoT.MqttBroker.Enums;

namespace DranoDor.IoT.MqttBroker
{
    public class MqttBrokerSlave : MqttBroker
    {
        private ReceiveBrokerMessageHandler receiveBrokerMessageHandler;
        private DisconnectedHandler disconnectedHandler;
        private DisconnectedHandler autoReconnectHandler;
        private ConnectedHandler connectedHandler;
        /// <summary>
        /// A random id per instance, written into the Publisher field of every outgoing header.
        /// </summary>
        private String publisherId = Guid.NewGuid().ToString();
        public MqttBrokerSlave(DirectMethodMqttBrokerPayload setting) : base(setting) { }
        public MqttBrokerSlave(DirectMethodMqttBrokerPayload setting, newNLog.Logger logger) : base(setting, logger) { }
        public MqttBrokerSlave(string connectionString, int port, string user, string pwd) : base(connectionString, port, user, pwd) { }
        public MqttBrokerSlave(string connectionString, int port, string user, string pwd, newNLog.Logger logger) : base(connectionString, port, user, pwd, logger) { }
        /// <summary>
        /// For example, "valve" is published as "valve_SLAVE", the topic the master listens on.
        /// </summary>
        private String getTopicPublish(string topic)
        {
            return topic + "_SLAVE";
        }
        /// <summary>
        /// For example, listening for "valve" subscribes to "valve_MASTER", where the master
        /// publishes.
        /// </summary>
        private String getTopicSubscribe(string topic)
        {
            return topic + "_MASTER";
        }
        /// <summary>
        /// Only the user handler is called; the slave has no handshake handler of its own.
        /// </summary>
        internal override void receiveBrokerMessageInternal(DirectMethodMqttBrokerPayload setting, string topic, MqttBrokerMessage message)
        {
            receiveBrokerMessageHandler?.Invoke(this, setting, topic, message);
        }
        internal override void disconnectedInternal(MqttClientDisconnectedEventArgs message, DirectMethodMqttBrokerPayload setting)
        {
            disconnectedHandler?.Invoke(this, setting, message);
        }
        internal override void autoReconnectInternal(MqttClientDisconnectedEventArgs message, DirectMethodMqttBrokerPayload setting)
        {
            autoReconnectHandler?.Invoke(this, setting, message);
        }
        internal override void connectedInternal(MqttClientConnectedEventArgs message, DirectMethodMqttBrokerPayload setting)
        {
            connectedHandler?.Invoke(this, setting, message);
        }
        public override async Task connectBrokerAsync()
        {
            await connectBrokerAsync(CancellationToken.None);
        }
        public override async Task connectBrokerAsync(CancellationToken token)
        {
            await connectBrokerInternalAsnyc(token);
        }
        public override async Task disconnectBrokerAsync()
        {
            await disconnectBrokerAsync(CancellationToken.None);
        }
        public override async Task disconnectBrokerAsync(CancellationToken token)
        {
            await disconnectBrokerInternalAsnyc();
        }
        public async Task startListeningAsync(String topic)
        {
            await startListeningAsync(topic, CancellationToken.None);
        }
        public async Task startListeningAsync(String topic, CancellationToken token)
        {
            // The base class records the suffixed topic, so getSubscribedTopics(true) returns the
            // plain name.
            await subscribeTopicInternalAsync(getTopicSubscribe(topic), token);
        }
        public async Task stopListeningAsync(String topic)
        {
            await stopListeningAsync(topic, CancellationToken.None);
        }
        public async Task stopListeningAsync(String topic, CancellationToken token)
        {
            // Removes the broker subscription and the matching recorded entry.
            await unsubscribeTopicInternalAsync(getTopicSubscribe(topic), token);
        }
        /// <summary>
        /// Each setter replaces the single stored handler; passing null removes it.
        /// </summary>
        public override void setReceiveMessageHandler(ReceiveBrokerMessageHandler handler)
        {
            receiveBrokerMessageHandler = handler;
        }
        public override void setDisconnectedMessageHandler(DisconnectedHandler handler)
        {
            disconnectedHandler = handler;
        }
        public override void setConnectedMessageHandler(ConnectedHandler handler)
        {
            connectedHandler = handler;
        }
        public override void setAutoReconnectMessageHandler(DisconnectedHandler handler)
        {
            autoReconnectHandler = handler;
        }
        public override Task publishErrorAsync(String topic, ERROR_CODES err, String msg)
        {
            return publishErrorAsync(topic, err, msg, CancellationToken.None);
        }
        public override Task publishErrorAsync(String topic, ERROR_CODES err, String msg, CancellationToken token)
        {
            return publishErrorInternalAsync(publisherId, getTopicPublish(topic), err, msg, token);
        }
        public override Task publishAcknowledgeAsync(String topic)
        {
            return publishAcknowledgeAsync(topic, CancellationToken.None);
        }
        public override Task publishAcknowledgeAsync(String topic, CancellationToken token)
        {
            // The acknowledge is sent to "<topic>_SLAVE" and arrives at the master stripped to
            // "<topic>", which matches its handshake check.
            return publishAcknowledgeInternalAsync(publisherId, getTopicPublish(topic), token);
        }
        public override Task publishBrokerMessageAsync(String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message)
        {
            return publishBrokerMessageAsync(topic, function, message, CancellationToken.None);
        }
        public override Task publishBrokerMessageAsync(String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message, CancellationToken token)
        {
            // The header, including this slave's publisherId, replaces any header already on the
            // message.
            return publishBrokerMessageInternalAsync(publisherId, getTopicPublish(topic), function, message, token);
        }
    }
}
