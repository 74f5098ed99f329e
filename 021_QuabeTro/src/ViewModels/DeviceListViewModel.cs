/*
 * Runs the device list screen. On activation it starts a Bluetooth LE scan that lasts at most 60
 * seconds and turns each advertisement into a BelteMexCellViewModel in DeviceList; selecting a
 * device connects to it, authenticates it and navigates to its pages. Starting a scan first checks
 * the adapter state and, on Android, the location permission, then subscribes to the manager's
 * scan stream. That subscription is held in _scanSub, and IsScanning marks whether a scan is live,
 * so StopScan and the activation cleanup both release it. Advertised local names are parsed by
 * position: characters 6 to 9 give the product code and characters 10 to 13 the firmware. Devices
 * already stored for the current user in LiteDB are merged with the fresh scan data.
 */
using System;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using MvvmHelpers;
using NLog;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using DranoDor.BluetoothLE;
using DranoDor.DeviceMenu.Models;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Extensions;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using SecureStorage = Plugin.SecureStorage.CrossSecureStorage;

namespace QuabeTro.ViewModels
{
    public partial class DeviceListViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by all instances; errors from device selection, version parsing and scan start
        /// are logged here, while debug traces go through Splat's this.Log().
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resolved once in the constructor from Splat as LiteDBService&lt;User&gt; and cast, so
        /// registering any other implementation makes the constructor throw InvalidCastException.
        /// </summary>
        private UserLiteDBService _userDBService;
        /// <summary>
        /// Non-null while a scan subscription exists. StopScan acts only when this is set, and
        /// StartBackgroundScanAsync disposes any leftover one before replacing it.
        /// </summary>
        private IDisposable _scanSub;
        /// <summary>
        /// Set in the constructor to the sorted-by text followed by the device type text.
        /// </summary>
        private string _currentSortType;
        /// <summary>
        /// One instance reused by the scan callback to look up main menu items and menu texts by
        /// product code; device selection creates its own manager instead.
        /// </summary>
        private BelteMexLoadMenuManager _menuManager;

        /// <summary>
        /// Reset to false on every activation before the scan starts.
        /// </summary>
        [Reactive]
        public partial bool IsGroupingEnabled { get; set; } = false;

        [Reactive]
        public partial ObservableCollection<Grouping<string, BelteMex>> GroupedDevices { get; private set; }

        /// <summary>
        /// Hint text shown while the list is empty. It is set to the turn-on-location text on
        /// Android at construction and when a scan ends with no devices, and cleared to empty
        /// whenever a device is added.
        /// </summary>
        [Reactive]
        public partial string LocationTurnOn { get; set; }

        /// <summary>
        /// True from the moment a scan start is attempted until the scan ends, is stopped or is
        /// aborted by a check. The start and scan-button paths return early while it is true, so at
        /// most one scan runs per view model.
        /// </summary>
        [Reactive]
        public partial bool IsScanning { get; private set; } = false;

        [Reactive]
        public partial ConnectionTechnology ConnectionType { get; set; }

        /// <summary>
        /// Cleared at every scan start, at every filter value pick and after navigating away.
        /// Entries are matched to advertisements by Device.ID against the scan result's Uuid, so
        /// each device appears only once.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<BelteMexCellViewModel> DeviceList { get; set; }

        /// <summary>
        /// Toggled by the filter toolbar command.
        /// </summary>
        [Reactive]
        public partial bool FilterIsVisible { get; set; }

        /// <summary>
        /// The order is relied on: FilterValuePickedAsync treats index 0 as "all", index 1 as
        /// product code and index 2 as firmware.
        /// </summary>
        [Reactive]
        public partial List<string> FilterOptions { get; set; }

        /// <summary>
        /// Chooses which list FilterValues returns and which part of the advertised name the scan
        /// callback compares against CurrentFilterValue.
        /// </summary>
        [Reactive]
        public partial string CurrentFilterOption { get; set; }

        /// <summary>
        /// Takes the tapped BelteMex and runs the connect, authenticate and navigate flow.
        /// </summary>
        public ReactiveCommand<BelteMex, Unit> Item_SelectedCommand { get; }

        /// <summary>
        /// These expression-bodied properties build a new Command each time they are read, so every
        /// binding gets its own instance.
        /// </summary>
        public Command FilterToolBarButton_ClickedCommand => new Command(() => { FilterToolBarButton_Clicked(); });

        public Command FilterOptionsIndexChangedCommand => new Command(() => { FilterOptionPickedAsync(); });

        public Command FilterValuesIndexChangedCommand => new Command(() => { FilterValuePickedAsync(); });

        /// <summary>
        /// Computed on every read from CurrentFilterOption, and the setter discards assigned
        /// values. The product code list is returned only when DeviceList is non-null. Otherwise,
        /// and for the "all" option or a null option, the result is null.
        /// </summary>
        public List<string> FilterValues
        {
            get
            {
                if (CurrentFilterOption != null)
                {
                    if (CurrentFilterOption == AppResources.ProductCode)
                    {
                        if (DeviceList != null)
                        {
                            var productcodeList = new List<string> { "0100", "0101", "0200", "0201", "0202" };

                            return productcodeList;
                        }
                    }
                    else if (CurrentFilterOption == AppResources.Firmware)
                    {
                        // Firmware values keep the dotted form. The scan callback strips the dot
                        // before comparing, so "13.31" matches the four advertised characters
                        // "1331".
                        var firmwareVersionList = new List<string> { "13.31", "20.01", "17.01" };

                        return firmwareVersionList;
                    }
                    else
                        return null;
                }
                return null;
            }
            set { }
        }

        /// <summary>
        /// While this is non-null, the scan callback drops advertisements that don't match it under
        /// the current filter option. While it is null, no filtering happens.
        /// </summary>
        [Reactive]
        public partial string CurrentFilterValue { get; set; }

        /// <summary>
        /// Height and Width are copied once from App's screen size at construction and are not
        /// updated afterwards.
        /// </summary>
        [Reactive]
        public partial int Height { get; set; }

        [Reactive]
        public partial int Width { get; set; }

        [Reactive]
        public partial string CurrentSortType { get; set; }

        public ICommand LoadDevicesCommand { get; set; }

        public ICommand GetConnectedDevicesCommand { get; set; }

        public ReactiveCommand<Unit, Unit> StartBackgroundScanCommand { get; set; }

        public ReactiveCommand<Unit, Unit> StopBackgroundScanCommand { get; set; }

        public ReactiveCommand<Unit, Unit> ScanButtonClickedCommand { get; internal set; }

        /// <summary>
        /// Sets up services, the filter options and the commands, but scans nothing. Scanning
        /// begins only when the view activates, and the optional schedulers and host screen are
        /// passed through to the base class.
        /// </summary>
        public DeviceListViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base("Bluetooth", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
            _currentSortType = AppResources.SortedBy + " " + AppResources.DeviceType;
            // Built from localized resources, so the string comparisons against AppResources
            // elsewhere depend on this same list.
            FilterOptions = new List<string>
            { AppResources.All, AppResources.ProductCode, AppResources.Firmware };
            _menuManager = new BelteMexLoadMenuManager();

            DeviceList = new ObservableCollection<BelteMexCellViewModel>();

            // Both the start command and the scan button go through StartBackgroundScanAsync,
            // whose IsScanning guard makes repeated triggers harmless.
            StartBackgroundScanCommand = ReactiveCommand.CreateFromTask(async () => { await StartBackgroundScanAsync(); });

            StopBackgroundScanCommand = ReactiveCommand.Create(() => { StopScan(); });

            Item_SelectedCommand = ReactiveCommand.CreateFromTask<BelteMex>(async belteMex => { await Item_SelectedAsync(belteMex); });

            ScanButtonClickedCommand = ReactiveCommand.CreateFromTask(() => ScanButtonClickedAsync());

            Height = App.ScreenHeight;
            Width = App.ScreenWidth;

            // On Android the location hint is shown from the start, before any scan has run.
            if (Device.RuntimePlatform == Device.Android)
            {
                LocationTurnOn = AppResources.TurnOnLocation;
            }

            // The cleanup disposable is registered only after handleActivationAsync returns, which
            // includes any permission or Bluetooth dialogs it awaits.
            this.WhenActivated(async disposables =>
            {
                await handleActivationAsync();

                // On deactivation this stops the scan, which also tells BluetoothLEManager to
                // stop, and releases the subscription so no callbacks reach a hidden view.
                Disposable.Create(() =>
                {
                    StopScan();
                    if (_scanSub != null)
                    {
                        _scanSub.Dispose();
                        _scanSub = null;
                    }
                }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Ignores the click while a scan is running. Otherwise it starts a new 60-second scan,
        /// which also clears the current list.
        /// </summary>
        private async Task ScanButtonClickedAsync()
        {
            if (!IsScanning)
            {
                await StartBackgroundScanAsync();
            }
        }

        /// <summary>
        /// Runs on each activation. It resets grouping and starts a scan unless one is already
        /// running.
        /// </summary>
        private async Task handleActivationAsync()
        {
            // initialize the view
            IsGroupingEnabled = false;

            if (!IsScanning)
            {
                await StartBackgroundScanAsync();
            }
        }

        /// <summary>
        /// The toggle runs on the main thread because FilterIsVisible is bound to the view.
        /// </summary>
        private void FilterToolBarButton_Clicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                FilterIsVisible = !FilterIsVisible;
            });
        }

        private void FilterOptionPickedAsync()
        {
        }

        /// <summary>
        /// Clears the list and leaves the running scan in place. The scan callback reads
        /// CurrentFilterOption and CurrentFilterValue on every advertisement, so only matching
        /// devices are added again. Picking "all" (index 0) just clears the list.
        /// </summary>
        private void FilterValuePickedAsync()
        {
            DeviceList.Clear();

            if (CurrentFilterOption != FilterOptions[0])
            {
                if (CurrentFilterOption == FilterOptions[1])
                {
                    FilterByProductCode(CurrentFilterValue);

                    return;
                }

                if (CurrentFilterOption == FilterOptions[2])
                {
                    FilterByConnectionType(CurrentFilterValue);
                }
            }
        }

        /// <summary>
        /// Writes the picked product code back to CurrentFilterValue; the matching itself happens
        /// in the scan callback.
        /// </summary>
        private void FilterByProductCode(string productCode)
        {
            CurrentFilterValue = productCode;
        }

        /// <summary>
        /// Used for the firmware option (index 2); it stores the picked value in
        /// CurrentFilterValue, which the scan callback compares after removing dots.
        /// </summary>
        private void FilterByConnectionType(string connectionType)
        {
            CurrentFilterValue = connectionType;
        }

        /// <summary>
        /// Disposing the subscription runs the scan pipeline's Finally, which sets IsScanning false
        /// again on the main thread and may restore the location hint.
        /// </summary>
        public void StopScan()
        {
            if (_scanSub != null)
            {
                IsScanning = false;
                _scanSub.Dispose();
                _scanSub = null;
                BluetoothLEManager.Instance.StopScan();
            }
        }

        /// <summary>
        /// First disconnects every stored device the user has marked as connected over Bluetooth. A
        /// device that is already stored is then reconnected with its saved or newly entered PIN,
        /// and an unknown one goes to the authentication pages. Exceptions are logged and the
        /// loading dialog is hidden, and nothing is rethrown to the command.
        /// </summary>
        private async Task Item_SelectedAsync(BelteMex selectedItem)
        {
            try
            {
                // If the picked item is not a CyleRo, selectedDevice is null and the ID lookup
                // below throws; the outer catch logs it and hides the loading dialog.
                var selectedDevice = selectedItem as CyleRo;

                // With no stored devices gSDevices is null, so both queries below yield null and
                // the flow falls through to the unknown-device branch.
                var gSDevices = _userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id);
                var connectedDevices = gSDevices?.Where(device => device.Connected && device.ConnectionType == ConnectionTechnology.Bluetooth);

                if (connectedDevices != null)
                {
                    foreach (var device in connectedDevices)
                    {
                        // Each matching stored device is cast to CyleRo, so a stored device of
                        // another type throws and ends up in the outer catch.
                        await ((CyleRo)device).disconnect();
                    }
                }

                // Finds the stored record with the same ID as the tapped device; a null result
                // means the device was never stored for this user.
                var dev = gSDevices?.Where(device => device.ID == selectedDevice.ID).FirstOrDefault();

                if (dev != null)
                {
                    // Takes characters 6 to 9 of the advertised title. A title shorter than 10
                    // characters throws here, and the outer catch handles it.
                    var productCode = selectedDevice.AdvertisedTitle.Substring(6, 4);

                    // The stored code differs from the advertised one. If the user agrees, the
                    // stored record is deleted and the device is authenticated again as new, using
                    // the menu for the new code.
                    if (!dev.ProductCode.Equals(productCode))
                    {
                        bool answer = await UserDialogs.Instance.ConfirmAsync(AppResources.AddOnModuleChangedMessage, AppResources.AddOnModuleChanged, AppResources.OK, AppResources.Cancel);

                        if (answer)
                        {
                            _userDBService.RemoveDevice(GlobalSettings.Instance.CurrentUser.Id, selectedDevice);

                            var menuItem = new BelteMexLoadMenuManager().GetDeviceMainMenuItem(productCode);

                            await GoToAuthenticationAsync(new CyleRo(selectedDevice.AdvertisedTitle, selectedDevice.NativeDevice, menuItem));
                        }
                    }
                    else
                    {
                        // Same product code: the stored record is reused, and it is given the
                        // native device from this scan so it can be connected.
                        UserDialogs.Instance.ShowLoading();

                        ((CyleRo)dev).NativeDevice = selectedDevice.NativeDevice;

                        // Wraps the stored record, now holding the current native device, in the
                        // connection service used for connect, authentication and the register
                        // reads.
                        var bleService = new BluetoothDeviceService((CyleRo)dev);

                        if (await bleService.ConnectAsync())
                        {
                            await Task.Delay(250);
                            // The saved PIN is keyed by the device ID string. If no PIN is stored,
                            // or it is empty, the user is asked for a new PIN instead of
                            // authenticating silently.
                            string savedVerifiedPassword = SecureStorage.Current.GetValue(dev.ID.ToString());
                            if (!string.IsNullOrEmpty(savedVerifiedPassword))
                            {
                                var canAuthenticate = await bleService.AuthenticateDevice(savedVerifiedPassword);

                                if (canAuthenticate)
                                {
                                    IUserDialogs progIndi = UserDialogs.Instance;
                                    // The loading overlay is disposed when this block exits,
                                    // including when a read or the navigation throws.
                                    using (progIndi.Loading(null, null, null, true))
                                    {
                                        // Reads the access level, the device parameters and
                                        // holding register 4 before navigating. The navigation is
                                        // awaited, so the stack is replaced before the overlay
                                        // closes.
                                        ushort accessLevel = await bleService.GetAccessLevelAsync();

                                        await bleService.GetDeviceParameter();

                                        var dt = await bleService.GetSingleHoldingRegisterAsync(4);

                                        var tabbedVm = new TabbedDeviceViewModel(bleService);

                                        // NavigateAndReset replaces the whole navigation stack
                                        // with the tabbed device page, so back navigation no
                                        // longer returns to this list.
                                        await HostScreen.Router.NavigateAndReset.Execute(tabbedVm).ObserveOn(MainThreadScheduler);
                                    }
                                }
                                else
                                {
                                    // The saved PIN was rejected. The loading dialog is hidden
                                    // first so that the confirm and prompt dialogs are visible.
                                    UserDialogs.Instance.HideLoading();

                                    bool answer = await UserDialogs.Instance.ConfirmAsync(AppResources.ChangeSavedPINQuestion, AppResources.ErrorAuthenticateDevice + "\n" + AppResources.PINChangedMaybe, AppResources.OK, AppResources.Cancel);

                                    if (answer)
                                    {
                                        // Numeric entry limited to 4 characters. The prompt's Yes
                                        // and No texts serve as its OK and cancel buttons.
                                        PromptConfig config = new PromptConfig()
                                        {
                                            InputType = InputType.Number,
                                            CancelText = AppResources.No, OkText = AppResources.Yes, MaxLength = 4, Title = AppResources.ChangePIN
                                        };

                                        var result = await UserDialogs.Instance.PromptAsync(config);

                                        if (result.Ok)
                                        {
                                            UserDialogs.Instance.ShowLoading();

                                            var responseItem = await bleService.AuthenticateDevice(result.Value);

                                            if (responseItem)
                                            {
                                                // On success the new PIN replaces the saved one
                                                // under the device ID and the record is upserted, so
                                                // the next selection authenticates without
                                                // prompting.
                                                SecureStorage.Current.SetValue(bleService.GetDevice().ID.ToString(), result.Value);
                                                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, bleService.GetDevice());

                                                var devTabView = new TabbedDeviceViewModel(bleService);

                                                // This navigation is started by Subscribe and not
                                                // awaited, so HideLoading runs right after it
                                                // starts.
                                                HostScreen.Router.NavigateAndReset.Execute(devTabView).ObserveOn(MainThreadScheduler).Subscribe();

                                                UserDialogs.Instance.HideLoading();
                                            }
                                            else
                                            {
                                                // Wrong PIN: the device is disconnected before the
                                                // alert, then a 500 ms pause follows before the
                                                // method returns.
                                                await bleService.DisconnectDeviceAsync();
                                                UserDialogs.Instance.HideLoading();
                                                await UserDialogs.Instance.AlertAsync(AppResources.PINnotValid, null, null);
                                                await Task.Delay(500);
                                            }
                                        }
                                        else
                                        {
                                            // Cancelling the prompt closes the connection opened
                                            // by ConnectAsync.
                                            await bleService.DisconnectDeviceAsync();
                                        }

                                    }
                                    else
                                    {
                                        // Declining to change the PIN also disconnects the device.
                                        await bleService.DisconnectDeviceAsync();
                                    }
                                }
                            }
                            else
                            {
                                // No saved PIN exists, so this branch offers the same change-PIN
                                // dialog and prompt as the rejected-PIN case.
                                UserDialogs.Instance.HideLoading();

                                bool answer = await UserDialogs.Instance.ConfirmAsync(AppResources.ChangeSavedPINQuestion, AppResources.ErrorAuthenticateDevice + "\n" + AppResources.PINChangedMaybe, AppResources.OK, AppResources.Cancel);

                                if (answer)
                                {
                                    PromptConfig config = new PromptConfig()
                                    {
                                        InputType = InputType.Number,
                                        CancelText = AppResources.No,
                                        OkText = AppResources.Yes,
                                        MaxLength = 4,
                                        Title = AppResources.ChangePIN
                                    };

                                    var result = await UserDialogs.Instance.PromptAsync(config);

                                    if (result.Ok)
                                    {
                                        UserDialogs.Instance.ShowLoading();

                                        var responseItem = await bleService.AuthenticateDevice(result.Value);

                                        if (responseItem)
                                        {
                                            SecureStorage.Current.SetValue(bleService.GetDevice().ID.ToString(), result.Value);

                                            _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, bleService.GetDevice());

                                            var devTabView = new TabbedDeviceViewModel(bleService);

                                            HostScreen.Router.NavigateAndReset.Execute(devTabView).ObserveOn(MainThreadScheduler).Subscribe();

                                            UserDialogs.Instance.HideLoading();
                                        }
                                        else
                                        {
                                            await bleService.DisconnectDeviceAsync();
                                            UserDialogs.Instance.HideLoading();
                                            await UserDialogs.Instance.AlertAsync(AppResources.PINnotValid, null, null);
                                            await Task.Delay(500);
                                        }
                                    }
                                    else
                                    {
                                        await bleService.DisconnectDeviceAsync();
                                    }
                                }
                                else
                                {
                                    // Declining here disconnects the device, then shows the
                                    // invalid-PIN message.
                                    await bleService.DisconnectDeviceAsync();
                                    UserDialogs.Instance.HideLoading();
                                    await UserDialogs.Instance.AlertAsync(AppResources.InvalidPINMessage, null, null);
                                }
                            }
                        }
                        else
                        {
                            // ConnectAsync returned false. The loading dialog is hidden and the
                            // user is told the connection failed; nothing needs disconnecting.
                            UserDialogs.Instance.HideLoading();

                            await UserDialogs.Instance.AlertAsync(AppResources.CouldNotConnect, null, null);
                        }

                        bleService = null;
                    }
                }
                else
                {
                    // Unknown device: it goes straight to the authentication pages. A failure
                    // shows a toast, hides the loading dialog and is rethrown to the outer catch,
                    // which logs it.
                    try
                    {
                        await GoToAuthenticationAsync(selectedItem as CyleRo);
                    }
                    catch (Exception)
                    {
                        UserDialogs.Instance.Toast(AppResources.CouldNotConnect);

                        UserDialogs.Instance.HideLoading();
                        throw;
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Logged through both NLog and Splat. Because the exception is swallowed here, the
                // command completes normally after any failure.
                logger.Error(exc, "Exception when selecting Device");
                this.Log().Debug($"Error Line: {exc.ToString()}");
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The firmware and BLE version strings must parse with the invariant culture, allowing
        /// only a decimal point: "13.31" parses, while "-1", "1,5" or a value with spaces fails.
        /// Only the success flags are used to choose the branch.
        /// </summary>
        private async Task GoToAuthenticationAsync(CyleRo selectedDevice)
        {
            var converted = double.TryParse(selectedDevice.Firmware, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double firmware);

            var convertedBleVersion = double.TryParse(selectedDevice.BLEVersion, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double bleVersion);

            if (!converted)
            {
                logger.Error($"Firmware Version {selectedDevice.Firmware} couldn't be parsed");
                
                await UserDialogs.Instance.AlertAsync(AppResources.InvalidDeviceVersion, null, null);
            }
            else
            {
                if (!convertedBleVersion)
                {
                    logger.Error($"Ble Version {selectedDevice.BLEVersion} couldn't be parsed");
                    
                    await UserDialogs.Instance.AlertAsync(AppResources.InvalidBleVersion, null, null);
                }
                else
                {
                    // These five product codes open the barcode scan page; every other code opens
                    // the PIN verification page.
                    if (selectedDevice.ProductCode == "0101" ||
                        selectedDevice.ProductCode == "0204" ||
                        selectedDevice.ProductCode == "0205" ||
                        selectedDevice.ProductCode == "0303" ||
                        selectedDevice.ProductCode == "0B00")
                    {
                        var nextPageVm = new ScanBarcodeViewModel(selectedDevice);

                        // Navigate pushes the next page onto the stack, unlike NavigateAndReset.
                        // DeviceList is cleared only after the navigation has completed.
                        await HostScreen.Router.Navigate.Execute(nextPageVm).ObserveOn(MainThreadScheduler);

                        DeviceList.Clear();
                    }
                    else
                    {
                        var nextPageVm = new VerifyPinViewModel(selectedDevice);

                        await HostScreen.Router.Navigate.Execute(nextPageVm).ObserveOn(MainThreadScheduler);

                        DeviceList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Checks the adapter and permissions, then subscribes to a BLE scan filtered by
        /// CyleRo.SERVICE_ID. The scan ends after 60 seconds or when disposed, and every exit path
        /// leaves IsScanning false.
        /// </summary>
        private async Task StartBackgroundScanAsync()
        {
            // The guard stops a second call while a scan or this method's own dialogs are still in
            // progress.
            if (IsScanning)
            {
                return;
            }

            // Disposes a leftover subscription; the field is reassigned once the new scan
            // subscribes.
            if (_scanSub != null) _scanSub.Dispose();

            // Set before any await, so a call arriving while permission or Bluetooth dialogs are
            // open returns at the guard.
            IsScanning = true;
            DeviceList.Clear();
            var mobileDeviceManager = Xamarin.Forms.DependencyService.Get<IMobileDeviceManager>();

            // Adapter checks only run when Bluetooth reports as off; on Android the location
            // permission is checked on every scan start.
            if (!mobileDeviceManager.IsBluetoothEnabled() || Device.RuntimePlatform == "Android")
            {
                if (Device.RuntimePlatform == "Android")
                {
                    // Checks the permission, explains why it is needed and requests it if missing.
                    // If it is still denied, the user may open app settings and the scan is
                    // abandoned.
                    var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                    if (status != PermissionStatus.Granted)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.LocationForBleScanAndConnectNeededMessage, null, AppResources.OK);

                        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }

                    if (status != PermissionStatus.Granted)
                    {
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsQuestion, AppResources.LocationPermissionNeeded, AppResources.OK, AppResources.Cancel))
                        {
                            mobileDeviceManager.GoToAppSettings();
                        }

                        // Each early return in this block resets IsScanning, since no
                        // subscription exists whose Finally would reset it.
                        IsScanning = false;
                        return;
                    }
                }

                // iOS with Bluetooth off: if the adapter reports unauthorized on iOS 13 or later,
                // the user is sent to app settings. Otherwise the user is offered the phone
                // settings to switch Bluetooth on.
                if (Device.RuntimePlatform == "iOS")
                {

                    if (!mobileDeviceManager.IsBluetoothEnabled())
                    {
                        if (mobileDeviceManager.IsAdapterStatusUnauthorized() && DeviceInfo.Version.Major >= 13)
                        {
                            if (await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsQuestion, AppResources.BluetoothPermissionNeeded, AppResources.OK, AppResources.Cancel))
                            {
                                mobileDeviceManager.GoToAppSettings();
                            }
                        }
                        else
                        {
                            if (await UserDialogs.Instance.ConfirmAsync(AppResources.EnableBluetoothInSettingsQuestion, AppResources.ActivateBluetooth, AppResources.Settings, AppResources.Cancel))
                            {
                                mobileDeviceManager.GoToSmartphoneSettings();
                            }
                        }
                        IsScanning = false;
                        return;
                    }
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    // Android with Bluetooth off: the user may let the app enable the adapter.
                    // Whether or not that works, this call returns without scanning, so a new scan
                    // has to be triggered afterwards.
                    if (!mobileDeviceManager.IsBluetoothEnabled())
                    {
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.ActivateBluetoothQuestion, AppResources.ActivateBluetooth, AppResources.OK, AppResources.Cancel))
                        {
                            UserDialogs.Instance.ShowLoading();

                            if (!mobileDeviceManager.EnableBluetooth())
                            {
                                await UserDialogs.Instance.AlertAsync(AppResources.BluetoothCantBeActivated, null, null);
                            }
                            else
                            {
                                await Task.Delay(500); //wait for adapter to power on

                                bool isAdapterEnabled = mobileDeviceManager.IsBluetoothEnabled(); //we just want to wait here
                                await Task.Delay(250);

                                UserDialogs.Instance.HideLoading();
                            }
                        }

                        IsScanning = false;
                        return;
                    }
                }
            }

            try
            {
                // Finally sits before TakeUntil, so when the 60-second timer fires, TakeUntil
                // disposes the upstream and Finally runs. Example: a scan that finds nothing ends
                // 60 seconds later with IsScanning false and, on Android, the location hint shown
                // again.
                _scanSub = BluetoothLEManager.Instance.StartBleScanAsync(CyleRo.SERVICE_ID, Device.RuntimePlatform).Finally
                (() =>
                {
                    this.Log().Debug("Ble Scan in DeviceListVM Stopped");


                    // The bound properties are changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsScanning = false;

                        if (DeviceList.Count == 0)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                LocationTurnOn = AppResources.TurnOnLocation;
                            }
                        }

                    });
                }).TakeUntil(Observable.Timer(TimeSpan.FromSeconds(60))).Subscribe(scanResult =>
                {

                    // Advertisements whose local name or device name ends in eight zeros are
                    // ignored.
                    if ((scanResult.AdvertisementData.LocalName?.EndsWith("00000000") ?? false) || (scanResult.Device.Name?.EndsWith("00000000") ?? false))
                    {
                        return;
                    }

                    // The filter applies only while a filter value is set, and only to the product
                    // code and firmware options.
                    if (CurrentFilterValue != null)
                    {
                        if (CurrentFilterOption == AppResources.ProductCode)
                        {
                            // Filtering reads the product code from characters 6 to 9 and the
                            // firmware from characters 10 to 13 of the local name; a null or
                            // shorter name cannot match the filter and is skipped.
                            if ((scanResult.AdvertisementData.LocalName?.Length ?? 0) < 10)
                                return;

                            var deviceProductCode = scanResult.AdvertisementData.LocalName.Substring(6, 4);

                            _menuManager.GetDeviceMainMenuItem(deviceProductCode);

                            if (CurrentFilterValue != deviceProductCode)
                                return;
                        }
                        else if (CurrentFilterOption == AppResources.Firmware)
                        {
                            if ((scanResult.AdvertisementData.LocalName?.Length ?? 0) < 14)
                                return;

                            var fw = scanResult.AdvertisementData.LocalName.Substring(10, 4);

                            // The filter value minus its dots must equal characters 10 to 13. For
                            // example, "20.01" only matches a name with "2001" at that position.
                            if (CurrentFilterValue.Replace(".", string.Empty) != fw)
                                return;
                        }
                    }

                    // A device already listed only has its RSSI refreshed and its product code
                    // rechecked; it is never added twice.
                    var deviceInDeviceList = DeviceList.FirstOrDefault((device) => device.Device.ID == scanResult.Device.Uuid);

                    if (deviceInDeviceList != null)
                    {
                        deviceInDeviceList.Rssi = scanResult.Rssi;//update Rssi

                        var dbdev = (CyleRo)_userDBService.GetDevice(GlobalSettings.Instance.CurrentUser.Id, scanResult.Device.Uuid);


                        if (dbdev != null)
                        {
                            // Without a local name there is no product code to compare, so only
                            // the RSSI update applies.
                            if (scanResult.AdvertisementData.LocalName == null)
                                return;

                            // If the stored record's product code differs from the advertised one,
                            // the listed entry gets the new title and is shown with the red alarm
                            // image.
                            var productCode = scanResult.AdvertisementData.LocalName.Substring(6, 4);

                            if (!dbdev.ProductCode.Equals(productCode))
                            {
                                ((CyleRo)deviceInDeviceList.Device).AdvertisedTitle = scanResult.AdvertisementData.LocalName ?? scanResult.Device.Name;
                                Device.BeginInvokeOnMainThread(() =>
                                    {
                                        deviceInDeviceList.ProductImage = "alarm_red.png";
                                    });
                            }
                        }
                    }
                    else
                    {
                        // The device is not in the list yet. If it is stored for this user, it is
                        // shown with fresh scan data; otherwise a new CyleRo is built from the
                        // advertisement.
                        var dbdev = _userDBService.GetDevice(GlobalSettings.Instance.CurrentUser.Id, scanResult.Device.Uuid);

                        if (dbdev != null)
                        {
                            if (scanResult.AdvertisementData.LocalName == null)
                                return;

                            var receivedProductCode = scanResult.AdvertisementData.LocalName.Substring(6, 4);

                            // Changed product code: the stored record is updated in memory with
                            // the new code, its menu and cleared translations, then listed with
                            // the red image. These changes are not written to the database here,
                            // so a later selection still finds the old code stored and goes down
                            // the module-changed path.
                            if (!dbdev.ProductCode.Equals(receivedProductCode))
                            {
                                dbdev.ListStatus = "update";
                                dbdev.Rssi = scanResult.Rssi;
                                ((CyleRo)dbdev).NativeDevice = scanResult.Device;
                                ((CyleRo)dbdev).AdvertisedTitle = scanResult.AdvertisementData.LocalName ?? scanResult.Device.Name;

                                var receivedMenu = _menuManager.GetDeviceMainMenuItem(receivedProductCode);
                                dbdev.DeviceMenu = receivedMenu;
                                dbdev.Translations = null;
                                dbdev.Title = dbdev.Title;
                                dbdev.ProductCode = receivedProductCode;

                                var tmp = new BelteMexCellViewModel(dbdev);
                                tmp.ProductImage = ImageSource.FromFile("alarm_red.png");
                                tmp.ProductImage = "alarm_red.png";

                                LocationTurnOn = string.Empty;
                                DeviceList.Add(tmp);

                                return;
                            }

                            // Same code: the record gets this scan's RSSI, native device and
                            // advertised title, which the connect flow needs when the device is
                            // tapped.
                            dbdev.Rssi = scanResult.Rssi;

                            // set native device, to make it possible to connect to a device
                            ((CyleRo)dbdev).NativeDevice = scanResult.Device;

                            // just to be shure name(title) is set!!!
                            ((CyleRo)dbdev).AdvertisedTitle = scanResult.AdvertisementData.LocalName ?? scanResult.Device.Name;

                            // reload menu, if there are new translations available. thsi just take the latest!
                            DeviceMenuMainItem devMenu = _menuManager.GetDeviceMainMenuItem(((CyleRo)dbdev).ProductCode);

                            // The stored menu is replaced only if the manager's menu was created
                            // later. The device's parameter visibility settings are carried over
                            // and the translations reloaded for the new menu ID, and then the
                            // record is upserted.
                            if (dbdev.DeviceMenu.CreationDateUTC < devMenu.CreationDateUTC)
                            {
                                devMenu.AdjustParameterVisibilitySettings(((CyleRo)dbdev).ParameterVisbilitySettings);
                                dbdev.DeviceMenu = devMenu;
                                dbdev.Translations = _menuManager.GetDeviceMenuTexts(((CyleRo)dbdev).DeviceMenu.ID);

                                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, dbdev);
                            }

                            LocationTurnOn = string.Empty;

                            DeviceList.Add(new BelteMexCellViewModel(dbdev));

                        }
                        else
                        {

                            // An unknown device is listed only if its local name has at least 10
                            // characters, enough to hold a product code; shorter or missing names
                            // are skipped.
                            if (scanResult.AdvertisementData.LocalName != null)
                            {
                                if (scanResult.AdvertisementData.LocalName.Length >= 10)
                                {
                                    var productCode = scanResult.AdvertisementData.LocalName.Substring(6, 4);

                                    var menuItem = _menuManager.GetDeviceMainMenuItem(productCode);

                                    LocationTurnOn = string.Empty;

                                    DeviceList.Add(new BelteMexCellViewModel(new CyleRo(scanResult, menuItem)));
                                }
                            }
                        }
                    }
                }, onError =>
                {
                    // Logs the error and shows a generic alert without awaiting it. The Finally
                    // then runs as well, so IsScanning returns to false.
                    this.Log().Debug(onError, "Exception Occured when scanning: ");

                    UserDialogs.Instance.AlertAsync(AppResources.Error);
                });
                    
            }
            catch (Exception e)
            {
                // Handles exceptions thrown while building or subscribing to the scan pipeline.
                // The subscription is disposed, IsScanning is reset and an alert is shown before
                // the error is logged.
                if (_scanSub != null) _scanSub.Dispose();

                IsScanning = false;

                await UserDialogs.Instance.AlertAsync("Error when scanning");

                logger.Error(e, "Exception has been thrown when (start) scanning");
            }
        }
    }
}
