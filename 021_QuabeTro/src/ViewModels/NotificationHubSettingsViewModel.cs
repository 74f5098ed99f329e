/*
 * Lets the user choose a notification hub preset and register or unregister push notifications
 * through the platform IPushNotificationService. SelectedIndexChanged turns the picker choice into
 * a hub name and connection string. Presets lock both fields, while the other choices clear them
 * and unlock them for typing. The same enabled flags later decide whether registration checks for
 * empty input. The constructor first restores stored values, but then applies the "dev" preset,
 * which overwrites them.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using QuabeTro.Services;
using System.Reactive.Concurrency;
using ReactiveUI;
using System.Reactive;
using Acr.UserDialogs;
using Plugin.SecureStorage;
using NLog;
using DranoDor.ModbusWiFi;

namespace QuabeTro.ViewModels
{
    public partial class NotificationHubSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Hides the base logger with one named after this class.
        /// </summary>
        new static Logger logger = LogManager.GetCurrentClassLogger();

        #region public properties
        [Reactive]
        public partial string SelectedItem { get; set; }
        [Reactive]
        public partial string NotificationHubName { get; set; }
        [Reactive]
        public partial string ConnectionString { get; set; }
        [Reactive]
        public partial bool IsEditorConnectionStringEnabled { get; internal set; }
        [Reactive]
        public partial bool IsEntryNotificationHubEnabled { get; set; }
        /// <summary>
        /// Picker entries. Only values matched by a case in SelectedIndexChanged change the fields.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<string> HubPickerItems { get; set; }
        #endregion public properties

        #region Commands
        public ReactiveCommand<Unit, Unit> RegisterForRemoteNotificationsCommand { get; set; }
        public ReactiveCommand<Unit, Unit> UnregisterRemoteNotificationsCommand { get; set; }

        /// <summary>
        /// The event arguments are ignored; the handler only reads SelectedItem.
        /// </summary>
        public ReactiveCommand<EventArgs, Unit> SelectedIndexChangedCommand { get; set; }
        #endregion Commands
        public NotificationHubSettingsViewModel(
            IScheduler mainThreadScheduler = null,
            IScheduler taskPoolScheduler = null,
            ReactiveUI.IScreen hostScreen = null) : base("Notification Hub Settings", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            HubPickerItems = new ObservableCollection<string>
            {
                "dev",
                "dev2",
                "test",
                "esdTest",
                "production",
                "custom",
            };

            // ReactiveCommand does not start a new execution while a previous one is still
            // running, so repeated taps do not overlap.
            RegisterForRemoteNotificationsCommand = ReactiveCommand.CreateFromTask(async args => await RegisterForRemoteNotificationsClicked());
            UnregisterRemoteNotificationsCommand = ReactiveCommand.CreateFromTask(async args => await UnregisterRemoteNotificationsClicked());
            SelectedIndexChangedCommand = ReactiveCommand.Create<EventArgs>(args => SelectedIndexChanged());
            // The hub name is read without its own key check; only the access-signature key is
            // tested.
            if (CrossSecureStorage.Current.HasKey("DefaultListenSharedAccessSignature"))
            {
                ConnectionString = CrossSecureStorage.Current.GetValue("DefaultListenSharedAccessSignature");
                NotificationHubName = CrossSecureStorage.Current.GetValue("NotificationHubName");
            }
            // The direct call below applies the "dev" preset straight away, which replaces any
            // connection string and hub name restored above.
            SelectedItem = "dev";

            SelectedIndexChanged();
        }

        private void SelectedIndexChanged()
        {
            // "test" and "production", like "custom", clear and unlock both fields for input.
            // There is no default branch, so any other value changes nothing.
            switch (SelectedItem)
            {
                // Preset choices fill both values and lock both fields against editing.
                case "dev":
                    NotificationHubName = "sample-notificationhub-dev";
                    ConnectionString = "Endpoint=sb://nh-namespace-dev.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_DEV>";
                    IsEditorConnectionStringEnabled = false;
                    IsEntryNotificationHubEnabled = false;

                    break;

                case "dev2":
                    NotificationHubName = "sample-notificationhub-dev2";
                    ConnectionString = "Endpoint=sb://nh-namespace-dev2.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_DEV2>";
                    IsEditorConnectionStringEnabled = false;
                    IsEntryNotificationHubEnabled = false;

                    break;


                case "test":
                case "production":
                    NotificationHubName = "";
                    ConnectionString = "";
                    IsEditorConnectionStringEnabled = true;
                    IsEntryNotificationHubEnabled = true;
                    break;

                case "esdTest":
                    NotificationHubName = "sample-notificationhub-test";
                    ConnectionString = "Endpoint=sb://nh-namespace-test.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_TEST>";
                    IsEditorConnectionStringEnabled = false;
                    IsEntryNotificationHubEnabled = false;

                    break;

                case "custom":
                    NotificationHubName = "";
                    ConnectionString = "";
                    IsEditorConnectionStringEnabled = true;
                    IsEntryNotificationHubEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// The stored keys are deleted only after the unregister call succeeds. On failure, the
        /// exception is logged and rethrown to the command.
        /// </summary>
        private async Task<Unit> UnregisterRemoteNotificationsClicked()
        {
            try
            {
                IPushNotificationService pushNotificationService = DependencyService.Get<IPushNotificationService>();
                await pushNotificationService.UnregisterRemoteNotificationsAsync(ConnectionString, NotificationHubName);
                CrossSecureStorage.Current.DeleteKey("DefaultListenSharedAccessSignature");
                CrossSecureStorage.Current.DeleteKey("NotificationHubName");
            }
            catch (Exception er)
            {
                logger.Debug(er, "Exception Unregister from Remote Notifications");
                throw;
            }

            return Unit.Default;
        }

        /// <summary>
        /// Has no try/catch, so a failing registration reaches the command as an exception.
        /// </summary>
        private async Task<Unit> RegisterForRemoteNotificationsClicked()

        {
            IPushNotificationService pushNotificationService = DependencyService.Get<IPushNotificationService>();

            // The empty check applies to the selections with fields to fill in ("test",
            // "production" and "custom"). The others are passed on as they stand.
            if (IsEntryNotificationHubEnabled || IsEditorConnectionStringEnabled)
            {
                if ((String.IsNullOrEmpty(ConnectionString)) || (String.IsNullOrEmpty(NotificationHubName)))
                {
                    await UserDialogs.Instance.AlertAsync("NotificationHubName and ConnectionString can't be empty if custom is selected");
                    return Unit.Default;
                }
            }

            // Locked presets skip the empty check and are registered with their fixed values.
            await pushNotificationService.RegisterForRemoteNotificationsAsync(ConnectionString, NotificationHubName);

            return Unit.Default;
        }

        /// <summary>
        /// Pops the topmost popup with animation.
        /// </summary>
        public async Task OnBackButtonPressedAsync()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
