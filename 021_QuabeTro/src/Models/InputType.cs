namespace QuabeTro.Models
{
    /// <summary>
    /// The control a device detail is edited with.
    /// </summary>
    public enum InputType
    {
        Entry,
        Password,
        Picker,
        TreeView,
        Tag
    }
}
