namespace QuabeTro.ViewModels
{
    /// <summary>
    /// The device list's sort orders, kept per user; apart from the rest of the view model so
    /// that the user records build on their own.
    /// </summary>
    public partial class MyDevicesViewModel
    {
        public enum MyDevicesListSorting
        {
            Default,
            TitleAscending,
            TitleDescending,
            CreationDateAscending,
            CreationDateDescending,
            ConnectionTypeAscending,
            ConnectionTypeDescending,
            SignalStrengthAscending,
            SignalStrengthDescending
        }
    }
}
