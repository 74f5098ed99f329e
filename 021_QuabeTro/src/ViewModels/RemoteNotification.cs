/*
 * Holds one remote notification's fields and derives its type from the alertType entry in Data.
 * Only Read raises property-change notifications, through the generated reactive property.
 */
namespace QuabeTro.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ReactiveUI;
    using ReactiveUI.SourceGenerators;

    public partial class RemoteNotification : ReactiveObject
    {
        /// <summary>
        /// Computed on every read from Data, never stored. A missing alertType key, or a value that
        /// is not a NotificationType name, gives Unknown.
        /// </summary>
        public NotificationType NotificationType
        {
            get
            {
                if (Data.ContainsKey("alertType"))
                {
                    string alertType = Data["alertType"];
                    // Recases the value before the case-insensitive parse, for example "WARNING"
                    // becomes "Warning" and "error" becomes "Error".
                    alertType = alertType.First().ToString() + alertType.Substring(1).ToLower();
                    if (Enum.TryParse<NotificationType>(alertType, true, out var notificationType))
                    {
                        return notificationType;
                    }
                    return ViewModels.NotificationType.Unknown;
                }
                return ViewModels.NotificationType.Unknown;
            }
        }
        public string NotificationId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public IDictionary<string, string> Data { get; set; }
        [Reactive]
        public partial bool Read { get; set; }
        public bool Active { get; set; }
        public DateTime SentTime { get; set; }
        public int Priority { get; set; }
    }
}
