/*
 * Drives the app's side menu and acts as the ReactiveUI screen that owns the routing stack,
 * registering itself in Splat as the IScreen. It builds three base menu entries and appends
 * profile and logout entries when the identity service reports a valid token, then removes them
 * again on logout. Whether those signed-in entries are present is judged by the list count: more
 * than four means present. A selection flows from SelectedMainMenuItem through
 * MainMenuSelectedCommand into MainMenuItem_Selected. That method closes the drawer, may ask
 * before leaving a device view, broadcasts a SideMenuNavigationMessage and resets the router to
 * the item's target. Incoming push notifications are stored per user and shown as alerts when
 * online.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NLog;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using QuabeTro.Messages;
using QuabeTro.Models;
using QuabeTro.Pages;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.BrateVik;
using ReactiveUI.SourceGenerators;
using System.Reactive.Disposables;
using QuabeTro.LanguageResources;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace QuabeTro.ViewModels {
    public partial class MainViewModel : BaseViewModel, IScreen {
        /// <summary>
        /// MainMenuItem_Selected sets this to false before doing anything else with a selection.
        /// </summary>
        [Reactive]
        public partial bool IsPresented { get; set; } = false;
        DeviceManagement _deviceManagement = null;
        /// <summary>
        /// The only command built here; it receives every non-null SelectedMainMenuItem plus the
        /// Home item pushed at construction.
        /// </summary>
        public ReactiveCommand<MainMenuCellViewModel, Unit> MainMenuSelectedCommand { get; }
        public ReactiveCommand<MainMenuCellViewModel, Unit> MenuGoToHomeClickedCommand { get; }
        public ReactiveCommand<MainMenuCellViewModel, Unit> MenuGoToMyDevicesClickedCommand { get; }
        public ReactiveCommand<MainMenuCellViewModel, Unit> MenuGoToSettingsCommand { get; }
        public ReactiveCommand<MainMenuCellViewModel, Unit> NavigateToMenuItem { get; }
        public ReactiveCommand<MainMenuCellViewModel, Unit> MenuGoToProfileDataCommand { get; }
        public ReactiveCommand<MainMenuCellViewModel, Unit> LogoutCommand { get; }

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captured once and used for the alerts and confirmations below; other methods call
        /// UserDialogs.Instance directly.
        /// </summary>
        IUserDialogs _userDialogs = UserDialogs.Instance;

        [Reactive]
        public partial MainMenuCellViewModel SelectedMainMenuItem { get; set; }

        [Reactive]
        public partial ObservableCollection<MainMenuCellViewModel> MainMenuItems { get; set; }
        private string _message = AppResources.Language;
        public string Message {
            get { return _message;  }
            // The setter first resets the backing field to AppResources.Language, so
            // RaiseAndSetIfChanged compares the new value with that string rather than with the
            // previously stored one.
            set {
                _message = AppResources.Language;
                this.RaiseAndSetIfChanged(ref _message, value);
            }
        }

        /// <summary>
        /// Combines the two Xamarin.Essentials strings as the version, a space, then the build in
        /// parentheses.
        /// </summary>
        public string VersionAndBuildNumber {
            get {
                return AppInfo.VersionString + " (" + AppInfo.BuildString + ")";
            }
        }
        public RoutingState Router { get; }

        [Reactive]
        public partial bool IsLogoutVisible { get; set; } = false;
        public MainViewModel(IScheduler mainThreadScheduler = null,
                           IScheduler taskPoolScheduler = null,
                               IScreen hostScreen = null) :
               base("MainMenu", mainThreadScheduler, taskPoolScheduler, hostScreen) {

            // Must exist before anything navigates, because MainMenuItem_Selected reads and resets
            // it on the first selection.
            Router = new RoutingState();
            // Registered as a constant, so later resolutions of IScreen through Locator return
            // this instance and its Router.
            Locator.CurrentMutable.RegisterConstant(this, typeof(IScreen));
            // Must run before the pipeline below, since StartWith reads MainMenuItems.First() and
            // would throw on a null or empty collection.
            setupMainMenuItems();
            // The returned task is started but not awaited, so the command completes before the
            // navigation work inside MainMenuItem_Selected finishes.
            MainMenuSelectedCommand = ReactiveCommand.Create<MainMenuCellViewModel>(listItem => { MainMenuItem_Selected(listItem).ConfigureAwait(false); });

            // WhenAnyValue first emits the current value, which is null and filtered out;
            // StartWith then injects the Home item so the command runs once at construction and
            // fills the empty router.
            this.WhenAnyValue(x => x.SelectedMainMenuItem)
                .Where(x => x != null)
                .StartWith(MainMenuItems.First())
                .InvokeCommand(MainMenuSelectedCommand);

            // Each activation rebuilds the menu, then re-adds the signed-in entries only if the
            // token check passes, so the menu follows the current theme and login state.
            this.WhenActivated(async (CompositeDisposable disposables) => {
                this.setupMainMenuItems();
                await this.checkIfLoggedIn();
                // A logout message from elsewhere strips the signed-in entries on the main thread.
                MessagingCenter.Subscribe<LogoutMessage>(this, "LogoutMessage", (message) => {
                    Device.BeginInvokeOnMainThread(() => {
                        this.removeSignedInSideMenuItems();
                    });
                });

                // Pairs the subscription above with an unsubscribe when the view deactivates, so
                // each activation leaves at most the subscription it made.
                Disposable
                    .Create(() => this.HandleDeactivation())
                    .DisposeWith(disposables);
            });

        }
        private void HandleDeactivation() {
            MessagingCenter.Unsubscribe<LogoutMessage>(this, "LogoutMessage");
        }

        /// <summary>
        /// Adds the profile and logout entries without checking the token; in light theme their
        /// icons use the "_blue" suffix, unlike the base entries.
        /// </summary>
        public void addLogout() {
            Device.BeginInvokeOnMainThread(() => {
                OSAppTheme theme = GlobalSettings.Instance.CurrentTheme;
                string darkModeIdentifier = "_blue";
                if (theme == OSAppTheme.Dark) {
                    darkModeIdentifier = "_white";
                }
                Device.BeginInvokeOnMainThread(() => {
                    MainMenuCellViewModel logoutItem = new MainMenuCellViewModel {
                        Title = AppResources.Logout,
                        Tag = 6,
                        Icon = "logout" + darkModeIdentifier + ".png",
                        TargetType = typeof(HomeViewModel)
                    };
                    MainMenuCellViewModel profileDataItem = new MainMenuCellViewModel {
                        Title = AppResources.ProfileData,
                        Tag = 5,
                        Icon = "person" + darkModeIdentifier + ".png",
                        TargetType = typeof(ProfileViewModel)
                    };
                    // Guards against duplicates: with the three base entries the list grows to
                    // five, and a second call sees five and adds nothing.
                    if (MainMenuItems.Count() <= 4) {
                        MainMenuItems.Add(profileDataItem);
                        MainMenuItems.Add(logoutItem);
                    }
                });
            });

        }
        /// <summary>
        /// Assumes profile and logout are the last two entries, in the order addLogout and
        /// checkIfLoggedIn append them; for example five entries drop back to three, while three
        /// are left untouched.
        /// </summary>
        public void removeSignedInSideMenuItems() {
            Device.BeginInvokeOnMainThread(() => {
                if (MainMenuItems.Count() > 4) {
                    MainMenuItems.RemoveAt(MainMenuItems.Count - 1);
                    MainMenuItems.RemoveAt(MainMenuItems.Count - 1);
                }
            });
        }
        /// <summary>
        /// Any exception from the identity service is logged at debug level and reported as not
        /// logged in, so callers only ever see true or false.
        /// </summary>
        public async Task<bool> isValidLogin() {
            IIdentityService identityService = Locator.Current.GetService<IIdentityService>();
            try {
                return await identityService.isValidToken();
            }
            catch (Exception e) {
                this.Log().Debug(e, "Exception when logging in");
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole collection rather than clearing it, which drops any signed-in
        /// entries; tags 1 to 3 are the values MainMenuItem_Selected switches on.
        /// </summary>
        public void setupMainMenuItems() {
            OSAppTheme theme = GlobalSettings.Instance.CurrentTheme;
            // Light theme uses the plain icon names here, while the signed-in entries use the
            // "_blue" variants.
            string darkModeIdentifier = "";
            if (theme == OSAppTheme.Dark) {
                darkModeIdentifier = "_white";
            }
            ObservableCollection<MainMenuCellViewModel>  MainMenuItemsTemp = new ObservableCollection<MainMenuCellViewModel> {
                new MainMenuCellViewModel {
                    Title = AppResources.Home,
                    Tag = 1,
                    Icon = "home" + darkModeIdentifier + ".png",
                    TargetType = typeof(HomeViewModel)
                },
                new MainMenuCellViewModel {
                    Title = AppResources.MyDevices,
                    Tag = 2,
                    Icon = "fan" + darkModeIdentifier + ".png",
                    TargetType = typeof(MyDevicesViewModel)
                },
                new MainMenuCellViewModel {
                    Title = AppResources.Settings,
                    Tag = 3,
                    Icon = "settings" + darkModeIdentifier + ".png",
                    TargetType = typeof(AppSettingsViewModel)
                }
            };
            MainMenuItems = MainMenuItemsTemp;
        }
        /// <summary>
        /// Awaits the token check off the UI work, then adds the entries on the main thread under
        /// the same count guard as addLogout.
        /// </summary>
        public async Task checkIfLoggedIn() {
            if (await isValidLogin()) {


                Device.BeginInvokeOnMainThread(() => {
                    OSAppTheme theme = GlobalSettings.Instance.CurrentTheme;
                    string darkModeIdentifier = "_blue";
                    if (theme == OSAppTheme.Dark) {
                        darkModeIdentifier = "_white";
                    }

                    MainMenuCellViewModel logoutItem = new MainMenuCellViewModel {
                        Title = AppResources.Logout,
                        Tag = 6,
                        Icon = "logout" + darkModeIdentifier + ".png",
                        TargetType = typeof(HomeViewModel)
                    };
                    MainMenuCellViewModel profileDataItem = new MainMenuCellViewModel {
                        Title = AppResources.ProfileData,
                        Tag = 5,
                        Icon = "person" + darkModeIdentifier + ".png",
                        TargetType = typeof(ProfileViewModel)
                    };
                    if (MainMenuItems.Count() <= 4) {
                        MainMenuItems.Add(profileDataItem);
                        MainMenuItems.Add(logoutItem);
                    }
                });
            }
        }

        /// <summary>
        /// The notification is stored under the current user's id unless its data carries a
        /// "userId" entry.
        /// </summary>
        public async Task RemoteMessageReceivedAsync(RemoteNotification remoteNotification) {
            UserLiteDBService userLiteDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
            int userId = GlobalSettings.Instance.CurrentUser.Id;
            if (remoteNotification.Data.ContainsKey("userId")) {
                // On a value that fails to parse, TryParse sets userId to 0, so a value such as
                // "abc" files the notification under id 0 instead of the current user.
                Int32.TryParse(remoteNotification.Data["userId"], out userId);
            }
            // Stored regardless of connectivity; only the alert below depends on having internet
            // access.
            userLiteDBService.upsert(userId, remoteNotification);
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet) {
                await _userDialogs.AlertAsync(remoteNotification.Body, remoteNotification.Title, AppResources.OK);
            }
        }

        /// <summary>
        /// Declining the confirmation leaves everything unchanged; accepting signs out, shows a
        /// toast, drops the signed-in menu entries and then broadcasts a Home navigation request
        /// under the "LogoutMessage" name.
        /// </summary>
        public async Task logoutAsync() {
            var dialogResult = await UserDialogs.Instance.ConfirmAsync(AppResources.WantToLogout, null, AppResources.OK, AppResources.Cancel);
            if (dialogResult) {
                IIdentityService identityService = Locator.Current.GetService<IIdentityService>();
                await identityService.signOutAsync();
                UserDialogs.Instance.Toast(AppResources.SuccessfullySignedOut);
                Device.BeginInvokeOnMainThread(() => {
                    this.removeSignedInSideMenuItems();
                });
                MessagingCenter.Send(new SideMenuNavigationMessage {
                    NavigateTo = SideMenuNavigationItem.Home
                }, "LogoutMessage");
            }
        }
        /// <summary>
        /// Every path first closes the drawer; profile selection returns early, while every other
        /// tag ends in the generic router navigation at the bottom.
        /// </summary>
        public async Task MainMenuItem_Selected(MainMenuCellViewModel item) {
            IsPresented = false;
            // On the very first selection the stack is empty, so the target is resolved by its
            // full type name as the Splat contract and the stack is reset to it.
            if (Router.GetCurrentViewModel() == null) {
                IRoutableViewModel viewModel = Locator.Current.GetService<IRoutableViewModel>(item.TargetType.FullName);
                Router.NavigateAndReset.Execute(viewModel).ObserveOn(MainThreadScheduler).Subscribe();
            }
            // Selecting the entry already shown does nothing; logout is exempt because its target
            // is HomeViewModel and it must still run while Home is displayed.
            if (Router.GetCurrentViewModel().GetType() == item.TargetType && item.Tag != 6) {
                return;
            }
           
            // Leaving the device view needs confirmation; cancelling aborts before any message is
            // sent.
            if(Router.GetCurrentViewModel().GetType() == typeof(TabbedDeviceViewModel)) {
                var result = await _userDialogs.ConfirmAsync(AppResources.ConnectionWillBeDisconnected, null, AppResources.OK, AppResources.Cancel);
                if (!result) return;
            }
            switch (item.Tag) {
                case 1:
                    MessagingCenter.Send(new SideMenuNavigationMessage {
                        NavigateTo = SideMenuNavigationItem.Home
                    }, "SideMenuNavigationMessage");
                    break;
                case 2:
                    MessagingCenter.Send(new SideMenuNavigationMessage {
                        NavigateTo = SideMenuNavigationItem.MyDevices
                    }, "SideMenuNavigationMessage");
                    break;
                case 3:
                    MessagingCenter.Send(new SideMenuNavigationMessage {
                        NavigateTo = SideMenuNavigationItem.AppSettings
                    }, "SideMenuNavigationMessage");
                    break;
                case 4:
                    MessagingCenter.Send(new SideMenuNavigationMessage {
                        NavigateTo = SideMenuNavigationItem.InfoAbout
                    }, "SideMenuNavigationMessage");
                    break;
                // Profile is handled entirely here: the loading indicator lasts until the using
                // block ends, and without a user id it signs in, or alerts when offline, instead
                // of navigating.
                case 5:
                    MessagingCenter.Send(new SideMenuNavigationMessage {
                        NavigateTo = SideMenuNavigationItem.Profile
                    }, "SideMenuNavigationMessage");
                    using (UserDialogs.Instance.Loading()) {
                        // An id equal to default, which is 0 for an int id, is treated as no
                        // signed-in user.
                        if (GlobalSettings.Instance.CurrentUser.Id == default) {
                            UserManagement userManagement = new UserManagement();
                            this.Log().Debug("Login Executed");
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                                await _userDialogs.AlertAsync(AppResources.NoInternetConnection, null, AppResources.OK);
                            }
                            else {
                                await userManagement.SignInAsync();
                            }
                        }
                        else {
                            ProfileViewModel profileViewModel = new ProfileViewModel();
                            Router.NavigateAndReset.Execute(profileViewModel).Subscribe();
                        }
                    }
                    return;
                // After logging out, whether or not it was confirmed, control falls through to the
                // generic navigation, which resets the router to HomeViewModel.
                case 6:
                    await this.logoutAsync();
                    break;
            }
            IRoutableViewModel routableVM = Locator.Current.GetService<IRoutableViewModel>(item.TargetType.FullName);
            // Navigation only happens once the stack holds at least one view model.
            if (Router.NavigationStack.Count >= 1) {
                this.Log().Debug("Router is navigating to: " + item.TargetType.FullName);
                try {
                    // This target is shown as a popup over the current page, so the router stack
                    // is left unchanged.
                    if (item.TargetType.FullName == "QuabeTro.Pages.AboutPopupPage") {
                        await PopupNavigation.Instance.PushAsync(new AboutPopupPage());
                    } else {
                        // Catch turns a navigation error into a logged emission of the same view
                        // model, so the await completes instead of throwing.
                        await Router.NavigateAndReset.Execute(routableVM)
                            .Catch((Exception navigationException) => Observable.Start(() => {
                                logger.Debug("Exception when navigating" + navigationException.ToString());
                                return routableVM;
                            }));
                    }
                }
                catch (Exception exc) {
                    // Any other failure hides a loading indicator that may still be visible and is
                    // only logged, so the menu stays usable.
                    UserDialogs.Instance.HideLoading();
                    logger.Debug("Exception when navigating" + exc.ToString());
                }
            }
        }
    }
}
