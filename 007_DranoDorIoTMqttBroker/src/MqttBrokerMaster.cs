/*
 * Implements the master side of a topic pairing. The master publishes to "<topic>_MASTER" and
 * listens on "<topic>_SLAVE", the reverse of MqttBrokerSlave. The added connectDeviceAsync
 * handshake sends CONNECT and waits for an ACK or ERROR reply. A temporary receive handler,
 * installed only during the handshake, reads that reply alongside the user's handler. All public
 * publish calls stamp this instance's GUID as publisher.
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
using DranoDor.IoT.MqttBroker.Extensions;

namespace DranoDor.IoT.MqttBroker
{
    public class MqttBrokerMaster : MqttBroker
    {
        /// <summary>
        /// Non-null only while connectDeviceAsync is waiting for a reply; its finally block clears
        /// it.
        /// </summary>
        private ReceiveBrokerMessageHandler receiveBrokerMessageHandler_connection;
        private ReceiveBrokerMessageHandler receiveBrokerMessageHandler;
        private DisconnectedHandler disconnectedHandler;
        private DisconnectedHandler autoReconnectHandler;
        private ConnectedHandler connectedHandler;
        /// <summary>
        /// A random id per instance, written into the Publisher field of every outgoing header.
        /// </summary>
        private String publisherId = Guid.NewGuid().ToString();
        public MqttBrokerMaster(DirectMethodMqttBrokerPayload setting) : base(setting) { }
        public MqttBrokerMaster(DirectMethodMqttBrokerPayload setting, newNLog.Logger logger) : base(setting, logger) { }
        public MqttBrokerMaster(string connectionString, int port, string user, string pwd) : base(connectionString, port, user, pwd) { }
        public MqttBrokerMaster(string connectionString, int port, string user, string pwd, newNLog.Logger logger) : base(connectionString, port, user, pwd, logger) { }
        /// <summary>
        /// For example, "valve" is published as "valve_MASTER".
        /// </summary>
        private String getTopicPublish(string topic)
        {
            return topic + "_MASTER";
        }
        /// <summary>
        /// For example, replies for "valve" are read from "valve_SLAVE".
        /// </summary>
        private String getTopicSubscribe(string topic)
        {
            return topic + "_SLAVE";
        }
        /// <summary>
        /// The handshake handler and the user handler both receive every message. The Tasks they
        /// return are not awaited.
        /// </summary>
        internal override void receiveBrokerMessageInternal(DirectMethodMqttBrokerPayload setting, string topic, MqttBrokerMessage message)
        {
            receiveBrokerMessageHandler_connection?.Invoke(this, setting, topic, message);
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
        public async Task connectDeviceAsync(String topic)
        {
            await connectDeviceAsync(topic, CancellationToken.None);
        }
        /// <summary>
        /// Handshake: subscribe to the reply topic, send CONNECT, then wait up to 10 seconds for
        /// an ACK or ERROR message on the reply topic.
        /// </summary>
        public async Task connectDeviceAsync(String topic, CancellationToken token)
        {
            // The master subscribes to the reply topic before sending CONNECT so that a fast reply
            // is not missed. The subscription remains after the handshake, so later slave messages
            // reach the user handler.
            await subscribeTopicInternalAsync(getTopicSubscribe(topic), token);
            try
            {
                String _topic;
                MqttBrokerMessage result = null;
                // Only an ACK or ERROR on the reply topic completes the wait; the last one to
                // arrive before the loop checks wins.
                receiveBrokerMessageHandler_connection = (object sender, DirectMethodMqttBrokerPayload setting, string top, MqttBrokerMessage message) =>
                {
                    return Task.Run(() =>
                    {
                        // The base class strips the suffix before dispatch, so comparing against
                        // the plain topic name matches replies from "<topic>_SLAVE".
                        if (top == topic
                            && (message.Header.getFunction() == MESSAGE_FUNCTIONS.ACK
                                || message.Header.getFunction() == MESSAGE_FUNCTIONS.ERROR))
                        {
                            _topic = top;
                            result = message;
                        }
                    });
                };
                // The CONNECT message has an empty body; publishBrokerMessageInternalAsync fills
                // in the header.
                await publishBrokerMessageInternalAsync(publisherId, getTopicPublish(topic), MESSAGE_FUNCTIONS.CONNECT, new MqttBrokerMessage(), token);
                // The deadline is 10 seconds ahead, and the loop checks every 100 ms, giving about
                // 100 checks before TimeoutException.
                DateTime time = DateTime.UtcNow.AddSeconds(10);
                while (result == null)
                {
                    if (time < DateTime.UtcNow)
                    {
                        throw new TimeoutException("Timeout while connecting device");
                    }
                    Task.Delay(100).Wait();
                }
                // An ACK only logs a message, while an ERROR reply becomes an exception for the
                // caller.
                if (result.Header.getFunction() == MESSAGE_FUNCTIONS.ACK)
                {
                    _logger.Info("Device connected");
                }
                else if (result.Header.getFunction() == MESSAGE_FUNCTIONS.ERROR)
                {
                    throw new Exception("Error while connecting device");
                }

            }
            finally
            {
                // Runs on success, timeout and error alike, so later messages reach only the user
                // handler.
                receiveBrokerMessageHandler_connection = null;
            }
        }
        public async Task disconnectDeviceAsync(String topic)
        {
            await disconnectDeviceAsync(topic, CancellationToken.None);
        }
        public async Task disconnectDeviceAsync(String topic, CancellationToken token)
        {
            // Sends DISCONNECT and returns without waiting for a reply or unsubscribing from the
            // reply topic.
            await publishBrokerMessageInternalAsync(publisherId, getTopicPublish(topic), MESSAGE_FUNCTIONS.DISCONNECT, new MqttBrokerMessage(), token);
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
            // Errors, acknowledges and messages from the master all go to "<topic>_MASTER".
            return publishErrorInternalAsync(publisherId, getTopicPublish(topic), err, msg, token);
        }
        public override Task publishAcknowledgeAsync(String topic)
        {
            return publishAcknowledgeAsync(topic, CancellationToken.None);
        }
        public override Task publishAcknowledgeAsync(String topic, CancellationToken token)
        {
            return publishAcknowledgeInternalAsync(publisherId, getTopicPublish(topic), token);
        }
        public override Task publishBrokerMessageAsync(String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message)
        {
            return publishBrokerMessageAsync(topic, function, message, CancellationToken.None);
        }
        public override Task publishBrokerMessageAsync(String topic, MESSAGE_FUNCTIONS function, MqttBrokerMessage message, CancellationToken token)
        {
            return publishBrokerMessageInternalAsync(publisherId, getTopicPublish(topic), function, message, token);
        }
    }
}
