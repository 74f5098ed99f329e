/*
 * Backs a device-settings screen that shows a device's properties as grouped rows, lets the user
 * edit them through prompts, and runs firmware updates and identification reads. The constructor
 * picks one of two modes: given a device service it edits that service's device, otherwise it
 * builds a new, unsaved device for the chosen connection type. Row taps go through
 * property_SelectedAsync, which changes the shared _belteMex object, saves it through the user
 * database service in settings mode, and rebuilds GroupedDeviceProperties from scratch with
 * getPropertiesList. Group-header taps and refresh commands load identification or production data
 * through the device service and store it both in the device's DeviceSpecifications and in the
 * matching group. A row built with neither Icon nor ImageItem is read-only: tapping it only clears
 * the selection.
 */
using System;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using MvvmHelpers;
using Plugin.FilePicker;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using DranoDor.Exceptions;
using DranoDor.ModbusBase;
using DranoDor.LorneNix.Standard.FileData;
using QuabeTro.Helper;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeTro.Services;
using QuabeTro.Models;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Services.Database;
using Splat;
using QuabeTro.Messages;
using Plugin.FilePicker.Abstractions;
using System.Globalization;
using NLog;

namespace QuabeTro.ViewModels
{
    public partial class DeviceSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by all instances; failures in this class are logged here at Debug level, apart
        /// from the firmware-flow catch, which writes to the console.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The one device object that every method reads and changes. In settings mode it comes
        /// from _deviceService.GetDevice(); otherwise the constructor builds it.
        /// </summary>
        private QuabeTro.Models.IBelteMex _belteMex;
        /// <summary>
        /// _dialog and _dialogs both take UserDialogs.Instance at construction, and some methods
        /// call UserDialogs.Instance directly instead of using either field.
        /// </summary>
        private IUserDialogs _dialog = UserDialogs.Instance;
        private IDeviceService _deviceService;
        /// <summary>
        /// True when a device service was passed in. It decides whether edits are saved, whether
        /// the identification and production-data groups appear, whether serial-number and
        /// creation-date rows are added, and which rows get an edit icon.
        /// </summary>
        private bool _isSettings;

        /// <summary>
        /// Resolved once from the Splat locator at construction and cast to the concrete
        /// UserLiteDBService; a registered service of any other type makes the cast throw inside
        /// the constructor.
        /// </summary>
        private QuabeTro.Services.Database.UserLiteDBService _userDBService = (QuabeTro.Services.Database.UserLiteDBService)Splat.Locator.Current.GetService<LiteDBService<QuabeTro.Models.User>>();
        public string SelectedProductCode { get; set; } = "0100";
        /// <summary>
        /// Filled in the constructor with entries of the form "key - value". The ProductCode action
        /// sheet offers these entries and splits the chosen one back apart on '-'.
        /// </summary>
        private string[] _productsList;

        private bool _isNextButtonVisible;
        private string _progressBarText;
        private double _currentProgress;
        private bool _progressBarIsVisible;

        /// <summary>
        /// Bound list of row groups. It is replaced wholesale after every edit, while the
        /// expand/collapse and refresh paths change single groups inside it in place.
        /// </summary>
        [Reactive] public partial ObservableRangeCollection<DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>> GroupedDeviceProperties { get; set; }
        
        [Reactive] public partial ObservableCollection<string> ProductCodes { get; set; }
        [Reactive] public partial bool IsNextButtonVisible { get; set; }
        /// <summary>
        /// Set to null whenever a tap is ignored or a prompt is cancelled, so a bound selection
        /// does not stay highlighted.
        /// </summary>
        [Reactive] public partial DeviceSpecification SelectedItem { get; set; }
        
        [Reactive] public partial double CurrentProgress { get; set; }
        [Reactive] public partial string ProgressBarText { get; set; }
        [Reactive] public partial bool ProgressBarIsVisible { get; set; }
        private IProgressDialog _progressDialog;
        /// <summary>
        /// These three commands are expression-bodied properties, so each read creates a new
        /// Command around the same handler.
        /// </summary>
        public Command ConfirmCommand => new Command(async () => await goToDevicePageAsync());
        public ReactiveCommand<DeviceSpecification, Unit> ListViewItemSelectedCommand { get; set; }
        /// <summary>
        /// The command parameter is passed through as a DeviceSpecificationType group key; the
        /// handlers ignore parameters of any other type.
        /// </summary>
        public Command RefreshCommand => new Command(async (sender) => await refreshTechnicalDetailsAsync(sender));
        public Command GroupHeaderTappedCommand => new Command(async (sender) => await groupHeader_Tapped(sender));
        public ReactiveCommand<Unit, Unit> Update_ClickedCommand { get; }

        private ProgressBar _progressBar = new ProgressBar();
        private IUserDialogs _dialogs = UserDialogs.Instance;
        
        /// <summary>
        /// Two modes. With a device service, the screen edits that service's device and starts in
        /// settings mode. Without one, it creates a device: for WiFi it gets the fixed address,
        /// port 502, product code 0100, Modbus address 247 and the 0100 menu from the initializer.
        /// For Bluetooth, Simulator and MQTT it stays the parameterless ZAWiFiDevice created before
        /// the switch, and no menu is assigned.
        /// </summary>
        public DeviceSettingsViewModel(IDeviceService deviceService = null, ConnectionTechnology connectionTechnology = ConnectionTechnology.Bluetooth, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null,
                                       IScreen hostScreen = null) : base(LanguageResources.AppResources.ChangeDeviceSettings, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _deviceService = deviceService;

            // Each product-dictionary entry becomes one option string; for example, key 0101 with
            // value X becomes "0101 - X".
            _productsList = Helper.Tools.getProductsDict().Select(d => d.Key + " - " + d.Value).ToArray();

            // ReactiveCommand.CreateFromTask sends exceptions from these handlers to the command's
            // ThrownExceptions instead of the caller.
            Update_ClickedCommand = ReactiveCommand.CreateFromTask(() => Update_ClickedAsync());
            ListViewItemSelectedCommand = ReactiveCommand.CreateFromTask<DeviceSpecification>(async (sender)  => await property_SelectedAsync(sender));

            if (deviceService != null)
            {
                _isSettings = true;
                _deviceService = deviceService;
                Title = LanguageResources.AppResources.ChangeDeviceSettings;
                IsNextButtonVisible = false;

                // The device must be fetched before getPropertiesList runs, because that method
                // switches on the device's connection type and reads its fields.
                _belteMex = _deviceService.GetDevice();
                
                GroupedDeviceProperties = getPropertiesList();
            }
            else
            {
                _isSettings = false;
                IsNextButtonVisible = true;

                var connectiontech = connectionTechnology;
                // In creation mode the page title is the enum name of the connection type, for
                // example WiFi.
                Title = connectiontech.ToString();

                // The 0100 menu is loaded up front; goToDevicePageAsync loads the menu again for
                // whatever product code the user picks.
                BelteMexLoadMenuManager _belteMexs = new BelteMexLoadMenuManager();
                DeviceMenuMainItem deviceMenu = _belteMexs.GetDeviceMainMenuItem("0100");
                // Fallback device for every case in the switch except WiFi, because the other
                // cases only break.
                BelteMex dev = new ZAWiFiDevice();

                switch (connectiontech)
                {
                    case ConnectionTechnology.WiFi:
                        dev = new ZAWiFiDevice(deviceMenu) { Title = "WiFi Device", IPv4Address = "192.168.0.123", Port = 502, ProductCode = "0100", ModbusAddress = 247, ConnectionType = ConnectionTechnology.WiFi};
                        dev.DeviceMenu = deviceMenu;
                        break;
                    case ConnectionTechnology.Bluetooth:
                        break;
                    case ConnectionTechnology.Simulator:
                        break;
                    case ConnectionTechnology.MQTT:
                        break;
                }
                _belteMex = dev;
                // Built only after _belteMex is assigned; getPropertiesList returns null for MQTT
                // and for connection types it does not handle.
                GroupedDeviceProperties = getPropertiesList();
            }
        }

        /// <summary>
        /// Adds nothing to the base class's navigation setup.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Firmware update flow. It checks access through input register 49, asks for confirmation,
        /// checks storage permission and lets the user pick a file. Then, with polling stopped, it
        /// starts the bootloader, checks that it started, transfers the file, records the new
        /// firmware on success, resets the device and reconnects. The early checks return without a
        /// message, except the access check and a failed bootloader start, which show alerts. An
        /// exception anywhere from the file pick onward ends in the generic load-failure alert.
        /// </summary>
        async Task Update_ClickedAsync()
        {
            // A null read counts as 0, so a failed read is refused the same way as a low value.
            var versionMajorObject = await _deviceService.GetSingleInputRegisterAsync(49);
            int versionMajor;
            if (versionMajorObject == null)
                versionMajor = 0;
            else
                versionMajor = (int)versionMajorObject;
            // Only values of 3 and above continue; for example, 2 shows the access-level alert and
            // returns.
            if (versionMajor < 3)
            {
                await _dialogs.AlertAsync(LanguageResources.AppResources.IncreaseAccessLevel, LanguageResources.AppResources.AccessLevelNotSufficient);
                return;
            }

            var confirmUpdate = await _dialogs.ConfirmAsync(LanguageResources.AppResources.UpdateFirmwareInfo, null, null, null);
            if (!confirmUpdate)
                return;

            // Storage read permission must be granted before the picker opens; a refusal ends the
            // flow without a message.
            var storagePermission = await PermissionHelper.getStorageReadPermissionAsync();
            if (!storagePermission)
                return;

            try
            {

                // A null result means the picker was closed without choosing a file.
                var updateFile = await CrossFilePicker.Current.PickFile();

                if (updateFile == null)
                    return;

                var fileName = updateFile.FileName;

                logger.Debug("UpdateFile: " + fileName);

                // Captured by the progress handler below, which applies updates only while this is
                // false.
                bool cancelled = false;
                // Everything from stopping polling to reconnecting runs inside this dialog's using
                // block; leaving the block disposes it.
                using (var progressDialog = _dialogs.Progress(LanguageResources.AppResources.StartingFirmwareUpdate, null, null, true, null))
                {
                    // Background polling is stopped first, and the code waits 500 ms before
                    // sending the first bootloader command.
                    _deviceService.StopBackgroundParameterPolling();

                    await Task.Delay(500);

                    // Transfer progress arrives as FtpTransferProgressMessage. Each message is
                    // moved to the main thread and applied only while not cancelled and below 100
                    // percent, so after the dialog reaches 100 later messages no longer change it.
                    // The value is truncated to int: 42.9 shows as 42.
                    MessagingCenter.Subscribe<FtpTransferProgressMessage>(this, "FtpTransferProgressMessage", (message) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (!cancelled && progressDialog.PercentComplete < 100)
                            {
                                logger.Debug("Progress Dialog Message: " + message.ProgressText + " Value: " + message.ProgressValue);
                                progressDialog.Title = message.ProgressText;
                                progressDialog.PercentComplete = (int)message.ProgressValue;
                            }
                        });
                    });

                    // Progress is set by hand at fixed points: 5 while the bootloader starts, 10
                    // once it is confirmed and 100 at reset; transfer messages set the values in
                    // between.
                    progressDialog.Title = LanguageResources.AppResources.StartBootloader;
                    progressDialog.PercentComplete = 5;

                    var result = await _deviceService.sendBootloaderCommandAsync(BootloaderCommands.BL_CMD_START_BOOTLOADER);

                    // Waits one second after the start command before reading the product-code
                    // register.
                    await Task.Delay(1000);

                    // The register address comes from the device menu's product-code location and
                    // is cast to byte before the read.
                    var productCode = await _deviceService.GetSingleInputRegisterAsync((byte)_deviceService.GetDevice().DeviceMenu.LocationProductCode.RegisterAddress);

                    progressDialog.Title = LanguageResources.AppResources.CheckBootloader;
                    logger.Debug("ProductCode after starting Bootloader: " + productCode);
                    // If the register still reads back, by string form, as the device's stored
                    // ProductCode, the bootloader is treated as not running: the flow
                    // unsubscribes, disposes the dialog and alerts. A null read or any other value
                    // passes and moves progress to 10.
                    if (productCode?.ToString() == _deviceService.GetDevice().ProductCode)
                    {
                        MessagingCenter.Unsubscribe<FtpTransferProgressMessage>(this, "FtpTransferProgressMessage");
                        progressDialog.Dispose();
                        await _dialogs.AlertAsync(LanguageResources.AppResources.CouldntStartBootloader, LanguageResources.AppResources.UpdateFailed);
                        return;
                    }
                    else
                        progressDialog.PercentComplete = 10;

                    // Only file names ending in dfw change the dialog title here; other files keep
                    // the bootloader-check title.
                    if (fileName.EndsWith("dfw"))
                    {
                        progressDialog.Title = "Sending Firmware";
                    }

                    // Built here but sent only if reconnecting fails, to switch the side menu to
                    // My Devices.
                    var navigationMessage = new SideMenuNavigationMessage();
                    navigationMessage.NavigateTo = SideMenuNavigationItem.MyDevices;

                    // The duration is measured only to log it.
                    var startDate = DateTime.Now;

                    // The whole file content is passed to the service together with its name; the
                    // returned flag decides which alert appears, and the reset and reconnect below
                    // run either way.
                    bool updateSuccessfull = await _deviceService.UpdateFirmware(fileName, updateFile.DataArray);
                    var updateDurationTime = DateTime.Now - startDate;

                    logger.Debug("Update lasted: " + updateDurationTime.TotalSeconds);

                    // A failed update shows an alert and leaves the stored firmware value and
                    // titles unchanged.
                    if (!updateSuccessfull)
                    {
                        await _dialogs.AlertAsync(LanguageResources.AppResources.UpdateFailed);
                    }
                    else
                    {
                        await _dialogs.AlertAsync(LanguageResources.AppResources.UpdateSuccess);

                        //Update Firmware
                        string firmwareString = fileName.Substring(6, 4).Insert(2, ".");

                        // The firmware string comes from the file name: characters 6 to 9, with a
                        // dot inserted after the second. A name with 0312 at those positions gives
                        // 03.12. Names shorter than 10 characters throw into the outer catch.
                        _belteMex.Firmware = firmwareString;

                        // The same four digits, without the dot, overwrite characters 10 to 13 of
                        // the advertised title. When alias and advertised title were equal, both
                        // change so they stay equal; otherwise only the advertised title changes.
                        // The casts throw for a device that is not a CyleRo, and so does a title
                        // shorter than 14 characters. The changed device is then saved for the
                        // current user.
                        if (((CyleRo)_belteMex).AdvertisedTitle == ((CyleRo)_belteMex).Alias)
                        {
                            ((CyleRo)_belteMex).AdvertisedTitle = ((CyleRo)_belteMex).AdvertisedTitle.Remove(10,4).Insert(10, firmwareString.Replace(".", ""));
                            ((CyleRo)_belteMex).Alias = ((CyleRo)_belteMex).AdvertisedTitle.Remove(10, 4).Insert(10, firmwareString.Replace(".", ""));
                        }
                        else
                        {
                            ((CyleRo)_belteMex).AdvertisedTitle = ((CyleRo)_belteMex).AdvertisedTitle.Remove(10, 4).Insert(10, firmwareString.Replace(".", ""));
                        }

                        ((QuabeTro.Services.Database.UserLiteDBService)Splat.Locator.Current.GetService<QuabeTro.Services.Database.LiteDBService<QuabeTro.Models.User>>()).upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                    }

                    // The reset step runs whether or not the update succeeded.
                    progressDialog.Title = LanguageResources.AppResources.Resetting;
                    progressDialog.PercentComplete = 100;

                    // The bootloader is given the file name for the reset; after a further 500 ms
                    // a reconnect is attempted.
                    var resetResult = await _deviceService.executeBootloaderFile(fileName);

                    await Task.Delay(500);

                    // Only a failed reconnect navigates away; on success the user stays on this
                    // screen.
                    var connected = await _deviceService.ConnectAsync();

                    if (!connected)
                    {
                        MessagingCenter.Send(navigationMessage, "SideMenuNavigationMessage");
                        var routableVM = Locator.Current.GetService<IRoutableViewModel>(typeof(MyDevicesViewModel).FullName);
                        // NavigateAndReset clears the navigation stack and shows My Devices. Catch
                        // logs a navigation exception and returns the view model instead, so the
                        // awaited observable does not rethrow.
                        await HostScreen.Router.NavigateAndReset.Execute(routableVM)
                        .Catch((Exception exc) => Observable.Start(() =>
                        {
                            logger.Debug("Exception when navigating" + exc.ToString());
                            return routableVM;
                        }));
                    }
                }
            }
            catch (Exception exc)
            {
                // Covers every failure from picking the file through reconnecting with the same
                // alert; the exception text goes to the console, not to the logger.
                await _dialogs.AlertAsync(LanguageResources.AppResources.CouldntLoadParameters,
                                                 null,
                                                 LanguageResources.AppResources.OK);
                Console.WriteLine("Exception choosing file: " + exc.ToString());
            }
        }

        /// <summary>
        /// Verbindung erstellen und authentifizieren.
        /// </summary>
        private async Task<bool> connectAndAuthenticateAsync()
        {
            // The loading indicator is hidden here only on failure paths; on success the caller
            // must hide it, and both refresh methods do.
            UserDialogs.Instance.ShowLoading();

            // Three paths: already connected and authenticated returns true at once; connected but
            // not authenticated tries the stored key; not connected connects first and then
            // authenticates. The key is read from secure storage under the string form of the
            // device ID.
            if (_belteMex.Connected)
            {
                if (_belteMex.Authenticated)
                {
                    return true;
                }
                else if (!await _deviceService.AuthenticateDevice(Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(_deviceService.GetDevice().ID.ToString())))
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(LanguageResources.AppResources.CouldNotConnect);
                    return false;
                }
                else
                    return true;
            }
            else
            {
                // On this path, connect and authentication failures show different alerts; on the
                // already-connected path an authentication failure shows the connect alert.
                bool connected = await _deviceService.ConnectAsync();

                if (connected)
                {
                    if (!await _deviceService.AuthenticateDevice(Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(_deviceService.GetDevice().ID.ToString())))
                    {
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync(LanguageResources.AppResources.CouldNotAuthenticate);
                        return false;
                    }
                    return true;
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(LanguageResources.AppResources.CouldNotConnect);
                    return false;
                }
            }
        }

        /// <summary>
        /// Header-tap handler for the DeviceIdentification and ProductionData groups. If the device
        /// already holds entries of that type, an empty group is filled and shown with the down
        /// arrow, and a filled group is cleared and shown with the right arrow. With no entries
        /// stored, it offers to load them only when Bluetooth is on, and otherwise shows an alert.
        /// Other keys do nothing.
        /// </summary>
        private async Task groupHeader_Tapped(object sender)
        {
            try
            {
                if (sender is DeviceSpecification.DeviceSpecificationType)
                {
                    IMobileDeviceManager deviceManager = DependencyService.Get<IMobileDeviceManager>();

                    switch ((DeviceSpecification.DeviceSpecificationType)sender)
                    {
                        case DeviceSpecification.DeviceSpecificationType.DeviceIdentification:

                            // The query is deferred, so Count and AddRange each go through the
                            // device's current list.
                            var devIDObject = _belteMex.DeviceSpecifications.Where(g => g.SpecificationType == DeviceSpecification.DeviceSpecificationType.DeviceIdentification);
                            if (devIDObject.Count() != 0)
                            {
                                DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>
                                    group = GroupedDeviceProperties.Where(g => g.Key == DeviceSpecification.DeviceSpecificationType.DeviceIdentification).FirstOrDefault();

                                // Item count holds the expanded state: a non-empty group counts as
                                // expanded and collapses on the next tap.
                                if (group.Items.Count == 0)
                                {

                                    group.ImageItem = ImageSource.FromFile("arrow_down.png");
                                    group.AddRange(devIDObject);
                                }
                                else
                                {
                                    group.ImageItem = ImageSource.FromFile("arrow_right.png");
                                    group.Clear();
                                }

                                break;
                            }
                            else
                            {
                                // Bluetooth state is checked through the platform
                                // IMobileDeviceManager service, whatever the device's connection
                                // type.
                                if (deviceManager.IsBluetoothEnabled())
                                {
                                    var confirmUpdate = await _dialog.ConfirmAsync(LanguageResources.AppResources.LoadDeviceIdentificationQuestion, LanguageResources.AppResources.DeviceIdentificationNotLoaded, LanguageResources.AppResources.load, LanguageResources.AppResources.Cancel);

                                    // If the user declines, the code falls through to break and
                                    // the group stays unchanged.
                                    if (confirmUpdate)
                                    {
                                        await refreshDeviceIdentification();
                                        return;
                                    }
                                }
                                else
                                {
                                    await _dialog.AlertAsync(LanguageResources.AppResources.TurnOnBluetoothForDeviceIdentification);
                                    return;
                                }
                                break;
                            }

                        case DeviceSpecification.DeviceSpecificationType.ProductionData:

                            var prodIDObject = _belteMex.DeviceSpecifications.Where(g => g.SpecificationType == DeviceSpecification.DeviceSpecificationType.ProductionData);
                            if (prodIDObject.Count() != 0)
                            {
                                DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>
                                    group = GroupedDeviceProperties.Where(g => g.Key == DeviceSpecification.DeviceSpecificationType.ProductionData).FirstOrDefault();

                                if (group.Items.Count == 0)
                                {

                                    group.ImageItem = ImageSource.FromFile("arrow_down.png");
                                    group.AddRange(prodIDObject);
                                }
                                else
                                {
                                    group.ImageItem = ImageSource.FromFile("arrow_right.png");
                                    group.Clear();
                                }

                                break;
                            }
                            else
                            {
                                if (deviceManager.IsBluetoothEnabled())
                                {
                                    var confirmUpdate = await _dialog.ConfirmAsync(LanguageResources.AppResources.LoadProductionDataQuestion, LanguageResources.AppResources.ProductionDataNotLoaded, LanguageResources.AppResources.load, LanguageResources.AppResources.Cancel);

                                    if (confirmUpdate)
                                    {
                                        await refreshProductionDataAsync();
                                        return;
                                    }
                                }
                                else
                                {
                                    await _dialog.AlertAsync(LanguageResources.AppResources.TurnOnBluetoothForProductionData);
                                    return;
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the loading indicator is hidden, in case a load path left
                // it on screen.
                logger.Debug(ex, " Exception when refreshing Device Details");
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Refresh-button handler keyed by group type: Firmware starts the update flow, and the
        /// other two reload their data without the Bluetooth check that header taps use.
        /// </summary>
        private async Task refreshTechnicalDetailsAsync(object sender)
        {
            try
            {
                if (sender is DeviceSpecification.DeviceSpecificationType)
                {
                    switch ((DeviceSpecification.DeviceSpecificationType)sender)
                    {
                        case DeviceSpecification.DeviceSpecificationType.Firmware:
                            await Update_ClickedAsync();
                            break;
                        case DeviceSpecification.DeviceSpecificationType.DeviceIdentification:
                            await refreshDeviceIdentification();
                            break;
                        case DeviceSpecification.DeviceSpecificationType.ProductionData:
                            await refreshProductionDataAsync();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex, " Exception when refreshing Device Details");
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Reads identification data, replaces the DeviceIdentification entries on the device and
        /// in the group, then saves the device for the current user. If this method opened the
        /// connection, it closes it again, on success and on failure alike.
        /// </summary>
        private async Task refreshDeviceIdentification()
        {
            bool disconnect = false;

            try
            {
                using (var progressDialog = _dialogs.Progress(LanguageResources.AppResources.LoadingData, null, null, true, null))
                {
                    IsBusy = true;

                    // disconnect records that this method opened the connection. The throw happens
                    // only when connect/authenticate failed and the device is still not connected;
                    // a connected but unauthenticated device goes on to the reads.
                    if (!_belteMex.Connected)
                    {
                        disconnect = true;
                        if (!await connectAndAuthenticateAsync() && !_belteMex.Connected)
                        {
                            throw new DeviceNotConnectedException();
                        }
                    }

                    List<DeviceSpecification> devSpecs = await getDeviceIdentificationAsync(progressDialog);

                    // A null or empty result leaves the existing entries alone, so a read that
                    // returns nothing does not wipe stored data.
                    if (devSpecs != null && devSpecs.Count > 0)
                    {
                        DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>
                            group = GroupedDeviceProperties.Where(g => g.Key == DeviceSpecification.DeviceSpecificationType.DeviceIdentification).FirstOrDefault();

                        // The group is looked up by key among the current GroupedDeviceProperties,
                        // so the refresh changes the group the view already shows.
                        if (group != null)
                            group.Clear();

                        // Old entries of this type are removed before the new ones are added, so
                        // repeated refreshes do not pile up duplicates in the device or in the
                        // group.
                        _belteMex.DeviceSpecifications.RemoveAll(s => s.SpecificationType == DeviceSpecification.DeviceSpecificationType.DeviceIdentification);
                        group.ImageItem = ImageSource.FromFile("arrow_down.png");

                        _belteMex.DeviceSpecifications.AddRange(devSpecs);
                        // The same list is added to both the device model and the visible group,
                        // so they show the same entries after a refresh.
                        group.AddRange(devSpecs);
                    }

                    IsBusy = false;
                    ProgressBarIsVisible = false;

                    if (disconnect)
                    {
                        await _deviceService.DisconnectDeviceAsync();
                    }

                    // The device is saved even when the read returned nothing new.
                    _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Repeats the success path's ending: disconnect if this method connected, then
                // save the device.
                logger.Debug(ex, " Exception when refreshing Device Details");
                if (disconnect)
                {
                    await _deviceService.DisconnectDeviceAsync();
                }
                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
            }
        }

        /// <summary>
        /// Same shape as the identification refresh, but for a single production-data entry, and
        /// with a loading dialog instead of a progress dialog.
        /// </summary>
        private async Task refreshProductionDataAsync()
        {
            bool disconnect = false;

            try
            {
                using (var progressDialog = _dialogs.Loading(LanguageResources.AppResources.LoadingData, null, null, true, null))
                {
                    IsBusy = true;

                    if (!_belteMex.Connected)
                    {
                        disconnect = true;
                        if (!await connectAndAuthenticateAsync() && !_belteMex.Connected)
                        {
                            throw new DeviceNotConnectedException();
                        }
                    }

                    // Null means reading or parsing the production file failed;
                    // getProductionDataAsync has already shown an alert for that.
                    DeviceSpecification devSpecs = await getProductionDataAsync();

                    if (devSpecs != null)
                    {
                        DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>
                            group = GroupedDeviceProperties.Where(g => g.Key == DeviceSpecification.DeviceSpecificationType.ProductionData).FirstOrDefault();

                        if (group != null)
                            group.Clear();

                        // getProductionDataAsync has already set the device's PartNumber; here the
                        // old ProductionData entry is replaced by the new one.
                        _belteMex.DeviceSpecifications.RemoveAll(s => s.SpecificationType == DeviceSpecification.DeviceSpecificationType.ProductionData);
                        group.ImageItem = ImageSource.FromFile("arrow_down.png");

                        _belteMex.DeviceSpecifications.Add(devSpecs);
                        group.Add(devSpecs);
                    }

                    IsBusy = false;
                    UserDialogs.Instance.HideLoading();

                    if (disconnect)
                    {
                        await _deviceService.DisconnectDeviceAsync();
                    }

                    // The device is saved after the disconnect, so the stored copy includes the
                    // new entry and PartNumber.
                    _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex, " Exception when refreshing Device Details");
                if (disconnect)
                {
                    await _deviceService.DisconnectDeviceAsync();
                }
                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
            }
        }

        /// <summary>
        /// Sends three identification reads, with second argument 0 (basic), 3 (regular) and 0x80
        /// (extended). Each non-empty answer becomes one DeviceSpecification. Progress goes 25, 50,
        /// 55, then updates after each extended block and ends at 100. Returns an empty list when
        /// nothing answered, which the caller treats as nothing to replace.
        /// </summary>
        private async Task<List<DeviceSpecification>> getDeviceIdentificationAsync(IProgressDialog progressDialog)
        {
            Dictionary<byte, string> basicDataElements = await _deviceService.ReadDeviceIdentificationAsync(ReadDeviceIdCode.BasicDeviceIdentification, 0);
            List<DeviceSpecification> objectGroupList = new List<DeviceSpecification>();

            // A null or empty basic answer is skipped without failing; the regular and extended
            // reads still run.
            if (basicDataElements != null && basicDataElements.Count > 0)
            {
                progressDialog.Title = LanguageResources.AppResources.LoadingBasicData;
                progressDialog.PercentComplete = 25;

                objectGroupList.Add(new DeviceSpecification(basicDataElements));
            }

            Dictionary<byte, string> regularElements = await _deviceService.ReadDeviceIdentificationAsync(ReadDeviceIdCode.RegularDeviceIdentification, 3);

            if (regularElements != null && regularElements.Count > 0)
            {
                progressDialog.Title = LanguageResources.AppResources.LoadingRegularData;
                progressDialog.PercentComplete = 50;

                objectGroupList.Add(new DeviceSpecification(regularElements));
            }

            // The extended answer needs at least two entries before any block reads happen; a
            // smaller answer leaves the list with only basic and regular data.
            Dictionary<byte, string> extendedElements = await _deviceService.ReadDeviceIdentificationAsync(ReadDeviceIdCode.ExtendedDeviceIdentification, 0x80);

            if (extendedElements != null && extendedElements.Count >= 2)
            {
                progressDialog.Title = LanguageResources.AppResources.LoadingExtendedData;
                progressDialog.PercentComplete = 55;

                // The last entry's value is parsed as the step between block starts; a non-numeric
                // value throws and lands in the caller's catch.
                var objectCategory = extendedElements.First().Value;
                var numberOfExtendedRecords = extendedElements.Last();
                var objectGroupLength = Int32.Parse(numberOfExtendedRecords.Value);

                //start at 130
                for (int i = 130; i <= 210; i += objectGroupLength)
                {
                    // Blocks are read at 130, 130 + step, and so on up to 210. With a step of 5
                    // that is 17 reads, one for each title in getExtendedHeader; other steps reach
                    // starts that get an empty title. Convert.ToByte takes these starts without
                    // overflow because they stay at 210 or below.
                    var extendedElement = await _deviceService.ReadDeviceIdentificationAsync(ReadDeviceIdCode.ExtendedDeviceIdentification, Convert.ToByte(i));

                    // Empty block answers are skipped, but progress still moves forward for them.
                    if (extendedElement != null && extendedElement.Count > 0)
                    {
                        objectGroupList.Add((new DeviceSpecification(extendedElement) { Title = getExtendedHeader(i) }));
                    }

                    // Progress reads the decimal start and the bound as hex digits: 130 becomes
                    // 0x130 = 304 and 210 becomes 0x210 = 528, so the first block shows
                    // round(304/528*100) = 58 percent and block 210 shows 100.
                    int intConversionInput = Int32.Parse(i.ToString(), System.Globalization.NumberStyles.HexNumber);
                    int intConversionOutput = Int32.Parse(210.ToString(), System.Globalization.NumberStyles.HexNumber);
                    int percentage = (int)Math.Round((double)intConversionInput / intConversionOutput * 100);

                    progressDialog.Title = LanguageResources.AppResources.LoadingExtendedData;
                    progressDialog.PercentComplete = percentage;
                }
            }

            progressDialog.PercentComplete = 100;

            return objectGroupList;
        }

        /// <summary>
        /// Maps an extended block start, a multiple of 5 from 130 to 210, to its localized title;
        /// any other value gives an empty title.
        /// </summary>
        private string getExtendedHeader(int hex)
        {
            switch (hex)
            {
                case 130: return LanguageResources.AppResources.AdditionalModule;
                case 135: return LanguageResources.AppResources.IoController;
                case 140: return LanguageResources.AppResources.MCOSVersion;
                case 145: return LanguageResources.AppResources.VersionApplication;
                case 150: return LanguageResources.AppResources.Motorcontrol + " 1";
                case 155: return LanguageResources.AppResources.Motorcontrol + " 2";
                case 160: return LanguageResources.AppResources.ApplicationParameter;
                case 165: return LanguageResources.AppResources.MotorParameter;
                case 170: return LanguageResources.AppResources.ElectronicParameter;
                case 175: return LanguageResources.AppResources.ApplicationSpecialParameter;
                case 180: return LanguageResources.AppResources.MCOSfunctionalSafetyLibrary;
                case 185: return LanguageResources.AppResources.MotorSpecialParameter;
                case 190: return LanguageResources.AppResources.ElectronicSpecialParameter;
                case 195: return LanguageResources.AppResources.CharacteristicParameters;
                case 200: return LanguageResources.AppResources.SrParameter;
                case 205: return LanguageResources.AppResources.LifeTimeParameter;
                case 210: return LanguageResources.AppResources.AmPremiumParameter;
                default: return "";
            }
        }

        /// <summary>
        /// Reads the production data file from the device, parses it with setDataFromBytes, and
        /// sets the device's PartNumber as a side effect. The description is four labelled lines,
        /// each ending in a newline. Any failure shows an alert, is logged, and returns null.
        /// </summary>
        private async Task<DeviceSpecification> getProductionDataAsync()
        {
            try
            {
                var prodData = await _deviceService.GetProdDataFile();

                DranoDor.LorneNix.Standard.FileData.clsFileProductionData prodDataFile = new clsFileProductionData();
                prodDataFile.setDataFromBytes(prodData);

                var objectSpec = new DeviceSpecification
                {
                    SpecificationType = DeviceSpecification.DeviceSpecificationType.ProductionData,
                    Title = prodDataFile.Description,
                    Description = "DataEntry: " + prodDataFile.DataEntryNumber + "\n" +
                                      "Teilenummer: " + prodDataFile.PartNumber + "\n" +
                                      "Produktionszeit: " + prodDataFile.ProductionTime.ToString() + "\n" +
                                      "Seriennummer: " + prodDataFile.SerialNumber + "\n"
                };

                // PartNumber is written to the device before returning, so it is stored with the
                // device on the caller's next save.
                _belteMex.PartNumber = prodDataFile.PartNumber;

                return objectSpec;
            }
            catch (Exception ex)
            {
                await _dialog.AlertAsync(LanguageResources.AppResources.FailedGettingProdData);
                logger.Debug(ex.ToString());
                logger.Debug("Could not get ProdData File");
                return null;
            }
        }

        /// <summary>
        /// Confirms a new device, handling WiFi devices only; any other type returns without doing
        /// anything. The device gets the menu for its chosen product code, and a Gateway product is
        /// marked as master. An IPv4 address that matches one of the user's stored WiFi devices
        /// asks for confirmation first. Adding the device stores it, saves segment "1" as the My
        /// Devices selection, and resets navigation to My Devices.
        /// </summary>
        private async Task goToDevicePageAsync()
        {

            if (_belteMex.ConnectionType == ConnectionTechnology.WiFi)
            {
                ZAWiFiDevice device = _belteMex as ZAWiFiDevice;
                BelteMexLoadMenuManager _belteMexs = new BelteMexLoadMenuManager();
                // The menu is loaded for the product code the user may have changed, replacing the
                // 0100 menu set in the constructor.
                DeviceMenuMainItem deviceMenu = _belteMexs.GetDeviceMainMenuItem(_belteMex.ProductCode);

                _belteMex.DeviceMenu = deviceMenu;

                //Gateway ModbusAddress is not included
                if (_belteMex.ProductCode == "Gateway")
                {
                    // A Gateway gets no Modbus-address row in any list, and is flagged as master
                    // instead.
                    _belteMex.IsMaster = true;
                }

                // The duplicate check compares only the IPv4 address text among stored devices
                // whose connection type is WiFi, casting each one to ZAWiFiDevice.
                if (_userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id).Where(dev => dev.ConnectionType == ConnectionTechnology.WiFi && ((ZAWiFiDevice)dev).IPv4Address == device.IPv4Address).Count() != 0)
                {
                    // Confirming adds the device even though the address is already in use;
                    // cancelling returns and keeps the user on this screen.
                    bool answer = await UserDialogs.Instance.ConfirmAsync(LanguageResources.AppResources.WiFiDeviceAlreadyExistsMessage, LanguageResources.AppResources.IPAdressAlreadyExists, "Ok", LanguageResources.AppResources.Cancel);

                    if (answer)
                    {
                        _userDBService.AddDevice(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                        Application.Current.Properties["MyDevicesSelectedSegment"] = "1";
                        await Application.Current.SavePropertiesAsync();
                        var routableVM = Locator.Current.GetService<IRoutableViewModel>(typeof(MyDevicesViewModel).FullName);
                        // Navigation is started but not awaited; ObserveOn moves its notifications
                        // to the main-thread scheduler.
                        HostScreen.Router.NavigateAndReset.Execute(routableVM).ObserveOn(MainThreadScheduler).Subscribe();
                    }
                    else
                        return;
                }
                else
                {
                    _userDBService.AddDevice(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                    Application.Current.Properties["MyDevicesSelectedSegment"] = "1";
                    await Application.Current.SavePropertiesAsync();
                    var routableVM = Locator.Current.GetService<IRoutableViewModel>(typeof(MyDevicesViewModel).FullName);
                    HostScreen.Router.NavigateAndReset.Execute(routableVM).ObserveOn(MainThreadScheduler).Subscribe();
                }
            }
        }

        /// <summary>
        /// Contains no await, so it finishes synchronously once navigation has started.
        /// </summary>
        private async Task goToMainMenuAsync()
        {
            var routableVM = Locator.Current.GetService<IRoutableViewModel>(typeof(MyDevicesViewModel).FullName);
            HostScreen.Router.NavigateAndReset.Execute(routableVM).ObserveOn(MainThreadScheduler).Subscribe();
        }

        /// <summary>
        /// Full rebuild used after every edit. The old collection is cleared, which notifies the
        /// bound view, before a new one is assigned.
        /// </summary>
        private void updateDevicePropertiesList()
        {
            UserDialogs.Instance.ShowLoading();

            GroupedDeviceProperties.Clear();
            GroupedDeviceProperties = getPropertiesList();

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Builds the groups: always a General group for the connection type, and in settings mode
        /// an identification group (except for simulator devices) plus a production-data group for
        /// product codes 0101, 0204, 0205 and 0303. MQTT and unhandled connection types return null
        /// instead of a list. The identification and production groups start expanded with the down
        /// arrow when the device already holds entries, and start empty with no image otherwise.
        /// </summary>
        public ObservableRangeCollection<DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>> getPropertiesList()
        {
            var list = new ObservableRangeCollection<DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>>();

            switch (_belteMex.ConnectionType)
            {
                case ConnectionTechnology.Bluetooth:

                    // Each row builder returns null unless the device has the matching class
                    // (CyleRo, ZAWiFiDevice or ZASimulatorDevice); the General group is built from
                    // whatever the builder returns.
                    var generalGroupBLE = new DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>(DeviceSpecification.DeviceSpecificationType.General, getBleDevicePropertiesList());
                    list.Add(generalGroupBLE);
                    break;

                case ConnectionTechnology.WiFi:

                    var generalGroupWiFi = new DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>(DeviceSpecification.DeviceSpecificationType.General, getWiFiDevicePropertiesList());
                    list.Add(generalGroupWiFi);
                    break;

                case ConnectionTechnology.MQTT:
                    return null;

                case ConnectionTechnology.Simulator:

                    var generalGroupSimulator = new DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>(DeviceSpecification.DeviceSpecificationType.General, getSimulatorDevicePropertiesList());
                    list.Add(generalGroupSimulator);
                    break;
                default:
                    return null;
            }

            // Creation mode stops at the General group, so a new device never shows identification
            // or production-data headers.
            if (_isSettings)
            {
                var devSpecList = new List<DeviceSpecification>();

                //Add Device Identification, when there's content.
                if (_belteMex.DeviceSpecifications.Where(d => d.SpecificationType == DeviceSpecification.DeviceSpecificationType.DeviceIdentification).Count() != 0)
                {
                    devSpecList.AddRange(_belteMex.DeviceSpecifications.Where(d => d.SpecificationType == DeviceSpecification.DeviceSpecificationType.DeviceIdentification));
                }

                // Compares exact types, so only ZASimulatorDevice itself is left out, not a class
                // derived from it.
                if (_belteMex.GetType() != typeof(ZASimulatorDevice))
                {
                    list.Add(new DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>(DeviceSpecification.DeviceSpecificationType.DeviceIdentification, devSpecList, true)
                    {
                        ImageItem = devSpecList.Count != 0 ? ImageSource.FromFile("arrow_down.png") : null
                    });
                }
                //Add Production Data
                if (_belteMex.ProductCode == "0101" ||
                            _belteMex.ProductCode == "0204" ||
                            _belteMex.ProductCode == "0205" ||
                            _belteMex.ProductCode == "0303")
                {
                    var productionDataList = new List<DeviceSpecification>();

                    //Add Production Data, when there's content.
                    if (_belteMex.DeviceSpecifications.Where(d => d.SpecificationType == DeviceSpecification.DeviceSpecificationType.ProductionData).Count() != 0)
                    {
                        productionDataList.AddRange(_belteMex.DeviceSpecifications.Where(d => d.SpecificationType == DeviceSpecification.DeviceSpecificationType.ProductionData));
                    }
                    list.Add(new DeviceSettingsGrouping<DeviceSpecification.DeviceSpecificationType, DeviceSpecification>(DeviceSpecification.DeviceSpecificationType.ProductionData, productionDataList, true)
                    {
                        ImageItem = productionDataList.Count != 0 ? ImageSource.FromFile("arrow_down.png") : null
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Rows for a WiFi device: product, IP, port and alias, all with the edit icon. The Modbus
        /// address is added unless the product is Gateway, and is editable only while creating. In
        /// settings mode a read-only creation-date row follows. Returns null for devices that are
        /// not WiFi devices.
        /// </summary>
        private ObservableCollection<DeviceSpecification> getWiFiDevicePropertiesList()
        {

            if (_belteMex is ZAWiFiDevice)
            {
                var properties = new ObservableCollection<DeviceSpecification>
                {
                    new DeviceSpecification
                    {
                        SpecificationType = DeviceSpecification.DeviceSpecificationType.ProductCode,
                        Title = LanguageResources.AppResources.Product,
                        Description = _belteMex.ProductCode,
                        Icon = ImageSource.FromFile("arrow_right.png")
                    },
                    new DeviceSpecification
                    {
                        SpecificationType = DeviceSpecification.DeviceSpecificationType.IP,
                        Title = LanguageResources.AppResources.IPaddress,
                        Description = ((ZAWiFiDevice)_belteMex).IPv4Address,
                        Icon = ImageSource.FromFile("arrow_right.png")
                    },
                    new DeviceSpecification
                    {
                        SpecificationType = DeviceSpecification.DeviceSpecificationType.Port,
                        Title = LanguageResources.AppResources.Port,
                        Description = ((ZAWiFiDevice)_belteMex).Port.ToString(),
                        Icon = ImageSource.FromFile("arrow_right.png")
                    },
                    new DeviceSpecification
                    {
                        SpecificationType = DeviceSpecification.DeviceSpecificationType.Title,
                        Title = LanguageResources.AppResources.Alias,
                        Description = _belteMex.Title,
                        Icon = ImageSource.FromFile("arrow_right.png")
                    }
                };

                // Gateway products get no Modbus-address row; property_SelectedAsync removes the
                // row the same way when Gateway is picked.
                if(_belteMex.ProductCode != "Gateway")
                {
                    DeviceSpecification modbusAddress =
                    new DeviceSpecification
                    {
                        SpecificationType = DeviceSpecification.DeviceSpecificationType.ModbusAddress,
                        Title = LanguageResources.AppResources.ModbusAddress,
                        Description = _belteMex.ModbusAddress.ToString(),
                        Icon = _isSettings ? null : ImageSource.FromFile("arrow_right.png")
                    };
                    properties.Add(modbusAddress);
                }

                // The creation date is added only in settings mode and has no icon, so tapping it
                // does nothing.
                if (_isSettings)
                {
                    DeviceSpecification creationDate =
                    new DeviceSpecification
                    {
                        SpecificationType = DeviceSpecification.DeviceSpecificationType.CreationDate,
                        Title = LanguageResources.AppResources.CreationDate,
                        Description = _belteMex.CreationDate.ToString()
                    };

                    properties.Add(creationDate);
                }
                return properties;
            }
            return null;
        }

        /// <summary>
        /// Rows for a CyleRo device: product (editable only while creating), alias (editable), then
        /// read-only advertised title, ID, firmware and BLE version. The Modbus address follows,
        /// read-only, unless the product is Gateway. In settings mode serial number and creation
        /// date are added.
        /// </summary>
        private ObservableCollection<DeviceSpecification> getBleDevicePropertiesList()
        {
            if (_belteMex is CyleRo)
            {
                var bleProperties = new ObservableCollection<DeviceSpecification>
                {
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.ProductCode, Title = LanguageResources.AppResources.Product, Description = _belteMex.ProductCode, Icon = _isSettings ? null : ImageSource.FromFile("arrow_right.png")},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.Title, Title = LanguageResources.AppResources.Alias, Description = _belteMex.Title, Icon = ImageSource.FromFile("arrow_right.png")},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.AdvertisedTitle, Title = LanguageResources.AppResources.AdvertisedTitle, Description = ((CyleRo)_belteMex).AdvertisedTitle},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.MacAddress, Title = "ID", Description = _belteMex.ID.ToString()},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.Firmware, Title = LanguageResources.AppResources.Firmware, Description = _belteMex.Firmware.ToString()},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.BLEVersion, Title = LanguageResources.AppResources.BLEVersion, Description = ((CyleRo)_belteMex).BLEVersion.ToString()},
                };

                if (_belteMex.ProductCode != "Gateway")
                {
                    DeviceSpecification modbusAddress =
                        new DeviceSpecification
                        {
                            SpecificationType = DeviceSpecification.DeviceSpecificationType.ModbusAddress,
                            Title = LanguageResources.AppResources.ModbusAddress,
                            Description = _belteMex.ModbusAddress.ToString()
                        };
                    bleProperties.Add(modbusAddress);
                }

                if (_isSettings)
                {
                    //Add a Device Signature
                    if (String.IsNullOrEmpty(_belteMex.SerialNumber))
                    {
                        // An empty serial number is filled from getDeviceSignature and written
                        // onto the device, so later saves store it; if a register is missing it
                        // stays empty and is tried again on the next rebuild.
                        _belteMex.SerialNumber = getDeviceSignature();
                    }

                    DeviceSpecification serialNumber =
                        new DeviceSpecification
                        {
                            SpecificationType = DeviceSpecification.DeviceSpecificationType.SerialNumber,
                            Title = LanguageResources.AppResources.SerialNumber,
                            Description = _belteMex.SerialNumber
                        };

                    DeviceSpecification creationDate =
                        new DeviceSpecification
                        {
                            SpecificationType = DeviceSpecification.DeviceSpecificationType.CreationDate,
                            Title = LanguageResources.AppResources.CreationDate,
                            Description = _belteMex.CreationDate.ToString()
                        };

                    bleProperties.Add(serialNumber);
                    bleProperties.Add(creationDate);
                }

                return bleProperties;
            }
            return null;
        }

        /// <summary>
        /// Same rows as the CyleRo list without advertised title and BLE version, for
        /// ZASimulatorDevice only; returns null for any other device.
        /// </summary>
        private ObservableCollection<DeviceSpecification> getSimulatorDevicePropertiesList()
        {
            if (_belteMex is ZASimulatorDevice)
            {
                var simulatorProperties = new ObservableCollection<DeviceSpecification>
                {
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.ProductCode, Title = LanguageResources.AppResources.Product, Description = _belteMex.ProductCode, Icon = _isSettings ? null : ImageSource.FromFile("arrow_right.png")},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.Title, Title = LanguageResources.AppResources.Alias, Description = _belteMex.Title, Icon = ImageSource.FromFile("arrow_right.png")},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.MacAddress, Title = "ID", Description = _belteMex.ID.ToString()},
                    new DeviceSpecification{ SpecificationType = DeviceSpecification.DeviceSpecificationType.Firmware, Title = LanguageResources.AppResources.Firmware, Description = _belteMex.Firmware.ToString()},
                };

                if (_belteMex.ProductCode != "Gateway")
                {
                    DeviceSpecification modbusAddress =
                        new DeviceSpecification
                        {
                            SpecificationType = DeviceSpecification.DeviceSpecificationType.ModbusAddress,
                            Title = LanguageResources.AppResources.ModbusAddress,
                            Description = _belteMex.ModbusAddress.ToString()
                        };
                    simulatorProperties.Add(modbusAddress);
                }

                if (_isSettings)
                {
                    //Add a Device Signature
                    if (String.IsNullOrEmpty(_belteMex.SerialNumber))
                    {
                        _belteMex.SerialNumber = getDeviceSignature();
                    }

                    DeviceSpecification serialNumber =
                        new DeviceSpecification
                        {
                            SpecificationType = DeviceSpecification.DeviceSpecificationType.SerialNumber,
                            Title = LanguageResources.AppResources.SerialNumber,
                            Description = _belteMex.SerialNumber
                        };

                    DeviceSpecification creationDate =
                        new DeviceSpecification
                        {
                            SpecificationType = DeviceSpecification.DeviceSpecificationType.CreationDate,
                            Title = LanguageResources.AppResources.CreationDate,
                            Description = _belteMex.CreationDate.ToString()
                        };

                    simulatorProperties.Add(serialNumber);
                    simulatorProperties.Add(creationDate);
                }

                return simulatorProperties;
            }
            return null;
        }

        /// <summary>
        /// Joins input registers 3 to 8 as uppercase hex, at least two digits each; values 0x12,
        /// 0xAB, 0, 1, 2, 3 give 12AB00010203. If any of the six registers is missing from the data
        /// store, the whole result is an empty string, even when earlier registers were found.
        /// </summary>
        public string getDeviceSignature()
        {
            string s = "";

            for (int i = 3; i <= 8; i++)
            {
                if (_belteMex.DataStore.InputRegisters.ContainsKey(i))
                {
                    s += _belteMex.DataStore.InputRegisters[i].ToString("X2");
                }

                else return "";
            }
            return s;
        }

        #region Edit Functions

        /// <summary>
        /// Accepts 1 to 20 characters, each a word character or one of the characters in the
        /// bracket set; null is rejected before matching. It runs on every text change in the alias
        /// prompt.
        /// </summary>
        public bool IsValidDeviceName(string value)
        {
            if (value == null)
                return false;
            String alias = value;
            Regex regEx = new Regex("^(\\w|[.,#+* /&%-_]){1,20}$");
            Match matchAlias = regEx.Match(alias);
            return matchAlias.Success;
        }

        /// <summary>
        /// Validity is whatever IPAddress.TryParse accepts; null is rejected first.
        /// </summary>
        public bool IsValidIPv4Address(string value)
        {
            if (value == null)
                return false;

            if (IPAddress.TryParse(value, out _))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts whole numbers from 1 to 255, so the Byte.Parse after a confirmed prompt always
        /// fits; 0 and 256 are rejected and 247 passes. Blank or non-numeric text is rejected.
        /// </summary>
        public bool IsValidModbusAddress(string value)
        {
            if (value == null)
                return false;

            var Address = value;

            if (string.IsNullOrWhiteSpace(Address))
            {
                return false;
            }
            else 
            {
                if (int.TryParse(Address, out int numberAddress) && numberAddress >= 1 && numberAddress <= 255)
                    return true;
                return false;
            }
        }

        #endregion Edit Functions

        /// <summary>
        /// Row-tap handler. It prompts for the new value of the tapped field, writes it onto the
        /// device, saves the device in settings mode and rebuilds the whole list. A cancelled
        /// prompt clears the selection and returns before the save and the rebuild.
        /// </summary>
        internal async Task property_SelectedAsync(DeviceSpecification devSpec)
        {

            if (devSpec != null)
            {
                DeviceSpecification propertySelected = devSpec;
            
                // A row with neither Icon nor ImageItem is read-only; the tap is dropped and the
                // selection cleared.
                if(propertySelected.Icon == null && propertySelected.ImageItem == null)
                {
                    SelectedItem = null;
                    return;
                }
                    

                switch (propertySelected.SpecificationType)
                {
                    case DeviceSpecification.DeviceSpecificationType.Title:

                        var alias = await _dialog.PromptAsync(new PromptConfig()
                        {
                            Title = LanguageResources.AppResources.ChangeAlias,
                            CancelText = LanguageResources.AppResources.Abort,
                            OkText = LanguageResources.AppResources.OK,
                            InputType = InputType.Name,
                            OnTextChanged = (textChangedArgs) =>
                            {
                                // Setting IsValid on each text change controls whether the
                                // prompt's OK button is available.
                                textChangedArgs.IsValid = IsValidDeviceName(textChangedArgs.Value);
                            }
                        });

                        // The alias is stored in the device's Title, which the alias rows display.
                        if (alias.Ok) { _belteMex.Title = alias.Text; }
                        else
                        {
                            SelectedItem = null;
                            return;
                        }
                        break;

                    case DeviceSpecification.DeviceSpecificationType.ModbusAddress:

                        var modbusAddress = await _dialog.PromptAsync(new PromptConfig()
                        {
                            Title = LanguageResources.AppResources.ChangeModbus,
                            CancelText = LanguageResources.AppResources.Abort,
                            OkText = LanguageResources.AppResources.OK,
                            InputType = InputType.Number,
                            OnTextChanged = (textChangedArgs) =>
                            {
                                textChangedArgs.IsValid = IsValidModbusAddress(textChangedArgs.Value);
                            }
                        });

                        if (modbusAddress.Ok)
                        {
                            // In settings mode the address is saved here, right after parsing, and
                            // again by the common save after the switch.
                            _belteMex.ModbusAddress = Byte.Parse(modbusAddress.Value);
                            if (_isSettings)
                            {
                                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                            }
                        }

                        else
                        {
                            SelectedItem = null;
                            return;
                        }
                        break;

                    case DeviceSpecification.DeviceSpecificationType.ConnectionType:

                        // Abort is the cancel text. Each of the three options maps to a connection
                        // type; any other result leaves the type unchanged.
                        var connectionType = await _dialog.ActionSheetAsync(LanguageResources.AppResources.ChangeConnectionType, LanguageResources.AppResources.Abort, null, null, "Bluetooth", "Wi-Fi", "MQTT");

                        if (!connectionType.Equals(LanguageResources.AppResources.ChangeConnectionType))
                        {
                            switch (connectionType)
                            {
                                case "Bluetooth":
                                    _belteMex.ConnectionType = ConnectionTechnology.Bluetooth;
                                    break;
                                case "Wi-Fi":
                                    _belteMex.ConnectionType = ConnectionTechnology.WiFi;
                                    break;
                                case "MQTT":
                                    _belteMex.ConnectionType = ConnectionTechnology.MQTT;
                                    break;
                            }
                        }
                        break;

                    case DeviceSpecification.DeviceSpecificationType.IP:

                        var ipAdress = await _dialog.PromptAsync(new PromptConfig()
                        {
                            Title = LanguageResources.AppResources.ChangeIPAddress,
                            CancelText = LanguageResources.AppResources.Abort,
                            OkText = LanguageResources.AppResources.OK,
                            InputType = InputType.Default,
                            OnTextChanged = (textChangedArgs) =>
                            {
                                textChangedArgs.IsValid = IsValidIPv4Address(textChangedArgs.Value);
                            }
                        });

                        // The cast assumes a WiFi device; IP rows are built only by the WiFi row
                        // list.
                        if (ipAdress.Ok) { ((ZAWiFiDevice)_belteMex).IPv4Address = ipAdress.Text; }
                        else
                        {
                            SelectedItem = null;
                            return;
                        }
                        break;

                    case DeviceSpecification.DeviceSpecificationType.Port:

                        var port = await _dialog.PromptAsync(new PromptConfig()
                        {
                            Title = LanguageResources.AppResources.ChangePort,
                            CancelText = LanguageResources.AppResources.Abort,
                            OkText = LanguageResources.AppResources.OK,
                            InputType = InputType.Number,
                            OnTextChanged = (textChangedArgs) =>
                            {
                                // Blank text or a value above 10000 is invalid; 0 to 10000 pass.
                                if (string.IsNullOrWhiteSpace(textChangedArgs.Value) || (int.Parse(textChangedArgs.Value) > 10000))
                                    textChangedArgs.IsValid = false;
                                else
                                    textChangedArgs.IsValid = true;
                            }
                        });

                        // Parsed with int.Parse, the same conversion the validator used on the
                        // accepted text.
                        if (port.Ok) { ((ZAWiFiDevice)_belteMex).Port = int.Parse(port.Value); }
                        else
                        {
                            SelectedItem = null;
                            return;
                        }
                        break;

                    case DeviceSpecification.DeviceSpecificationType.ProductCode:

                        // Only a WiFi device can change its product code; for other devices this
                        // case falls straight through to the save and the rebuild.
                        if (_belteMex is ZAWiFiDevice)
                        {
                            var productCode = await _dialog.ActionSheetAsync(LanguageResources.AppResources.ChangeProductCode, LanguageResources.AppResources.Cancel, null, null, _productsList);

                            if (string.IsNullOrEmpty(productCode) || productCode == LanguageResources.AppResources.Cancel)
                            {
                                SelectedItem = null;
                                return;
                            }
                            else
                            {
                                // The code is the text before the first '-', trimmed; "0101 - X"
                                // gives 0101.
                                string code = productCode.Split('-').First().Trim();
                                ((ZAWiFiDevice)_belteMex).ProductCode = code;

                                if (code == "Gateway")
                                {
                                    // Choosing Gateway removes the Modbus-address row from the
                                    // first (General) group on the main thread; the rebuild below
                                    // leaves it out as well, because the row lists skip it for
                                    // Gateway.
                                    var removeMBaddressItem = GroupedDeviceProperties.First().Where(y => y.SpecificationType == DeviceSpecification.DeviceSpecificationType.ModbusAddress).FirstOrDefault();

                                    Device.BeginInvokeOnMainThread(() => 
                                    {
                                        GroupedDeviceProperties.First().Remove(removeMBaddressItem);
                                    });
                                }
                            }
                        }
                        break;

                    case DeviceSpecification.DeviceSpecificationType.Firmware:
                        // Firmware rows start the same update flow as the refresh button on the
                        // Firmware group.
                        await Update_ClickedAsync();
                        break;
                    // These types have no edit action but still reach the save and the rebuild
                    // below.
                    case DeviceSpecification.DeviceSpecificationType.BLEVersion:
                        break;
                    case DeviceSpecification.DeviceSpecificationType.DeviceIdentification:
                        break;
                    case DeviceSpecification.DeviceSpecificationType.ProductionData:
                        break;
                    default:
                        break;
                }

                // Settings mode saves every finished edit for the current user; creation mode
                // keeps changes on the unsaved device until goToDevicePageAsync adds it.
                if (_isSettings)
                {
                    _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _belteMex);
                }
                // The list is rebuilt from the device so every row shows the new values and icons.
                updateDevicePropertiesList();
            }
        }
    }
}
