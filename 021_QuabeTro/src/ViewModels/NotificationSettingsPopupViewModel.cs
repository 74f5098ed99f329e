/*
 * Backs a popup where the user picks a notification hub preset and registers or unregisters push
 * notifications through the platform IPushNotificationService. SelectedIndexChanged turns the
 * picker choice into a hub name and connection string. Presets lock both fields; every other
 * value, including unknown or null, clears them and unlocks them for typing. Those enabled flags
 * also decide whether registration rejects empty input. After a successful register or unregister,
 * the popup closes itself.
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

namespace QuabeTro.ViewModels
{
    public partial class NotificationSettingsPopupViewModel : BaseViewModel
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
        /// Picker entries offered to the user. Any other value reaching SelectedIndexChanged falls
        /// to its default branch.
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
        public NotificationSettingsPopupViewModel(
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
            // Applying "dev" straight away replaces any connection string and hub name just
            // restored from storage.
            SelectedItem = "dev";

            SelectedIndexChanged();
        }

        private void SelectedIndexChanged()
        {
            // A null SelectedItem matches no case label and goes to default, so it unlocks the
            // fields like "custom".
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
                    NotificationHubName = "";
                    ConnectionString = "";
                    IsEditorConnectionStringEnabled = true;
                    IsEntryNotificationHubEnabled = true;
                    break;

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

                default:
                    NotificationHubName = "";
                    ConnectionString = "";
                    IsEditorConnectionStringEnabled = true;
                    IsEntryNotificationHubEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// On failure, the exception is logged and rethrown before the pop, so the popup stays open
        /// and the stored keys remain.
        /// </summary>
        private async Task<Unit> UnregisterRemoteNotificationsClicked()
        {
            try
            {
                IPushNotificationService pushNotificationService = DependencyService.Get<IPushNotificationService>();
                await pushNotificationService.UnregisterRemoteNotificationsAsync(ConnectionString, NotificationHubName);
                // Keys are deleted only after the hub call has returned without error.
                CrossSecureStorage.Current.DeleteKey("DefaultListenSharedAccessSignature");
                CrossSecureStorage.Current.DeleteKey("NotificationHubName");
            }
            catch (Exception er)
            {
                logger.Debug(er, "Exception Unregister from Remote Notifications");
                throw; 
            }

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            return Unit.Default;
        }

        /// <summary>
        /// Has no try/catch: a failing registration propagates to the command and the popup stays
        /// open.
        /// </summary>
        private async Task<Unit> RegisterForRemoteNotificationsClicked()

        {
            IPushNotificationService pushNotificationService = DependencyService.Get<IPushNotificationService>();
            // Every selection with editable fields ("test", "production", "custom" and unknown
            // ones) is checked for empty values.
            if (IsEntryNotificationHubEnabled || IsEditorConnectionStringEnabled)
            {
                if ((String.IsNullOrEmpty(ConnectionString)) || (String.IsNullOrEmpty(NotificationHubName)))
                {
                    // Returns without closing, so the user can fill in the missing field and try
                    // again.
                    await UserDialogs.Instance.AlertAsync("NotificationHubName and ConnectionString can't be empty");
                    return Unit.Default;
                }
            }

            // Locked presets skip the empty check and are registered with their fixed values.
            await pushNotificationService.RegisterForRemoteNotificationsAsync(ConnectionString, NotificationHubName);
            // The popup closes only after registration completes.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                return Unit.Default;
        }

        /// <summary>
        /// Closes the popup with animation.
        /// </summary>
        public async Task OnBackButtonPressedAsync()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }
}
