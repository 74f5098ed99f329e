using System.Threading.Tasks;

namespace QuabeTro.Services
{
    /// <summary>
    /// Registers the phone at a notification hub (DependencyService).
    /// </summary>
    public interface IPushNotificationService
    {
        Task<bool> RegisterForRemoteNotificationsAsync(string connectionString, string hubName);
        Task<bool> UnregisterRemoteNotificationsAsync(string connectionString, string hubName);
    }
}
