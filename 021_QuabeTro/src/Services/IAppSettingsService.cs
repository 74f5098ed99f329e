namespace QuabeTro.Services
{
    /// <summary>
    /// The phone's settings for this app (DependencyService).
    /// </summary>
    public interface IAppSettingsService
    {
        /// <summary>
        /// Whether the phone lets the app show notifications.
        /// </summary>
        bool getApplicationNotificationSettings();
    }
}
