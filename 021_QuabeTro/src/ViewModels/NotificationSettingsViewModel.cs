/*
 * Drives a notification settings screen where a switch bound to NotificationsEnabled turns push
 * notifications on or off, and a picker chooses which hub name and connection string the push
 * service uses. On activation it loads the saved hub key and switch state from GlobalSettings. It
 * then feeds every change of NotificationsEnabled into NotificationSwitchToggledCommand. That
 * handler checks OS permission, network access and sign-in, then registers with both the hub
 * (through IPushNotificationService) and the backend, or unregisters. It writes the outcome back
 * to GlobalSettings and to the switch, and the userInteraction flag lets it skip value changes
 * made by the code itself.
 */
using System;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using DranoDor.IoT.API;
using QuabeTro.LanguageResources;
using QuabeTro.BrateVik;

namespace QuabeTro.ViewModels
{
    public partial class NotificationSettingsViewModel : BaseViewModel
    {
        //My HttpClient
        private HttpClient _client;

        /// <summary>
        /// Fed by the WhenActivated subscription with each new NotificationsEnabled value; the bool
        /// is the switch state being requested.
        /// </summary>
        public ReactiveCommand<bool, Unit> NotificationSwitchToggledCommand { get; set; }

        [Reactive] public partial string SelectedItem { get; set; }
        [Reactive] public partial string NotificationHubName { get; set; }
        [Reactive] public partial string ConnectionString { get; set; }
        /// <summary>
        /// True only for the "custom" picker entry, so the user can type a connection string and
        /// hub name; preset entries lock both inputs.
        /// </summary>
        [Reactive] public partial bool IsEditorConnectionStringEnabled { get; internal set; }
        [Reactive] public partial bool IsEntryNotificationHubEnabled { get; set; }
        [Reactive] public partial System.Collections.ObjectModel.ObservableCollection<string> HubPickerItems { get; set; }
        public ReactiveCommand<Unit, Unit> RegisterForRemoteNotificationsCommand { get; set; }
        public ReactiveCommand<Unit, Unit> UnregisterRemoteNotificationsCommand { get; set; }
        public ReactiveCommand<EventArgs, Unit> SelectedIndexChangedCommand { get; set; }
        /// <summary>
        /// Bound to the switch; assigning it from code also re-enters
        /// NotificationSwitchToggledCommand through WhenAnyValue.
        /// </summary>
        [Reactive] public partial bool NotificationsEnabled { get; set; }
        [Reactive] public partial bool ExtendedOptionsEnabled { get; internal set; }

        //Logger
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        static IUserDialogs _userDialogs = UserDialogs.Instance;

        private ZaCloudClient _zaCloudClient;
        private bool didAppear;
        /// <summary>
        /// When false, the next NotificationSwitchToggled call is swallowed and only sets this back
        /// to true; it is cleared on activation and before some code-driven reverts of
        /// NotificationsEnabled.
        /// </summary>
        private bool userInteraction;

        private IObservable<Unit> NotificationSwitchToggled(Boolean notificationsEnabled) { return Observable.StartAsync(async () =>
        {
            try
            {
                    // Example: on activation WhenAnyValue emits the stored value at once,
                    // userInteraction is false, so this call only arms the flag and nothing is
                    // registered.
                    if (userInteraction == false)
                    {
                        this.userInteraction = true;
                        return;
                    }

                    //Get Local-Notification-Status
                    if (DependencyService.Get<Services.IAppSettingsService>().getApplicationNotificationSettings() == false)
                    {
                        // With OS notifications off for the app, offer to open its settings page;
                        // the switch is forced off either way, since permission may still be
                        // missing on return.
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsToGrantPermissionsQuestion,
                            AppResources.NotificationsDeactivated, AppResources.Settings,
                            AppResources.Cancel))
                        {
                            AppInfo.ShowSettingsUI();
                        }
                        // Property changes are posted to the main thread because this code runs
                        // inside Observable.StartAsync after awaits.
                        Device.BeginInvokeOnMainThread(() => {NotificationsEnabled = false; } );
                        return;
                    }
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        // Clearing the flag first means the revert below, which fires the command
                        // again, is swallowed rather than starting the opposite action. Example:
                        // turning the switch on while offline sets it back to false, and that
                        // second call only re-arms the flag.
                        userInteraction = false;
                        Device.BeginInvokeOnMainThread(() => {NotificationsEnabled = !NotificationsEnabled; });
                        _userDialogs.Toast(AppResources.InternetNeededForNotifications);
                        return;
                    }
                    if (notificationsEnabled == true)
                    {
                        //1. User is not logged in
                        if (GlobalSettings.Instance.CurrentUser.Id == 0)
                        {
                            // An Id of 0 means no signed-in user; the screen navigates back and
                            // the switch is set off.
                            await _userDialogs.AlertAsync(AppResources.SignInRequired);
                            HostScreen.Router.NavigateBack.Execute().Subscribe();
                            Device.BeginInvokeOnMainThread(() => {NotificationsEnabled = false; } );
                            return;
                            
                        }
                        //2. Registration
                        //2.1 at Notification Hub
                        UserManagement deviceManagement = new UserManagement();
                        // Hub registration runs first and the backend PNS handle registration
                        // second; the backend call is made even when the hub step failed.
                        bool registeredAtNotificationHub = await RegisterForRemoteNotifications(); 
                        //2.2 with PNSHandle at the backend
                        HttpResponseMessage httpResponseMessage = await deviceManagement.registerPnsHandleAsync();
                        // Any non-success HTTP status counts as a failed backend registration.
                        bool registeredPnsHandle = httpResponseMessage.IsSuccessStatusCode;
                        //3. Register complete?
                        if (registeredAtNotificationHub & registeredPnsHandle)
                        {
                            _userDialogs.Toast(AppResources.NotificationRegistrationSuccessful);
                            GlobalSettings.Instance.NotificationsEnabled = true;
                        }
                        else
                        {
                            //3.1 NO activate element "Unregistered" and deactivate "Registered"
                            userInteraction = false;
                            Device.BeginInvokeOnMainThread(() => {NotificationsEnabled = false; } );
                            GlobalSettings.Instance.NotificationsEnabled = false;
                            // Each failed step shows its own alert, so two alerts appear when both
                            // fail.
                            if (registeredAtNotificationHub == false)
                            {
                                await _userDialogs.AlertAsync(AppResources.CouldntRegisterForNotifications);
                            }
                            if (registeredPnsHandle == false)
                            {
                                await _userDialogs.AlertAsync(AppResources.CouldntRegisterForNotifications);
                            }
                        }
                    }
                    else
                    {
                        //Unregister for Notifications
                        GlobalSettings.Instance.NotificationsEnabled = false;
                        // Errors while unregistering are logged and swallowed inside
                        // UnregisterRemoteNotificationsClicked, so the deactivated toast still
                        // shows.
                        await UnregisterRemoteNotificationsClicked();
                        _userDialogs.Toast(AppResources.NotificationsDeactivated);
                    }
            }
            catch (Exception ex)
            {
                // Any exception, such as a throwing backend call, records notifications as off and
                // reverts the switch, with the flag cleared so that revert is swallowed.
                GlobalSettings.Instance.NotificationsEnabled = false;
                userInteraction = false;
                Device.BeginInvokeOnMainThread(() => {NotificationsEnabled = false; } );
                await _userDialogs.AlertAsync(AppResources.CouldntRegisterForNotifications);
                this.Log().Debug($"Could not register PNS Handle: {ex.ToString()}");
            }
        });}

        /// <summary>
        /// Maps the picker's selected key to a fixed hub name and connection string and locks both
        /// inputs. "custom" clears and unlocks them, while "test" or an unmatched key leaves the
        /// current values as they are.
        /// </summary>
        private void SelectedIndexChanged()
        {
            switch (SelectedItem)
            {
                case "dev":
                    NotificationHubName = "notificationhub-dev";
                    ConnectionString = "Endpoint=sb://nh-namespace-dev.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
                    IsEditorConnectionStringEnabled = false;
                    IsEntryNotificationHubEnabled = false;
                    break;

                case "dev2":
                    NotificationHubName = "notificationhub-dev2";
                    ConnectionString = "Endpoint=sb://nh-namespace-dev2.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
                    IsEditorConnectionStringEnabled = false;
                    IsEntryNotificationHubEnabled = false;
                    break;
                
                case "test":
                    break;

                 case "prod":
                    NotificationHubName = "notificationhub-prod";
                    ConnectionString = "Endpoint=sb://nh-namespace-prod.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
                    IsEditorConnectionStringEnabled = false;
                    IsEntryNotificationHubEnabled = false;
                    break;

                case "esdTest":
                    NotificationHubName = "TestNotificationHub";
                    ConnectionString = "Endpoint=sb://nh-namespace-test.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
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
        /// Uses ConnectionString and NotificationHubName as they stand, so it targets whichever hub
        /// is selected at call time; failures are logged and it always returns Unit.
        /// </summary>
        async Task<Unit> UnregisterRemoteNotificationsClicked()
        {
            try
            {
                var pushService = DependencyService.Get<Services.IPushNotificationService>();
                await pushService.UnregisterRemoteNotificationsAsync(ConnectionString, NotificationHubName);
            }
            catch (Exception ex)
            {
                this.Log().Debug(ex, "Exception Unregister from Remote Notifications");
            }
            return Unit.Default;
        }

        /// <summary>
        /// Returns the push service's result. For "custom", an empty name or connection string
        /// brings up an alert and returns false without calling the service.
        /// </summary>
        async Task<bool> RegisterForRemoteNotifications()
        {
            var pushService = DependencyService.Get<Services.IPushNotificationService>();
            if (SelectedItem == "custom")
            {
                if (string.IsNullOrEmpty(ConnectionString) || (string.IsNullOrEmpty(NotificationHubName)))
                {
                    await UserDialogs.Instance.AlertAsync(
                        "NotificationHubName and ConnectionString can't be empty if custom is selected");
                    return false;
                }
            }
            return await pushService.RegisterForRemoteNotificationsAsync(ConnectionString, NotificationHubName);
        }

        /// <summary>
        /// Closes the topmost popup page.
        /// </summary>
        public async Task OnBackButtonPressedAsync()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// The optional schedulers and host screen are passed on to BaseViewModel.
        /// </summary>
        public NotificationSettingsViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base(AppResources.Notifications, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // This command discards the bool result and skips the backend registration and
            // GlobalSettings update done on the switch path.
            RegisterForRemoteNotificationsCommand = ReactiveCommand.CreateFromTask<Unit>(async () => { await RegisterForRemoteNotifications(); return Unit.Default; });
            UnregisterRemoteNotificationsCommand = ReactiveCommand.CreateFromTask<Unit>(UnregisterRemoteNotificationsClicked);
            // The event args are ignored; the mapping reads SelectedItem as it stands.
            SelectedIndexChangedCommand = ReactiveCommand.Create<EventArgs>(args => SelectedIndexChanged());

            NotificationSwitchToggledCommand = ReactiveCommand.CreateFromObservable<Boolean,Unit>(NotificationSwitchToggled);

            this.WhenActivated(disposables =>
            {
                // The saved GlobalSettings.Instance.IotHub key selects the picker entry, assigned
                // on the main thread.
                Device.BeginInvokeOnMainThread(() => { SelectedItem = GlobalSettings.Instance.IotHub; });

                // Reset on every activation so the initial emission below is skipped.
                this.userInteraction = false;
                NotificationsEnabled = GlobalSettings.Instance.NotificationsEnabled;

                // WhenAnyValue emits the current value on subscription and then each change,
                // including ones made by code; the subscription is disposed on deactivation.
                this.WhenAnyValue(x => x.NotificationsEnabled)
                    .InvokeCommand(NotificationSwitchToggledCommand)
                    .DisposeWith(disposables);

                ExtendedOptionsEnabled = false;
                // Logs when deactivation disposes this activation's subscriptions.
                Disposable.Create(() => this.Log().Debug("Deactivation inititiated")).DisposeWith(disposables);
            });
        }

    }
}
