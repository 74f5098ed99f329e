using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using QuabeTro.Models;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// One row of a device list, built from the stored device. Rssi, ProductImage and the
    /// activity indicator are set by the list while it scans; the signal image follows Rssi.
    /// </summary>
    public partial class BelteMexCellViewModel : ReactiveObject
    {
        public IBelteMex Device { get; }

        public Guid ID => Device.ID;

        public string Title => Device.Title;

        public string ModbusAddress => Device.ModbusAddress.ToString();

        /// <summary>
        /// Set for a WiFi device: its IP address and port.
        /// </summary>
        public string IPandPort { get; private set; }

        /// <summary>
        /// Set for a BLE device: the name it advertises.
        /// </summary>
        public string AdvertisedTitle { get; private set; }

        [Reactive]
        public partial int Rssi { get; set; }

        [Reactive]
        public partial ImageSource ImageSignalStrength { get; private set; }

        [Reactive]
        public partial ImageSource ProductImage { get; set; }

        [Reactive]
        public partial bool ActivityIndicatorIsRunning { get; set; }

        public BelteMexCellViewModel(IBelteMex device)
        {
            Device = device;
            Rssi = device.Rssi;
            ProductImage = device.DeviceMenu?.ProductImage + ".png";
            // Fields only some kinds of device have.
            if (device is ZAWiFiDevice wifiDevice)
            {
                IPandPort = wifiDevice.IPv4Address + ":" + wifiDevice.Port;
            }
            else if (device is CyleRo cyleRo)
            {
                AdvertisedTitle = cyleRo.AdvertisedTitle;
            }
            this.WhenAnyValue(x => x.Rssi).Subscribe(rssi => ImageSignalStrength = SignalImage(rssi));
        }

        /// <summary>
        /// No image until a signal was received (0), then one to four bars.
        /// </summary>
        private static ImageSource SignalImage(int rssi)
        {
            if (rssi == 0)
            {
                return null;
            }
            var bars = rssi >= -60 ? 4 : rssi >= -70 ? 3 : rssi >= -80 ? 2 : 1;
            return "signal_" + bars + ".png";
        }
    }
}
