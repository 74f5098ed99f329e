/*
 * Message type holding one settable IDeviceService property and no other data.
 */
namespace QuabeTro.Services
{
    public class StartBackgroundTaskMessage
    {
        public IDeviceService DeviceService { get; set; }
    }
}
