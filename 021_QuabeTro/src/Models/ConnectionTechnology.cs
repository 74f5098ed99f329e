namespace QuabeTro.Models
{
    /// <summary>
    /// How a device is reached. The first three are the segments of the device list, in the
    /// order of its segment index.
    /// </summary>
    public enum ConnectionTechnology
    {
        Bluetooth,
        WiFi,
        Simulator,
        MQTT
    }
}
