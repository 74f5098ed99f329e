/*
 * Runs the tab screen for one connected device. The constructor takes the device from the device
 * service, brings the device's stored menu and translations up to date, and creates one view model
 * per tab, all sharing that service. Activation fills in a missing serial number, keeps the
 * subtitle in step with the selected tab, subscribes to connection loss and side-menu navigation,
 * and starts background parameter polling if it is not already running. Commands start or stop
 * cloud data transfer through the service's gateway, open the settings page, or disconnect and
 * reset navigation to the device list. The connection-lost, side-menu and disconnect paths all
 * tear down through DisconnectAsync.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Splat;
using System.Reactive.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using Acr.UserDialogs;
using QuabeTro.Models;
using QuabeTro.Services;
using ReactiveUI.XamForms;
using QuabeTro.BrateVik;
using Device = Xamarin.Forms.Device;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Messages;
using Xamarin.Forms;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using QuabeTro.Pages;
using System.Collections.ObjectModel;
using QuabeTro.Extensions;
using DranoDor.IoT.Gateway;
using static Acr.UserDialogs.UserDialogs;
using NLog;
using QuabeTro.Services.Database;
using Newtonsoft.Json;
using System.IO;
using Rg.Plugins.Popup.Services;
using System.Reactive.Concurrency;
using QuabeTro.LanguageResources;

namespace QuabeTro.ViewModels
{
    public partial class TabbedDeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so one flag is shared by every instance. Only the info command writes it here
        /// (to false), and nothing in this class reads it.
        /// </summary>
        public static bool DisconnectAndExitTabbedDevice { get; set; } = true;

        private IBelteMex _currentBelteMex;
        public IBelteMex CurrentDevice { get; private set; }
        private IDeviceService _deviceService;
        private EventHandler deviceDisconnectedHandler;
        /// <summary>
        /// Set in handleActivation from the device's connection type, and used there to pick the
        /// disconnect icon.
        /// </summary>
        public ConnectionTechnology connectionType;

        private static IUserDialogs _dialogs = UserDialogs.Instance;
        private Logger logger;
        private bool _initialized;
        private UserLiteDBService _userDBService;

        private BrateVikGateway _brateVikGateway;
        private IDisposable _disconnectDisposable;
        private int _publishIntervalTelemetry;

        /// <summary>
        /// Holds the activation's disposables. SubscribeToDisconnectEvent attaches its subscription
        /// to this, so it must be assigned before handleActivation runs.
        /// </summary>
        private CompositeDisposable _disposables;
        private readonly object _lockObject;

        public ReactiveCommand<Unit, Unit> openInfoDevicePage_ClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> disconnectDevice_ClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> uploadDeviceData_ClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> NavigateToInfoPage { get; }

        [Reactive]
        public partial string DisconnectIcon { get; set; } = "default_connection.png";
        [Reactive]
        public partial string InfoIcon { get; set; } = "info.png";
        [Reactive]
        public partial ObservableCollection<Page> Tabs { get; set; }
        [Reactive]
        public partial Page CurrentPage { get; set; }
        [Reactive]
        public partial string Subtitle { get; set; }
        public ReactiveCommand<Page, Unit> CurrentPageChangedCommand { get; }

        public bool DeviceDisconnectedSubscribed { get; private set; }

        public DashboardViewModel DashboardTabVM { get; set; }
        public AnalyzeTabViewModel AnalyzeTabVM { get; set; }
        public DeviceErrorLogViewModel DeviceErrorLogTabVM { get; set; }
        public StatisticTabViewModel StatistiTabVM { get; set; }
        public ParameterTabViewModel ParameterTabVM { get; set; }
        public User CurrentUser { get; private set; }
        /// <summary>
        /// Mirrors GlobalSettings.Instance.IsDataBeingTransferred for binding. It is written on the
        /// main thread, while the global value is written right away, so the two can briefly
        /// differ.
        /// </summary>
        [Reactive] public partial bool IsDataBeingTransferred { get; private set; }


        public TabbedDeviceViewModel(
            IDeviceService deviceService,
            IScheduler mainThreadScheduler = null,
            IScheduler taskPoolScheduler = null,
            IScreen hostScreen = null)
                 : base("", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            logger = NLog.LogManager.GetCurrentClassLogger();
            _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
            _lockObject = new object();

            // The lambda reads _deviceService when the command runs, not here, so it sees the
            // value assigned a few lines below.
            NavigateToInfoPage = ReactiveCommand.CreateFromObservable(
                () => HostScreen.Router.Navigate.Execute(new DeviceSettingsViewModel(_deviceService, ConnectionTechnology.Bluetooth))
                      .Select(_ => Unit.Default));

            _deviceService = deviceService;
            // The device is read from the service once, and both fields point at that same object
            // for the life of this view model.
            _currentBelteMex = _deviceService.GetDevice();
            CurrentDevice = _currentBelteMex;

            openInfoDevicePage_ClickedCommand = ReactiveCommand.CreateFromTask(
                async () => { await openInfoDevicePage_ClickedAsync(); });

            disconnectDevice_ClickedCommand = ReactiveCommand.CreateFromTask(
                async (sender) => { await disconnectDevice_ClickedAsync(sender); });

            uploadDeviceData_ClickedCommand = ReactiveCommand.CreateFromTask(
                    async (sender) => { return await uploadDeviceData_ClickedAsync(sender); });

            // Called through the CurrentPage subscription set up on activation, so the subtitle
            // follows the selected tab.
            CurrentPageChangedCommand = ReactiveCommand.Create<Page>((Page page) => { changeTitleAndSubtitle(page); });

            Title = _currentBelteMex.Title;
            this.Log().Debug("Update DeviceMenu...");
            // Runs before the tab view models are created, so they see the refreshed menu and
            // translations.
            UpdateDeviceMenu(_currentBelteMex);

            DashboardTabVM = new DashboardViewModel(_deviceService);
            AnalyzeTabVM = new AnalyzeTabViewModel(_deviceService);
            DeviceErrorLogTabVM = new DeviceErrorLogViewModel(_deviceService);
            StatistiTabVM = new StatisticTabViewModel(_deviceService);
            ParameterTabVM = new ParameterTabViewModel(_deviceService);


            this.WhenActivated(async (CompositeDisposable disposables) =>
            {
                _disposables = disposables;

                Title = _currentBelteMex.Title;

                if (string.IsNullOrEmpty(CurrentDevice.SerialNumber))
                {
                    // Devices saved without a serial number get one built from input registers 3
                    // to 8. The result is stored under the current user's id, so later activations
                    // skip this step.
                    CurrentDevice.SerialNumber = getDeviceSignature(CurrentDevice.DataStore.InputRegisters);
                    _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);
                }

                this.WhenAnyValue(x => x.CurrentPage)
                    .Where(x => x != null)
                    .InvokeCommand(CurrentPageChangedCommand);

                await handleActivation();

                // Runs on deactivation: each tab is told it is disappearing, and the side-menu
                // subscription is removed if its handler has not already removed it.
                Disposable
                .Create(() =>
                {
                    if (Tabs != null)
                    {
                        foreach (var page in Tabs)
                        {
                            (page as ITabbedPageTab).OnTabbedPageDisappearing();
                        }
                    }

                    MessagingCenter.Unsubscribe<SideMenuNavigationMessage>(this, "SideMenuNavigationMessage");


                })
                .DisposeWith(disposables);
            });
        }
        /// <summary>
        /// Appends each of input registers 3 to 8 that is present as hex with at least two digits,
        /// in key order. Missing keys are skipped. For example, {3:1, 4:255, 5:16} gives "01FF10",
        /// and a value of 4096 adds "1000". If none of the keys are present, the result is empty.
        /// </summary>
        public static string getDeviceSignature(ConcurrentDictionary<int, int> InputRegister)
        {
            string Signature = "";

            // Generate DeviceSignature
            for (int i = 3; i <= 8; i++)
            {
                if (InputRegister.ContainsKey(i))
                {
                    Signature = Signature + InputRegister[i].ToString("X2");
                }
            }

            return Signature;
        }

        /// <summary>
        /// Toggles cloud data transfer, and does nothing for simulator devices. If a transfer is
        /// running, it asks for confirmation and stops it. Otherwise a signed-in user is required:
        /// without a configured gateway id the user picks an existing gateway or creates one, and
        /// with an id the gateway is started after confirmation.
        /// </summary>
        private async Task<Unit> uploadDeviceData_ClickedAsync(object sender)
        {
            if (_currentBelteMex.ConnectionType != ConnectionTechnology.Simulator)
            {
                // Gateway bereits gestartet, dann stoppen
                if (IsDataBeingTransferred)
                {
                    var cts = await _dialogs.ConfirmAsync(AppResources.StopTransferQuestion, okText: AppResources.OK, cancelText: AppResources.Cancel);

                    if (cts)
                    {
                        try
                        {
                            using (_dialogs.Loading())
                            {
                                // Runs the stop on the thread pool and awaits it through Unwrap.
                                // The loading dialog is disposed only after the gateway has
                                // stopped.
                                await Task.Factory.StartNew(async () =>
                                {
                                    await _deviceService.stopBrateVikGatewayAsync().ConfigureAwait(false);
                                }).Unwrap();
                            }
                            // Reached only if the stop did not throw. On failure both flags keep
                            // saying that a transfer is running.
                            GlobalSettings.Instance.IsDataBeingTransferred = false;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsDataBeingTransferred = false;
                            });

                            _dialogs.Toast(AppResources.TransferStopped);
                        }
                        catch (Exception)
                        {
                            this.Log().Debug("Exception when stopping Device Data transferring");
                        }
                    }
                }

                else
                {
                    // Button darf nur gedrückt werden, wenn auch ein User eingeloggt ist.
                    CurrentUser = GlobalSettings.Instance.CurrentUser;

                    if (GlobalSettings.Instance.AuthResponseMsg == null)
                    {
                        await _dialogs.AlertAsync(AppResources.SignInRequired);
                    }
                    else
                    {
                        DeviceManagement devMngmt = new DeviceManagement();

                        if (GlobalSettings.Instance.GatewayId == null)
                        {
                            bool cts = await _dialogs.ConfirmAsync(AppResources.AddOrCreateGatewayDevice,
                                AppResources.GatewayDeviceConfig,
                                AppResources.AddExisting,
                                AppResources.CreateNew);

                            if (cts)
                            {
                                // Opens gateway selection as a popup on top of the current page,
                                // so the tab screen stays on the navigation stack.
                                await PopupNavigation.Instance.PushAsync(new GatewaySelectionPage());
                            }
                            else
                            {
                                // The true argument sets the settings page up for a gateway rather
                                // than a device.
                                var nextPageViewModel = new IoTDeviceGeneralSettingsViewModel(true);

                                // Navigate to the IoT Device General Settings Page with isGateway = true, so the content is customized
                                await HostScreen.Router.Navigate.Execute(nextPageViewModel)
                                    .ObserveOn(MainThreadScheduler);
                            }
                        }
                        else
                        {
                            var ctsNew = await _dialogs.ConfirmAsync(AppResources.StartTransfer, null, null, null);

                            if (ctsNew)
                            {
                                _dialogs.ShowLoading();
                                // The started work hides the loading dialog itself on both success
                                // and failure, because nothing after this call does so.
                                await Task.Factory.StartNew(async () =>
                                {
                                    try
                                    {
                                        await _deviceService.startBrateVikGatewayAsync();
                                        GlobalSettings.Instance.IsDataBeingTransferred = true;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            IsDataBeingTransferred = true;
                                        });

                                        _dialogs.Toast(AppResources.TransferStarted);
                                        _dialogs.HideLoading();

                                    }
                                    catch (Exception exc)
                                    {
                                        this.Log().Error(exc, "Exception starting Gateway");
                                        _dialogs.Toast(AppResources.ErrorStartingGateway);
                                        _dialogs.HideLoading();
                                    }
                                });
                            }
                        }
                    }
                }
            }
            return Unit.Default;
        }
        /// <summary>
        /// Replaces the device's saved main menu when the menu manager's newest menu for its
        /// product code has a later creation date. The device's own parameter visibility settings
        /// are applied to the new menu first so they are kept. The refreshed device is saved for
        /// the current user. All of the device's translations are then copied into App.Translations
        /// by language code, overwriting existing entries.
        /// </summary>
        private void UpdateDeviceMenu(IBelteMex device)
        {
            var menuHandler = new BelteMexLoadMenuManager();
            var menu = menuHandler.GetDeviceMainMenuItem(device.ProductCode);
            var _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

            // Prüfen, ob sich das Hauptmenü geändert hat.
            // Achtung, das Geräte-Hauptmenü bezieht sich hier immer auf die neueste Versionsnummer.
            // Es muss daher das Erstellungsdatum des Geräte-Hauptmenüs verglichen werden. Ist dieses aktueller im Vergleich
            // zum Erstellungsdatum des zur Hauptform gehörenden Geräts im DataStore, muss das Menue neu geladen werden.

            if (device.DeviceMenu.CreationDateUTC < menu.CreationDateUTC)
            {
                // Änderungen am Main-Menu nur on the fly übernehmen
                menu.AdjustParameterVisibilitySettings(device.ParameterVisbilitySettings);

                device.DeviceMenu = menu;
                device.Translations = menuHandler.GetDeviceMenuTexts(device.DeviceMenu.ID);
                // Persists CurrentDevice, which is the same object as the device passed in from
                // the constructor.
                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);
            }

            // Sollten die Übersetzungen fehlen, diese nachträglich aus dem Gerätemenu holen
            if (device.Translations.Count == 0)
            {
                device.Translations = menuHandler.GetDeviceMenuTexts(device.DeviceMenu.ID);
                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);
            }

            // Übersetzungstexte in App.Translations speichern
            foreach (var text in device.Translations)
            {
                App.Translations[text.LanguageCode] = text.Texts;
            }
        }
        /// <summary>
        /// Run from the activation block. It shows a loading dialog, sets the disconnect icon,
        /// subscribes to connection loss (except for simulators) and to side-menu messages, and
        /// starts background polling only if it is not already on. Exceptions are logged and
        /// rethrown to the activation block.
        /// </summary>
        public async Task handleActivation()
        {
            try
            {
                if (_deviceService != null)
                {
                    _dialogs.ShowLoading();
                    this.Log().Error("Connected to: " + _currentBelteMex.ProductCode + "with Firmware: " + _currentBelteMex.Firmware);

                    connectionType = _currentBelteMex.ConnectionType;
                    setDisconnectIcon(connectionType);

                    this.Log().Debug("Subscribe to Status changed...");

                    if (_currentBelteMex.ConnectionType != ConnectionTechnology.Simulator)
                        SubscribeToDisconnectEvent();

                    this.Log().Debug("Subscribe to MenuButton Pressed...");
                    SubscribeToMenuButtonPressed();

                    // The polling state belongs to the shared service, so a second activation does
                    // not start a second poller.
                    if (_deviceService.IsBackgroundPollingEnabled() == false)
                    {
                        this.Log().Debug("Start Background Parameter Polling");
                        _deviceService.StartBackgroundParameterPolling();
                    }
                    _dialogs.HideLoading();

                }
            }
            catch (Exception exc)
            {
                this.Log().Debug(exc, "Exception when initializing TabbedDeviceViewModel");
                throw;
            }
            return;
        }

        /// <summary>
        /// Simulator devices reuse the Bluetooth icon and clear the info icon, which matches
        /// openInfoDevicePage_ClickedAsync doing nothing for them.
        /// </summary>
        private void setDisconnectIcon(ConnectionTechnology connectionType)
        {
            if (connectionType == ConnectionTechnology.Bluetooth)
            {
                DisconnectIcon = "bluetooth_disconnect.png";
            }
            else if (connectionType == ConnectionTechnology.WiFi)
            {
                DisconnectIcon = "wifi_disconnect.png";
            }
            else if (connectionType == ConnectionTechnology.Simulator)
            {
                DisconnectIcon = "bluetooth_disconnect.png";
                InfoIcon = "";
            }
            else
            {
                DisconnectIcon = "default_connection.png";
            }
        }

        /// <summary>
        /// Matches on the exact runtime type, so a subclass of one of these pages falls through to
        /// an empty subtitle.
        /// </summary>
        public void changeTitleAndSubtitle(Page page)
        {
            var pageType = page.GetType();

            if (pageType == typeof(DashboardTabPage))
            {
                Subtitle = "Dashboard";
            }
            else if (pageType == typeof(AnalyzeTabPage))
            {
                Subtitle = AppResources.Analyze;
            }
            else if (pageType == typeof(DeviceErrorLogTabPage))
            {
                Subtitle = AppResources.ErrorHistory;
            }
            else if (pageType == typeof(StatisticTabPage))
            {
                Subtitle = AppResources.Statistic;
            }
            else if (pageType == typeof(ParameterTabPage))
            {
                Subtitle = "Parameter";
            }
            else
            {
                Subtitle = string.Empty;
            }
        }
        /// <summary>
        /// When the service reports a lost connection, it shows an alert, tears down through
        /// DisconnectAsync, and resets navigation so the device list resolved from Splat becomes
        /// the root page.
        /// </summary>
        private void SubscribeToDisconnectEvent()
        {
            try
            {
                // The handle is also stored in _disconnectDisposable, so DisconnectAsync can end
                // the subscription before its own teardown.
                _disconnectDisposable = _deviceService.DisconnectObservable
                                        .Subscribe(async _ =>
                                        {
                                            await _dialogs.AlertAsync(AppResources.ConnectionLost);
                                            await DisconnectAsync();
                                            // Resolved by the contract named after
                                            // MyDevicesViewModel's full type name, which is how
                                            // that view model is registered with Splat.
                                            var routableVM = Locator.Current.GetService<IRoutableViewModel>(typeof(MyDevicesViewModel).FullName);
                                            // DisconnectAsync ends with ConfigureAwait(false), so
                                            // navigation is marshalled back to the main thread.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                HostScreen.Router.NavigateAndReset.Execute(routableVM)
                                                .ObserveOn(MainThreadScheduler)
                                                .Subscribe();
                                            });

                                        },
                                        (onError) =>
                                        {
                                            this.Log().Debug(onError, "Exception Disconnecting");
                                        }).DisposeWith(_disposables);

            }
            catch (Exception exc)
            {
                this.Log().Debug(exc, "Exception Disconnecting and going to MyDevices");
            }
        }
        private void SubscribeToMenuButtonPressed()
        {
            // The handler removes its own subscription after disconnecting, so a repeated message
            // does not disconnect again. DisconnectAsync and deactivation also remove it.
            MessagingCenter.Subscribe<SideMenuNavigationMessage>(this, "SideMenuNavigationMessage", async (message) => {

                this.Log().Debug("Navigating To:" + message.NavigateTo.ToString());
                _dialogs.ShowLoading();
                await DisconnectAsync();
                MessagingCenter.Unsubscribe<SideMenuNavigationMessage>(this, "SideMenuNavigationMessage");
                _dialogs.HideLoading();

            });
        }

        /// <summary>
        /// Asks for confirmation, disconnects, and then replaces the whole navigation stack with
        /// the device list. If the user cancels, the device stays connected.
        /// </summary>
        private async Task disconnectDevice_ClickedAsync(object sender)
        {
            if (await _dialogs.ConfirmAsync(AppResources.disconnect + "?",
                                                null,
                                                AppResources.OK,
                                                AppResources.Cancel))
            {
                _dialogs.ShowLoading();
                await DisconnectAsync().ConfigureAwait(false);
                var routableVM = Locator.Current.GetService<IRoutableViewModel>(typeof(MyDevicesViewModel).FullName);

                // Adds a new exception logger on each confirmed disconnect, because it subscribes
                // to the router's shared command every time.
                HostScreen.Router.NavigateAndReset.ThrownExceptions.Subscribe((exc) =>
                {
                    this.Log().Debug(exc, "Exception Navigating...");
                });

                // Needed because the await above may resume off the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    HostScreen.Router.NavigateAndReset.Execute(routableVM)
                    .ObserveOn(MainThreadScheduler)
                    .Subscribe();
                });

                _dialogs.HideLoading();
            }
        }
        /// <summary>
        /// Sends the hardware back button through the same confirm-and-disconnect path.
        /// </summary>
        internal async Task OnBackButtonPressedAsync()
        {
            await disconnectDevice_ClickedAsync(null);
        }

        private async Task openInfoDevicePage_ClickedAsync()
        {
            if (_currentBelteMex.ConnectionType != ConnectionTechnology.Simulator)
            {
                // Cleared before navigating to the settings page, which this view model opens with
                // the same device service, so the connection stays open.
                TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;
                var nextPageViewModel = new DeviceSettingsViewModel(_deviceService, ConnectionTechnology.Bluetooth);
                // Navigate to the device info page
                await HostScreen.Router.Navigate.Execute(nextPageViewModel);
            }
        }
        /// <summary>
        /// Ends the connection-lost subscription first, so that handler cannot fire again during
        /// teardown. If a transfer is running, it stops the gateway, then stops polling and
        /// disconnects the device. After _deviceService is set to null, a second call skips the
        /// device part but still resets the App segment state and the side-menu subscription.
        /// </summary>
        public async Task DisconnectAsync()
        {
            this.Log().Debug("Device Disconnected Event");

            if (_disconnectDisposable != null)
            {
                _disconnectDisposable.Dispose();
                _disconnectDisposable = null;
            }

            // This step goes through _brateVikGateway, which nothing in this class assigns; the
            // service stops the gateway further below. The field stays null unless set elsewhere,
            // and in that case this step is skipped.
            if (_brateVikGateway != null)
            {
                if (IsDataBeingTransferred == true)
                {
                    await _brateVikGateway.stopAsync();
                }
            }

            if (null != _deviceService)
            {
                if (IsDataBeingTransferred == true)
                {
                    try
                    {
                        await _deviceService.stopBrateVikGatewayAsync();
                        // Cleared only if the stop succeeded. If it throws, the error is logged
                        // and the device is still disconnected below.
                        GlobalSettings.Instance.IsDataBeingTransferred = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsDataBeingTransferred = false;
                        });
                    }
                    catch (Exception exc)
                    {
                        this.Log().Debug(exc, "Exception when stopping Device Data transferring");
                    }
                }
                _deviceService.StopBackgroundParameterPolling();
                await _deviceService.DisconnectDeviceAsync().ConfigureAwait(false);
                // Nulling the service also makes the upload and info commands unusable on this
                // instance afterwards, since they call through it.
                _deviceService = null;
            }
            // Resets the tab-wide App state, so the next device opens at the first segment with an
            // empty parameter navigation history.
            App.currentStatisticSegment = 0;
            App.currentErrorSegment = 0;
            App.currentParameterSegment = 0;
            App.currentParameterTabNavigationDeviceMenus = new ObservableCollection<DranoDor.DeviceMenu.Models.DeviceMenuItem>();
            MessagingCenter.Unsubscribe<SideMenuNavigationMessage>(this, "SideMenuNavigationMessage");
        }
    }
}
