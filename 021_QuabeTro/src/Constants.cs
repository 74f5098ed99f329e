/*
 * Holds shared settings: a hub listen connection string and hub name, plus an internal channel id
 * and notification id.
 */
namespace QuabeTro
{
    public static class Constants
    {
        /// <summary>
        /// The connection string names a listen-level shared access policy.
        /// </summary>
        public const string ListenConnectionString = "Endpoint=sb://notifications-dev.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<listen-shared-access-key>";
        public const string NotificationHubName = "notificationhub-dev";

        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;
    }
}
