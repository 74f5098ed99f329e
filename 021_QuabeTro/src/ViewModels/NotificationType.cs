namespace QuabeTro.ViewModels
{
    /// <summary>
    /// Kind of a received notification; the history lists them in this order.
    /// </summary>
    public enum NotificationType
    {
        Error,
        Warning,
        Info,
        Unknown
    }
}
