using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoDor.IoT.Models.MqttBroker;
using DranoDor.IoT.MqttBroker;
using DranoDor.IoT.MqttBroker.Enums;
using DranoDor.IoT.MqttBroker.Extensions;
using Xunit;

namespace QuabeTro.Tests.IoTMqttBroker
{
    public class MqttBrokerTests
    {
        /// <summary>
        /// A device side that acknowledges CONNECT, answers one Modbus request and reports an
        /// error for any other.
        /// </summary>
        private static async Task<MqttBrokerSlave> StartSlaveAsync(TestBroker broker, bool refuseConnect = false)
        {
            var slave = new MqttBrokerSlave(broker.Payload());
            slave.setReceiveMessageHandler(async (sender, setting, topic, message) =>
            {
                // With refuseConnect set, CONNECT falls through to the error branch, which is how
                // the master's device connect is made to fail.
                if (message.Header.getFunction() == MESSAGE_FUNCTIONS.CONNECT && !refuseConnect)
                {
                    await slave.publishAcknowledgeAsync(topic);
                }
                else if (message.Header.getFunction() == MESSAGE_FUNCTIONS.MB && message.Content["pdu"] == "0300000001")
                {
                    // Only this exact request gets a reply. Any other PDU gets the error below,
                    // and the second half of the tunnel test relies on that.
                    await slave.publishBrokerMessageAsync(topic, MESSAGE_FUNCTIONS.MB, new MqttBrokerMessage { Content = new Dictionary<string, string> { ["pdu"] = "03020064" } });
                }
                else
                {
                    await slave.publishErrorAsync(topic, ERROR_CODES.ERROR_NO_ACTIVE_MB_CONNECTION, "port closed");
                }
            });
            // The broker connection must exist before listening on the device topic.
            await slave.connectBrokerAsync();
            // Listens on the topic the master later connects to.
            await slave.startListeningAsync("pump1");
            return slave;
        }

        [Fact]
        public async Task MasterOpensTunnelAndModbusMessagesGoThrough()
        {
            await using var broker = await TestBroker.StartAsync();
            var slave = await StartSlaveAsync(broker);
            var master = new MqttBrokerMaster(broker.Payload());
            await master.connectBrokerAsync();
            await master.connectDeviceAsync("pump1");

            var replies = new BlockingCollection<MqttBrokerMessage>();
            // Replies are taken with a 10 s limit, so a missing reply fails the test instead of
            // hanging it.
            master.setReceiveMessageHandler((sender, setting, topic, message) => Task.Run(() => replies.Add(message)));
            var request = new MqttBrokerMessage { Content = new Dictionary<string, string> { ["pdu"] = "0300000001" } };
            await master.publishBrokerMessageAsync("pump1", MESSAGE_FUNCTIONS.MB, request);
            Assert.True(replies.TryTake(out var response, 10000));
            Assert.Equal((MESSAGE_FUNCTIONS.MB, "03020064"), (response.Header.getFunction(), response.Content["pdu"]));

            // Changing the PDU of the same message object makes the slave see an unknown request
            // and answer with an error.
            request.Content["pdu"] = "0300000002";
            await master.publishBrokerMessageAsync("pump1", MESSAGE_FUNCTIONS.MB, request);
            Assert.True(replies.TryTake(out var error, 10000));
            Assert.Equal(ERROR_CODES.ERROR_NO_ACTIVE_MB_CONNECTION, error.getErrorCode());
            // The full error text is the code's description, a colon and the detail the slave
            // sent.
            Assert.Equal("Error no active MODBUS connection: port closed", error.getErrorMessageComplete());
            await master.disconnectBrokerAsync();
            await slave.disconnectBrokerAsync();
            Assert.False(master.IsConnected);
        }

        [Fact]
        public async Task RefusedConnectAndWrongPasswordFail()
        {
            await using var broker = await TestBroker.StartAsync();
            var slave = await StartSlaveAsync(broker, refuseConnect: true);
            var master = new MqttBrokerMaster(broker.Payload());
            await master.connectBrokerAsync();
            // A slave that answers CONNECT with an error makes the device connect throw this
            // exception.
            var refused = await Assert.ThrowsAsync<Exception>(() => master.connectDeviceAsync("pump1"));
            Assert.Equal("Error while connecting device", refused.Message);

            // The payload carries the wrong password, and with AutoReconnect off the refused
            // connect is not retried.
            var intruder = new MqttBrokerMaster(broker.Payload("guess")) { AutoReconnect = false };
            await Assert.ThrowsAnyAsync<Exception>(() => intruder.connectBrokerAsync());
            Assert.False(intruder.IsConnected);
            await master.disconnectBrokerAsync();
            await slave.disconnectBrokerAsync();
        }
    }
}
