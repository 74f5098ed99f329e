/*
 * Home-screen view model that exposes commands for navigating to app settings, profile, devices,
 * notification history and gateway setup, and runs the sign-in flow against UserManagement and a
 * local LiteDB user store. Each time the view is activated it checks how many users are stored and
 * whether the token is valid, and uses the result to decide whether the gateway configuration
 * button is shown. It also listens for logout messages until the view is deactivated. Sign-in
 * brings the remote profile's language and measurement system into the global settings, then
 * creates a local user record, possibly moving devices from the record with Id 0. Before
 * navigating, notification access checks OS permission and a signed-in user, then registers with
 * the push hub and the backend.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NLog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ReactiveUI.XamForms;
using Rg.Plugins.Popup.Services;
using Splat;
using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.BrateVik;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Linq;
using DranoDor.IoT.Models.User;

namespace QuabeTro.ViewModels
{
    public partial class HomeViewModel : BaseViewModel, IRoutableViewModel
    {
        private string _label;
        private bool isActivated;

        /// <summary>
        /// Taken once from the singleton and shared by the loading indicators, alerts and confirms
        /// in this class.
        /// </summary>
        private IUserDialogs _userDialogs = UserDialogs.Instance;
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ReactiveCommand<Unit, Unit> BluetoothButtonClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> WiFiButtonClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> SimulatorButtonClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> NavigateToProfileCommand { get; }
        public ReactiveCommand<Unit, Unit> AddDeviceButtonClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> MyDevicesButtonClickedCommand { get; }


        public ReactiveCommand<Unit, Unit> StationaryGatewayConfigurationButtonClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> QuabeTroAsGatewayConfigurationButtonClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> GatewayAlertButtonClickedCommand { get; }
        
        /// <summary>
        /// Generated reactive property bound by the view; every assignment in this class is
        /// marshalled to the main thread through Device.BeginInvokeOnMainThread.
        /// </summary>
        [Reactive] public partial bool GatewayConfigButtonIsVisible { get; set; }

        public string Label
        {
            // The getter always returns the localized resource string, whatever was last assigned
            // through the setter.
            get => Resources["ChooseConnectionType"];
            set => _label = value;

        }

        /// <summary>
        /// Joins the app version and build number, e.g. VersionString "1.4" and BuildString "27"
        /// give "1.4 (27)".
        /// </summary>
        public string VersionAndBuildNumber => AppInfo.VersionString + " (" + AppInfo.BuildString + ")";

        public ReactiveCommand<string, Unit> NavigateToAppSettingsCommand { get; }

        /// <summary>
        /// Resolved when the view model is constructed, so the LiteDB user service must already be
        /// registered with Splat; the cast needs the concrete UserLiteDBService because GetUser(0)
        /// is used below, and it throws InvalidCastException if another type is registered.
        /// </summary>
        private UserLiteDBService _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<Models.User>>();

        public HomeViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base(AppResources.Home, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            /* Reactive Commands */
            NavigateToAppSettingsCommand = ReactiveCommand.CreateFromObservable((string viewmodel) =>
            {
                // The string parameter is not used; the target view model is resolved from Splat
                // with the AppSettingsViewModel full type name as contract, and the navigation
                // result is mapped to Unit.
                return HostScreen.Router.Navigate.Execute(Locator.Current.GetService<IRoutableViewModel>(typeof(AppSettingsViewModel).FullName)).Select(_ => Unit.Default);
            });

            // The handler is async void, so the command finishes as soon as the method reaches its
            // first await; IsExecuting does not cover the token check, navigation or login.
            NavigateToProfileCommand = ReactiveCommand.Create(navigateToProfile_Clicked);
            // Task-based commands stay executing until the task completes, and ReactiveCommand
            // does not run again while executing, so repeated taps cannot open a second popup at
            // the same time.
            AddDeviceButtonClickedCommand = ReactiveCommand.CreateFromTask(async args => await addDeviceButton_ClickedAsync());
            MyDevicesButtonClickedCommand = ReactiveCommand.CreateFromTask(async args => await myDevicesButton_ClickedAsync());
            StationaryGatewayConfigurationButtonClickedCommand = ReactiveCommand.CreateFromTask(async args => await goToStationaryDeviceConfigButton_ClickedAsync());
            QuabeTroAsGatewayConfigurationButtonClickedCommand = ReactiveCommand.CreateFromTask(async args => await goToMobileGatewayConfigButton_ClickedAsync());
            GatewayAlertButtonClickedCommand = ReactiveCommand.CreateFromTask(async args => await goToNotificationSettingsButton_ClickedAsync());

            /* Handle onActivation of View */
            this.WhenActivated(async disposables =>
            {
                try
                {
                    // With zero or one stored user records the identity session is ended before
                    // the token check below; a failure while reading the store (catch below) also
                    // signs out.
                    if (_userDBService.ReadAllItems().Count() < 2) //Zeitüberschreitung, Anmeldung erneut notwendig vermeiden
                    {
                        await Locator.Current.GetService<IIdentityService>().signOutAsync();
                    }
                }
                catch (Exception)
                {
                    await Locator.Current.GetService<IIdentityService>().signOutAsync();
                }
                // The token check shows a loading indicator while it runs; the visibility update
                // is posted to the main thread because this lambda continues after awaits.
                if (await isValidLogin())
                {
                    Device.BeginInvokeOnMainThread(() => {

                        GatewayConfigButtonIsVisible = true;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {

                        GatewayConfigButtonIsVisible = false;
                    });
                }
                // Keyed by this instance and message name; HandleDeactivation removes the same
                // key, so repeated activations do not stack handlers.
                MessagingCenter.Subscribe<LogoutMessage>(this, "LogoutMessage", (LogoutMessage message) => { Device.BeginInvokeOnMainThread(() => { GatewayConfigButtonIsVisible = false; }); });

                /* Handle onDeactivation of View */
                Disposable.Create(() =>
                {
                    HandleDeactivation();
                }).DisposeWith(disposables);

                // Clears any loading indicator still showing once activation work is done.
                UserDialogs.Instance.HideLoading();
            });
        }

        private void HandleDeactivation()
        {
            MessagingCenter.Unsubscribe<LogoutMessage>(this, "LogoutMessage");
        }
        public async Task<bool> isValidLogin()
        {
            IIdentityService _identitService = Locator.Current.GetService<IIdentityService>();

            // The loading dialog is disposed when the token check returns or throws.
            using (_userDialogs.Loading())
            {
                return await _identitService.isValidToken();
            }
        }

        /// <summary>
        /// With a valid token the profile page is pushed; otherwise the full interactive login
        /// runs.
        /// </summary>
        private async void navigateToProfile_Clicked()
        {
            if (await isValidLogin())
            {
                await HostScreen.Router.Navigate.Execute(new ProfileViewModel()).ObserveOn(MainThreadScheduler);
            }
            else
            {
                await loginAsync();
            }
        }

        /// <summary>
        /// Order: connectivity check, interactive sign-in, fetch the remote user, sync the local
        /// record and settings, persist properties, then update the UI. Any exception hides
        /// loading, is logged and ends in a failure toast.
        /// </summary>
        async Task loginAsync()
        {
            try
            {

                var userManagement = new UserManagement();
                this.Log().Debug("Login Executed");

                // Returns before sign-in when there is no internet access; no loading indicator
                // has been shown yet.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await _userDialogs.AlertAsync(AppResources.NoInternetConnection, AppResources.OK);
                    return;
                }

                var isSignedIn = await userManagement.SignInAsync();

                // Loading is shown only after the interactive sign-in returns, so it does not
                // cover the sign-in UI.
                _userDialogs.ShowLoading();

                if (!isSignedIn)
                {
                    _userDialogs.HideLoading();
                    await _userDialogs.AlertAsync(AppResources.LoginFailed);
                    return;
                }

                var user = await userManagement.getUserAsync();

                if (user != null) //Login successful
                {
                    // A user already stored locally becomes the current user; the notification
                    // flag is only ever switched on here, never off.
                    var currentUserModel = _userDBService.FindById(user.Id);

                    if (currentUserModel != null)
                    {
                        GlobalSettings.Instance.CurrentUser = currentUserModel;
                        if (currentUserModel.NotificationsEnabled)
                        {
                            GlobalSettings.Instance.NotificationsEnabled = true;
                        }
                    }
                    else
                    {
                        // Language and measurement prompts run only for a user not yet stored
                        // locally.
                        var userLanguage = user.Profile.PreferredLanguage;

                        // Compares the two-letter prefix, e.g. "de-DE" against "en" differ and
                        // lead to a prompt. Substring throws if the current language is shorter
                        // than two characters, which the outer catch turns into a failed-login
                        // toast.
                        if (GlobalSettings.Instance.CurrentLanguage.Substring(0, 2) != userLanguage)
                        {
                            // Only "en" and "de" are mapped, to "en-US" and "de-DE"; any other
                            // profile language leaves the app language unchanged.
                            if (userLanguage == "en"
                                || userLanguage == "de")
                            {
                                if (userLanguage == "en")
                                {
                                    userLanguage += "-US";
                                }

                                if (userLanguage == "de")
                                {
                                    userLanguage += "-DE";
                                }
                                // Loading is hidden so the confirm dialog is visible.
                                _userDialogs.HideLoading();
                                if (await _userDialogs.ConfirmAsync(AppResources.ChangeLanguageQuestion, null, AppResources.OK, AppResources.Cancel))
                                {
                                    // The setting is stored first so the locale, the culture
                                    // message and the rebuilt main menu all read the new value.
                                    GlobalSettings.Instance.CurrentLanguage = userLanguage;

                                    _userDialogs.ShowLoading();
                                    DependencyService.Get<ILocalize>().SetLocale(new CultureInfo(GlobalSettings.Instance.CurrentLanguage));
                                    MessagingCenter.Send<object, CultureChangedMessage>(this, "CultureChangedMessage", new CultureChangedMessage(GlobalSettings.Instance.CurrentLanguage));
                                    ((MainPage)Application.Current.MainPage).ViewModel.setupMainMenuItems();
                                }
                            }
                        }

                        // "metric" becomes "IS", "imperial" and "customary" become "US"; any other
                        // value is compared and stored unchanged.
                        string userMeasurementSystem = user.Profile.MeasurementSystem;
                        if (userMeasurementSystem == "metric") { userMeasurementSystem = "IS"; }
                        if (userMeasurementSystem == "imperial" || userMeasurementSystem == "customary") { userMeasurementSystem = "US"; }

                        if (GlobalSettings.Instance.MeasurementSystem != userMeasurementSystem)
                        {
                            // Loading is hidden for the confirm; declining keeps the current
                            // measurement system.
                            _userDialogs.HideLoading();
                            if (await _userDialogs.ConfirmAsync(AppResources.ChangeMeasurementSystem))
                            {
                                GlobalSettings.Instance.MeasurementSystem = userMeasurementSystem;
                            }
                        }

                        // The email is lower-cased before it is stored; a null email throws and
                        // ends in the outer catch.
                        user.Email = user.Email.ToLowerInvariant();

                        /* User does not exist, Create User */
                        try
                        {
                            // With exactly one stored record, that record is read as the one with
                            // Id 0, and its devices are moved to the new user.
                            if (_userDBService.ReadAllItems().Count() == 1)
                            {
                                var newUserModel = new Models.User(user)
                                {
                                    Id = user.Id,
                                    Email = user.Email,
                                };

                                // The new user is created and made current before the device
                                // transfer, so both records exist when the two updates run.
                                _userDBService.CreateItem(newUserModel);
                                GlobalSettings.Instance.CurrentUser = newUserModel;
                                //Integrate unbound devices and adress into new user
                                var oldUserModel = _userDBService.GetUser(0);
                                newUserModel.Devices = oldUserModel.Devices;
                                _userDBService.UpdateItem(newUserModel);
                                // The Id 0 record is kept but left without devices, so the same
                                // devices are not owned by two records.
                                oldUserModel.Devices = null; //no edits
                                _userDBService.UpdateItem(oldUserModel);

                            }
                            else
                            {
                                var newUserModel = new Models.User(user)
                                {
                                    Id = user.Id,
                                    Email = user.Email,
                                };

                                _userDBService.CreateItem(newUserModel);
                                GlobalSettings.Instance.CurrentUser = newUserModel;
                            }
                        }
                        catch (Exception exc)
                        {
                            // Only an InvalidCastException runs the same create-and-transfer
                            // steps; any other exception type is caught here and the flow goes on
                            // to the success steps without a new local record.
                            if (exc.GetType() == typeof(System.InvalidCastException))
                            {
                                var newUserModel = new Models.User(user)
                                {
                                    Id = user.Id,
                                    Email = user.Email,
                                };

                                _userDBService.CreateItem(newUserModel);
                                GlobalSettings.Instance.CurrentUser = newUserModel;

                                //Integrate unbound devices and address into new user
                                var oldUserModel = _userDBService.GetUser(0);
                                newUserModel.Devices = oldUserModel.Devices;
                                _userDBService.UpdateItem(newUserModel);
                                oldUserModel.Devices = null; //no edits
                                _userDBService.UpdateItem(oldUserModel);

                            }
                        }
                    }

                    // Persists Application.Properties so the settings changed above survive a
                    // restart.
                    await Application.Current.SavePropertiesAsync();

                    /* show button when profile is signed in */
                    Device.BeginInvokeOnMainThread(() => {

                        GatewayConfigButtonIsVisible = true;

                    });
                    ((MainPage)Application.Current.MainPage).ViewModel.addLogout();

                    UserDialogs.Instance.Toast(AppResources.SuccessfullySignedIn);

                }
                else
                {
                    // No user came back after sign-in, so properties are saved and the session is
                    // ended before the failure toast.
                    await Application.Current.SavePropertiesAsync();
                    await userManagement.signOutAsync();

                    UserDialogs.Instance.Toast(AppResources.LoginFailed);
                }

                _userDialogs.HideLoading();
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();
                this.Log().Debug(ex, "Exception logging in");
                UserDialogs.Instance.Toast(AppResources.LoginFailed);
            }
        }

        private async Task addDeviceButton_ClickedAsync()
        {
           // Opens the connection-type popup with animation.
           await PopupNavigation.Instance.PushAsync(new ChooseConnectionTypePopupPage(), true);
        }

        private async Task myDevicesButton_ClickedAsync()
        {
            await HostScreen.Router.Navigate.Execute(new MyDevicesViewModel()).ObserveOn(MainThreadScheduler);
        }

        private async Task<Unit> goToNotificationSettingsButton_ClickedAsync()
        {
            try
            {
                // When notifications are already enabled, registration is skipped and the history
                // page opens directly.
                if (!GlobalSettings.Instance.NotificationsEnabled)
                {
                    if (await _userDialogs.ConfirmAsync(AppResources.ActiveNotifcationsQuestion, null, AppResources.OK, AppResources.Cancel))
                    {
                        if (await registerForRemoteNotificationsAsync())
                        {
                            await HostScreen.Router.Navigate.Execute(new NotificationHistoryViewModel()).ObserveOn(MainThreadScheduler);
                        }
                    }
                    return Unit.Default;
                }
                else
                {
                    await HostScreen.Router.Navigate.Execute(new NotificationHistoryViewModel()).ObserveOn(MainThreadScheduler);
                    return Unit.Default;
                }
            }
            catch (Exception)
            {
                // Any failure in registration or navigation is logged at debug level and the
                // method still returns Unit.Default.
                this.Log().Debug("Exception when Registerign for notifications at HomeViewModel");
                return Unit.Default;
            }
        }

        /* Registration for Azure Push Notifications */
        async Task<bool> registerForRemoteNotificationsAsync()
        {
            // Without OS notification permission the user may open system settings, but the method
            // returns false either way and nothing is registered.
            if (!DependencyService.Get<IAppSettingsService>().getApplicationNotificationSettings())
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsToGrantPermissionsQuestion, AppResources.NotificationsDeactivated, AppResources.Settings, AppResources.Cancel))
                {
                    AppInfo.ShowSettingsUI();
                }
                return false;
            }

            // An Id of 0 marks the local record of a user who is not signed in; the user is
            // alerted and sent back.
            if (GlobalSettings.Instance.CurrentUser.Id == 0)
            {
                await _userDialogs.AlertAsync(AppResources.SignInRequired);
                HostScreen.Router.NavigateBack.Execute().Subscribe();
                return false;
            }

            var deviceManagement = new UserManagement();
            // Both registrations always run, the notification hub first and then the backend
            // handle, and both must succeed for notifications to be enabled.
            var registeredAtNotificationHub = await RegisterForRemoteNotifications();
            var response = await deviceManagement.registerPnsHandleAsync();
            var registeredPnsHandle = response.IsSuccessStatusCode;

            if (registeredAtNotificationHub && registeredPnsHandle)
            {
                _userDialogs.Toast(AppResources.NotificationRegistrationSuccessful);
                GlobalSettings.Instance.NotificationsEnabled = true;
                return true;
            }
            else
            {
                // Any failed registration clears the global flag, so the next tap asks again.
                GlobalSettings.Instance.NotificationsEnabled = false;
                if (!registeredAtNotificationHub)
                {
                    await _userDialogs.AlertAsync(AppResources.CouldntRegisterForNotifications);
                }
                if (!registeredPnsHandle)
                {
                    await _userDialogs.AlertAsync(AppResources.CouldntRegisterForNotifications);
                }
                return false;
            }
        }

        async Task<bool> RegisterForRemoteNotifications()
        {
            // Passes the hub connection string and hub name to the platform push-notification
            // service and returns its success flag.
            return await DependencyService.Get<IPushNotificationService>().RegisterForRemoteNotificationsAsync("Endpoint=sb://notifications-prod.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>", "notificationhub-prod");
        }

        private async Task goToStationaryDeviceConfigButton_ClickedAsync()
        {
            // Opens the notification history page.
            await HostScreen.Router.Navigate.Execute(new NotificationHistoryViewModel()).ObserveOn(MainThreadScheduler);
        }

        private async Task goToMobileGatewayConfigButton_ClickedAsync()
        {
            // This local variable hides the field but refers to the same singleton dialogs
            // instance.
            var _userDialogs = UserDialogs.Instance;


            // Without a stored gateway id the user picks between adding an existing gateway and
            // creating a new one.
            if (GlobalSettings.Instance.GatewayId == null)
            {
                bool result = await _userDialogs.ConfirmAsync(AppResources.AddOrCreateGatewayDevice, AppResources.GatewayDeviceConfig, AppResources.AddExisting, AppResources.CreateNew);
                // ConfirmAsync returns false for the cancel button, labelled CreateNew here, which
                // opens device settings in gateway mode; true opens the gateway selection popup.
                if (!result)
                {
                    await HostScreen.Router.Navigate.Execute(new IoTDeviceGeneralSettingsViewModel(true)).ObserveOn(MainThreadScheduler);
                }
                else { await PopupNavigation.Instance.PushAsync(new GatewaySelectionPage(), true); }

            }
            else { await HostScreen.Router.Navigate.Execute(new IoTDeviceGeneralSettingsViewModel(true)).ObserveOn(MainThreadScheduler); }

           

        }

    }
}
