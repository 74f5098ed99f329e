/*
 * Measurement handler fixed to the telemetry type that can also record live-telemetry options on
 * the message, given directly or built from a DeviceCommand.
 */
using System;
using System.Dynamic;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.ModelHandlers.DeviceMessages
{
    public class DeviceMessageTelemetryHandler : DeviceMessageMeasurementHandler
    {
        public DeviceMessageTelemetryHandler() : base(DEVICE_MESSAGE_TYPES.TELEMETRY) { }

        public void setLiveTelemetryOptions(LiveTelemetryOptions options)
        {
            this.Value.DeviceMessage.LiveTelemetryOptions = options;
        }

        public void setLiveTelemetryOptions(DeviceCommand command, DateTime startTime, bool stopped)
        {
            // A null Duration or Interval becomes 0; Duration 60 with Interval null gives Duration
            // 60 and Interval 0.
            this.setLiveTelemetryOptions(new LiveTelemetryOptions { 
                Duration = command.Duration != null ? (int)command.Duration : 0, 
                Interval = command.Interval != null ? (int)command.Interval : 0, 
                StartTimestamp = startTime,
                Stopped = stopped
            });
        }
    }
}
