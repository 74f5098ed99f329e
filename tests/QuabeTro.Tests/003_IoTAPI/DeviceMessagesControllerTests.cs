using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DranoDor.IoT.API.Controller;
using DranoDor.IoT.API.ResponseMessages;
using DranoDor.IoT.ModelHandlers.DeviceCommands;
using DranoDor.IoT.ModelHandlers.DeviceNotifications;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuabeTro.Tests.IoTAPI
{
    public class DeviceMessagesControllerTests
    {
        [Fact]
        public async Task SendsCommandsAndNotificationsToADevice()
        {
            await using var cloud = await Cloud.StartAsync();
            await DeviceControllerTests.RegisterAsync(cloud);
            var sent = new List<string>();
            // Each message is kept as "deviceId json", in the order sent.
            cloud.Backend.CloudToDevice += (deviceId, json) => sent.Add(deviceId + " " + json);
            // This controller's base URL ends in "/devices/".
            var messages = new DeviceMessagesController(new BaseController(cloud.Backend.Url + "/devices/", new AuthResponseMessage { access_token = Cloud.Token }));

            Assert.True((await messages.restartDeviceAsync("gw1")).IsSuccessStatusCode);
            Assert.True((await messages.requestStatisticMessageeAsync("gw1")).IsSuccessStatusCode);
            Assert.True((await messages.requestTelemetryMessageeAsync("gw1", 60, 5)).IsSuccessStatusCode);
            Assert.True((await messages.notifyGatewayNewConfigAsync("gw1")).IsSuccessStatusCode);
            Assert.True((await messages.notifyDeviceNewFirmwareAsync("gw1", "http://127.0.0.1/fw.bin")).IsSuccessStatusCode);
            // Unknown device: 404. The indexes below count on nothing having been sent for it.
            Assert.Equal(HttpStatusCode.NotFound, (await messages.restartDeviceAsync("nobody")).StatusCode);

            Assert.All(sent, m => Assert.StartsWith("gw1 ", m));
            Assert.Equal(DEVICE_COMMAND_TYPES.DEVICE_RESTART, Command(sent[0]).getCommandType());
            Assert.Equal(DEVICE_COMMAND_TYPES.REQUEST_STATISTIC, Command(sent[1]).getCommandType());
            var telemetry = Command(sent[2]).Value.DeviceCommand;
            // Called with (60, 5): 60 is the duration and 5 the interval.
            Assert.Equal((5, 60, "gw1"), (telemetry.Interval, telemetry.Duration, Assert.Single(telemetry.DeviceIds)));
            Assert.Equal(DEVICE_NOTIFICATION_TYPES.NEW_CONFIGURATION_AVAILABLE, Notification(sent[3]).getNotificationType());
            Assert.Equal(DEVICE_NOTIFICATION_TYPES.NEW_FIRMWARE_AVAILABLE, Notification(sent[4]).getNotificationType());
            Assert.Equal("http://127.0.0.1/fw.bin", (string)JObject.Parse(sent[4].Substring(4))["deviceNotification"]["url"]);
        }

        private static DeviceCommandHandler Command(string message)
        {
            var handler = new DeviceCommandHandler();
            // Substring(4) drops "gw1 ", three letters of id and a space, so it only fits ids of
            // that length.
            handler.setJson(message.Substring(4));
            return handler;
        }

        private static DeviceNotificationHandler Notification(string message)
        {
            var handler = new DeviceNotificationHandler();
            handler.setJson(message.Substring(4));
            return handler;
        }
    }
}
