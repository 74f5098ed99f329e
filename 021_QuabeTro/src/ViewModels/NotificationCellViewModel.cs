/*
 * Wraps one RemoteNotification for a list row and exposes its type, read flag, title, body,
 * identifier and sent time as read-only pass-through properties of the wrapped instance.
 */
namespace QuabeTro.ViewModels
{
    public class NotificationCellViewModel : BaseViewModel
    {
        public RemoteNotification Notification { get; set; }

        public NotificationCellViewModel(RemoteNotification notification)
            : base("Notification")
        {
            Notification = notification;
        }

        public NotificationType NotificationType => Notification.NotificationType;

        public bool Read => Notification.Read;

        public string Title => Notification.Title;

        /// <summary>
        /// Description maps to the notification's Body.
        /// </summary>
        public string Description => Notification.Body;

        public string Identifier => Notification.NotificationId;

        public System.DateTime SentTime => Notification.SentTime;
    }
}
