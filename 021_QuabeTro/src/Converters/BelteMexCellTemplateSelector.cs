using System;
using Splat;
using Xamarin.Forms;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Converters
{
    /// <summary>
    /// This class is used in BelteMexCollectionView to display the correct template for the device.
    /// It is "injected" in the View.
    /// A BluetoothLEdevice will get an other Template than WiFiDevices.
    /// </summary>
    public class BelteMexCellTemplateSelector : DataTemplateSelector, Splat.IEnableLogger
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public DataTemplate BleDeviceCellTemplate { get; set; }
        public DataTemplate WiFiDeviceCellTemplate { get; set; }
        public DataTemplate SimulatorDeviceCellTemplate { get; set; }
        public DataTemplate MasterDeviceCellTemplate { get; set; }


        /// <summary>
        /// Order matters: a device matching several types gets the first matching branch.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // A non-BelteMexCellViewModel item makes viewModel null, so reading Device throws
                // and the catch below returns null instead of a template.
                var viewModel = item as BelteMexCellViewModel;
                var device = viewModel.Device;

                // Protection
                if (device == null)
                {
                    return null;
                }

                // BleDevice => BleDevice Cell
                if (device is CyleRo)
                {
                    return BleDeviceCellTemplate;
                }

                // WiFiDevice => WiFiDevice Cell
                if (device is ZAWiFiDevice)
                {
                    // Master is checked inside the WiFi branch, so only WiFi devices can get the
                    // master template; a master of any other kind falls through to its own type's
                    // template.
                    if(device.IsMaster)
                    {
                        return MasterDeviceCellTemplate;
                    }

                    return WiFiDeviceCellTemplate;
                }

                // ZASimulatorDevice => ZASimulatorDevice Cell
                if (device is ZASimulatorDevice)
                {
                    return SimulatorDeviceCellTemplate;
                }



                // Any unknown device kind still gets the WiFi template rather than null, so WiFi
                // is the fallback.
                this.Log().Debug("THis is a unsupoorted cell : " + item);
                return WiFiDeviceCellTemplate;
            }
            catch (Exception e)
            {
                this.Log().Debug(e, "Exception when setting DeviceTemplate: ");
            }

            // Reached only after an exception; the cell then has no template.
            return null;
        }
    }
}
