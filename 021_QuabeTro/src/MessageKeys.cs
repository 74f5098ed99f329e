namespace QuabeTro
{
    /// <summary>
    /// All keys needed to send and receive any application wide event
    /// </summary>
    public static class MessageKeys
    {
        /// <summary>
        /// Message key to get information about change in device data (device statuses, data etc.)
        /// </summary>
        public const string DeviceDataChangedMessageKey = "DeviceDataChangedMessage";

        /// <summary>
        /// Message key sent when the app culture changes, so pages can reload localized text.
        /// </summary>
        public const string CultureChangedMessageKey = "CultureChangedMessage";

        /// <summary>
        /// Message key to tell backround tasks to reatart
        /// </summary>
        public const string StartBackgroundTaskMessageKey = "StartBackgroundTaskMessage";

        /// <summary>
        /// Message key to (re)start background task
        /// </summary>
        public const string StartNotifyTaskMessageKey = "StartNotifyTaskMessage";

        /// <summary>
        /// Message key to stop background task
        /// </summary>
        public const string StopBackgroundTaskMessageKey = "StopBackgroundTaskMessage";

        /// <summary>
        /// Message key to be sent to side menu to navigate, e.g. for notifications
        /// </summary>
        public const string SideMenuNavigationMessageKey = "SideMenuNavigationMessage";

        /// <summary>
        /// Message key sent when a device connection is lost.
        /// </summary>
        public const string DeviceDisconnectedMessageKey = "DeviceDisconnectedMessage";

        /// <summary>
        /// Message key to tell asset page that a transfer has progressed
        /// </summary>
        public const string FtpTransferProgressMessageKey = "FtpTransferProgressMessage";
    }
}
