using System;
using System.Collections.Generic;
using DranoDor.IoT.ModelHandlers.DeviceCommands;
using DranoDor.IoT.ModelHandlers.DeviceMessages;
using DranoDor.IoT.ModelHandlers.DeviceNotifications;
using DranoDor.IoT.ModelHandlers.DirectMethods;
using DranoDor.IoT.ModelHandlers.Shared;
using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.Models.Shared;
using Newtonsoft.Json;
using Xunit;

namespace QuabeTro.Tests.IoTModelHandlers
{
    public class ModelHandlerTests
    {
        [Fact]
        public void BuildsAndParsesDeviceMessages()
        {
            // Round trip: what one handler writes, a fresh handler must read back with the same
            // message type and content.
            var telemetry = new DeviceMessageTelemetryHandler();
            telemetry.setCommunicationEndPoint(new CommunicationEndPoint("gw1"));
            // Setting the same sensor name on the same device a second time replaces the value and
            // adds no sensor, so only 1300 survives.
            telemetry.setDeviceSensor("fan1", new Sensor("speed", 1200), true);
            telemetry.setDeviceSensor("fan1", new Sensor("speed", 1300), true);
            telemetry.setDeviceSensorGroup("fan1", new SensorGroup("motor", new List<Sensor> { new Sensor("current", 1.5) }));
            var parsed = new DeviceMessageTelemetryHandler();
            parsed.setJson(telemetry.getJson());
            Assert.Equal(DEVICE_MESSAGE_TYPES.TELEMETRY, parsed.getMessageTypeEnum());
            var device = Assert.Single(parsed.Value.DeviceMessage.Devices);
            Assert.Equal(1300, Assert.Single(device.Measurement.Sensors).Value);
            Assert.Equal(1.5, Assert.Single(Assert.Single(device.Measurement.SensorGroups).Sensors).Value);
            // Telemetry JSON carries no device status block at all, not even an empty one.
            Assert.DoesNotContain("deviceStatus", telemetry.getJson());

            var status = new DeviceMessageStatusHandler();
            status.setDeviceStatusDevice("fan1", "ok");
            // A second status for the same device replaces the first, so the status codes read
            // back come from this call.
            status.setDeviceStatusDevice("fan1", "error", new List<string> { "E12" });
            var readStatus = new DeviceMessageStatusHandler();
            readStatus.setJson(status.getJson());
            Assert.Equal(DEVICE_MESSAGE_TYPES.DEVICESTATUS, readStatus.getMessageTypeEnum());
            Assert.Equal("E12", Assert.Single(Assert.Single(readStatus.Value.DeviceMessage.DeviceStatus).StatusCodes));
        }

        [Fact]
        public void BuildsAndParsesCommandsNotificationsAndDirectMethods()
        {
            var command = new DeviceCommandHandler(DEVICE_COMMAND_TYPES.REQUEST_TELEMETRY);
            command.setDevice("fan1");
            // Adding the same device id twice keeps one entry.
            command.setDevice("fan1");
            // The command type is written as its lowercase description, not as the enum name.
            Assert.Contains("\"type\":\"request_telemetry\"", command.getJson());
            var readCommand = new DeviceCommandHandler();
            readCommand.setJson(command.getJson());
            Assert.Equal(DEVICE_COMMAND_TYPES.REQUEST_TELEMETRY, readCommand.getCommandType());
            Assert.Equal("fan1", Assert.Single(readCommand.Value.DeviceCommand.DeviceIds));

            var notification = new DeviceNotificationHandler(DEVICE_NOTIFICATION_TYPES.NEW_FIRMWARE_AVAILABLE);
            var readNotification = new DeviceNotificationHandler();
            readNotification.setJson(notification.getJson());
            Assert.Equal(DEVICE_NOTIFICATION_TYPES.NEW_FIRMWARE_AVAILABLE, readNotification.getNotificationType());

            // The payload travels as a JSON string inside the direct method JSON, so it is
            // serialized twice.
            var payload = new DirectMethodMqttBrokerPayload { ConnectionString = "127.0.0.1", Port = 8883, Topic = "pump1" };
            var method = new DirectMethodHandler(JsonConvert.SerializeObject(new DirectMethod { MethodName = "ConnectMqttBroker", Payload = JsonConvert.SerializeObject(payload) }));
            Assert.Equal(DIRECT_METHOD_TYPES.CONNECT_MQTT_BROKER, method.getType());
            Assert.Equal((8883, "pump1"), (method.getMqttBrokerPayload().Port, method.getMqttBrokerPayload().Topic));
            // A broker timeout is reported as status 408.
            var reply = JsonConvert.DeserializeObject<DirectMethodMqttBrokerResponse>(method.getJsonMqttBrokerResponse(DIRECT_METHOD_STATUS.UNSUCCESSFULL_AUTHENTICATION_BROKER_TIMEOUT, "pump1"));
            Assert.Equal((408, "pump1"), (reply.Status, reply.Topic));
        }

        [Fact]
        public void RefusesUnknownTypesAndNames()
        {
            // A string given to these constructors is only checked when the type is asked for, and
            // an unknown text then throws a plain Exception.
            Assert.Throws<Exception>(() => new DeviceCommandHandler("reboot_now").getCommandType());
            Assert.Throws<Exception>(() => new DeviceNotificationHandler("NEW_FIRMWARE_AVAILABLE").getNotificationType());
            Assert.Throws<InvalidCastException>(() => new DirectMethodHandler().getType("startMqttBroker"));
            // With no payload in the JSON, reading the payload throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new DirectMethodHandler("{\"methodName\":\"connectMqttBroker\"}").getMqttBrokerPayload());
            // Lookup is by description; a text that is not an exact description throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => EnumHelper.getValueFromDescription<DEVICE_MESSAGE_TYPES>("DeviceStatus"));
        }
    }
}
