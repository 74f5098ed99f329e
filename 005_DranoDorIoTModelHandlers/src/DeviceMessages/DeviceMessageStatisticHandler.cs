/*
 * Measurement handler whose message type is fixed to statistic at construction.
 */
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.ModelHandlers.DeviceMessages
{
    public class DeviceMessageStatisticHandler : DeviceMessageMeasurementHandler
    {

        public DeviceMessageStatisticHandler() : base(DEVICE_MESSAGE_TYPES.STATISTIC) { }
    }
}
