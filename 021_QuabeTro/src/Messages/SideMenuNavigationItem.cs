namespace QuabeTro.Messages
{
    /// <summary>
    /// The side menu's targets.
    /// </summary>
    public enum SideMenuNavigationItem
    {
        Home,
        MyDevices,
        AppSettings,
        InfoAbout,
        Profile
    }
}
