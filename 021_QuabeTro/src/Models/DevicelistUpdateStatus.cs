namespace QuabeTro.Models
{
    /// <summary>
    /// A device's ListStatus: to add, added, or its stored data needs an update.
    /// </summary>
    public enum DevicelistUpdateStatus
    {
        add,
        added,
        update
    }
}
