namespace QuabeTro.Models
{
    /// <summary>
    /// The device tab a parameter visibility setting is for.
    /// </summary>
    public enum TabType
    {
        Dashboard,
        Analysis,
        Parameter
    }
}
