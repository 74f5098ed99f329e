namespace QuabeTro.Services
{
    /// <summary>
    /// The phone's Bluetooth adapter and settings screens (DependencyService).
    /// </summary>
    public interface IMobileDeviceManager
    {
        void GoToAppSettings();
        void GoToSmartphoneSettings();
        /// <summary>
        /// Switches the adapter on; false when it can't be.
        /// </summary>
        bool EnableBluetooth();
        bool IsBluetoothEnabled();
        bool IsAdapterStatusUnauthorized();
    }
}
