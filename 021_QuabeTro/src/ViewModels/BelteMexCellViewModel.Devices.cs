using QuabeTro.Models;

namespace QuabeTro.ViewModels
{
    public partial class BelteMexCellViewModel
    {
        partial void FromDevice(IBelteMex device)
        {
            if (device is ZAWiFiDevice wifiDevice)
            {
                IPandPort = wifiDevice.IPv4Address + ":" + wifiDevice.Port;
            }
            else if (device is CyleRo cyleRo)
            {
                AdvertisedTitle = cyleRo.AdvertisedTitle;
            }
        }
    }
}
