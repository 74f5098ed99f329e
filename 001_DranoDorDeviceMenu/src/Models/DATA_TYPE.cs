namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// UINT16 is 0, so an unset DataType reads as UINT16.
    /// </summary>
    public enum DATA_TYPE
    {
        UINT16,
        INT16,
        UINT32,
        INT32,
        // The app's name for a signed 16-bit value.
        INT = INT16
    }
}
