namespace QuabeTro.ViewModels
{
    /// <summary>
    /// A tab page of the device's tabbed page, told when the tabbed page goes away.
    /// </summary>
    public interface ITabbedPageTab
    {
        void OnTabbedPageDisappearing();
    }
}
