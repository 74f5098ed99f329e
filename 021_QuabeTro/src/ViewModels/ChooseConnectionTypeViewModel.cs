/*
 * Drives the popup where the user picks how to add a device: by Bluetooth, WiFi, simulator or
 * serial number. The constructor fills ConnectionTypeList with icon entries that match the current
 * theme. The selection command closes the popup first, then sends the chosen entry's title to one
 * handler. Each handler checks what it needs (permissions, radio state, network or user input)
 * before it navigates through HostScreen.Router. The simulator handler also stores a new device
 * for the current user.
 */
using System;
using InputType = Acr.UserDialogs.InputType;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using QuabeTro.Models;
using QuabeTro.LanguageResources;
using NLog;
using Splat;
using QuabeTro.Services;
using System.Windows.Input;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Command = Xamarin.Forms.Command;
using QuabeTro.Services.Database;

namespace QuabeTro.ViewModels
{
    public class ChooseConnectionTypeViewModel : BaseViewModel
    {
        /// <summary>
        /// One shared logger for the class; the Bluetooth handler uses it to record exceptions it
        /// catches and does not rethrow.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region -- Public properties --

        /// <summary>
        /// Each read of this property builds a new Command. The command forwards the raw argument
        /// as sender, so the binding must pass the list's SelectedItemChangedEventArgs.
        /// </summary>
        public ICommand ConnectionTypeSelectedCommand => new Command(async (sender) => await connectionType_SelectedAsync(sender));

        public ICommand ClosePopUpCommand => new Command(async () => await closePopUpAsync());

        public ObservableCollection<ListItemWithIcon> ConnectionTypeList { get; set; }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Dialog service taken once per instance; some handlers call UserDialogs.Instance directly
        /// instead, and both forms appear side by side.
        /// </summary>
        private IUserDialogs _dialog = UserDialogs.Instance;
        #endregion
        public ChooseConnectionTypeViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
        : base(AppResources.ChooseConnectionType, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // The theme is read only once, here, so the icons keep their colour if the theme
            // changes while the popup is open.
            OSAppTheme currentTheme = App.Current.RequestedTheme;
            string postFix = "_blue";

            // Picks the icon file suffix, for example dark theme gives "bluetooth_white.png" and
            // any other theme gives "bluetooth_blue.png".
            if (currentTheme == OSAppTheme.Dark)
            {
                postFix = "_white";
            }

            // The Title strings are the keys that connectionType_SelectedAsync compares, so
            // renaming one here without changing the comparison leaves that entry doing nothing.
            ConnectionTypeList = new ObservableCollection<ListItemWithIcon>()
            {
                new ListItemWithIcon { Icon = "bluetooth" + postFix + ".png", Title = ("Bluetooth") },
                new ListItemWithIcon { Icon = "wifi" + postFix + ".png", Title = ("WiFi") },
                new ListItemWithIcon { Icon = "simulator" + postFix + ".png" , Title = "Simulator"}
        };
        }

        public async Task closePopUpAsync()
        {
            // The argument true animates the pop; onBackButtonPressedAsync reuses this method.
            await PopupNavigation.Instance.PopAsync(true);
        }



        public async Task connectionType_SelectedAsync(object sender)
        {
            // Needs sender to be a SelectedItemChangedEventArgs whose SelectedItem is a
            // ListItemWithIcon; any other argument ends in a NullReferenceException on the next
            // lines.
            var item = ((sender as SelectedItemChangedEventArgs).SelectedItem) as ListItemWithIcon;
            // Each branch pops the popup before the handler runs, so dialogs and navigation happen
            // on the page underneath. A title that matches no branch leaves the popup open.
            if (item.Title.Equals("Bluetooth"))
            {
                await PopupNavigation.Instance.PopAsync();
                await bluetoothButton_ClickedAsync();
            }
            else if (item.Title.Equals("WiFi"))
            {
                await PopupNavigation.Instance.PopAsync();
                await wifiButton_ClickedAsync();
            }
            else if (item.Title.Equals("Simulator"))
            {
                await PopupNavigation.Instance.PopAsync();
                await simulatorButton_ClickedAsync();
            }
            else if (item.Title.Equals(AppResources.SerialNumber))
            {
                await PopupNavigation.Instance.PopAsync();
                await serialNumberButton_ClickedAsync();
            }
        }

        async Task serialNumberButton_ClickedAsync()
        {
            //Ethernet
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _dialog.AlertAsync("The Device will be added but further configuration requires Internet connection");
            }

            PromptResult serialNumberResult = await _dialog.PromptAsync(new PromptConfig
            {
                Title = AppResources.SerialNumber,
                CancelText = AppResources.Abort,
                OkText = AppResources.OK,
                InputType = InputType.Name,
                OnTextChanged = textChangedArgs =>
                {
                },
            });
            // Cancelling the prompt ends the flow without navigating. An empty but confirmed entry
            // still goes on.
            if (serialNumberResult.Ok)
            {
                bool result = await _dialog.ConfirmAsync(new ConfirmConfig()
                {
                    Title = "Ist das Gerät bereits mit dem Internet und BrateVik verbunden?",
                    CancelText = AppResources.No,
                    OkText = AppResources.Yes,
                });
                // Yes opens the general settings page without the serial number. No passes the
                // entered text to the gateway settings page.
                if (result)
                {
                    // The loading indicator stays up until navigation completes, then disposing it
                    // closes it.
                    using (IProgressDialog progress = _dialog.Loading())
                    {
                        IoTDeviceGeneralSettingsViewModel viewModel = new IoTDeviceGeneralSettingsViewModel(false);
                        await HostScreen.Router.Navigate.Execute(viewModel);
                    }
                }
                else
                {
                    using (IProgressDialog progress = _dialog.Loading())
                    {
                        GatewayBasicSettingsViewModel viewModel = new GatewayBasicSettingsViewModel(serialNumberResult.Text);
                        await HostScreen.Router.Navigate.Execute(viewModel);
                    }
                }
            }
        }

        async Task bluetoothButton_ClickedAsync()
        {
            try
            {
                // Platform-specific service that gives Bluetooth state, enabling and settings
                // shortcuts; every branch below relies on it.
                IMobileDeviceManager adapter = DependencyService.Get<IMobileDeviceManager>();
                // On Android the location permission is checked first because BLE scanning needs
                // it; the user sees an explanation before the system request.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var locationStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    if (locationStatus != PermissionStatus.Granted)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.LocationForBleScanAndConnectNeededMessage, null, AppResources.OK);
                        locationStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    }

                    // Still denied after the request: offer the app settings page and stop,
                    // whatever the user answers.
                    if (locationStatus != PermissionStatus.Granted)
                    {
                        bool result = await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsQuestion, AppResources.LocationPermissionNeeded, AppResources.OK, AppResources.Cancel);
                        if (result)
                        {
                            adapter.GoToAppSettings();
                        }
                        return;
                    }
                }

                // iOS cannot turn Bluetooth on from the app, so each non-enabled state only leads
                // the user to a settings page.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (adapter.IsBluetoothEnabled())
                    {
                        await HostScreen.Router.Navigate.Execute(Splat.Locator.Current.GetService<DeviceListViewModel>());
                    }

                    else if (adapter.IsAdapterStatusUnauthorized() && DeviceInfo.Version.Major >= 13)
                    {
                        bool result = await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsQuestion, AppResources.BluetoothPermissionNeeded, AppResources.OK, AppResources.Cancel);
                        if (result)
                        {
                            adapter.GoToAppSettings();
                        }
                    }
                    else
                    {
                        bool result = await UserDialogs.Instance.ConfirmAsync(AppResources.EnableBluetoothInSettingsQuestion, AppResources.ActivateBluetooth, AppResources.Settings, AppResources.Cancel);
                        if (result)
                        {
                            adapter.GoToSmartphoneSettings();
                        }
                    }
                }
                else if (Device.RuntimePlatform == Device.Android && !adapter.IsBluetoothEnabled())
                {
                    bool result = await _dialog.ConfirmAsync(AppResources.ActivateBluetoothQuestion, AppResources.ActivateBluetooth, AppResources.OK, AppResources.Cancel);
                    if (result)
                    {
                        UserDialogs.Instance.ShowLoading();

                        // When enabling fails, the loading indicator is hidden before the alert so
                        // it does not cover it.
                        if (!adapter.EnableBluetooth())
                        {
                            UserDialogs.Instance.HideLoading();
                            await UserDialogs.Instance.AlertAsync(AppResources.BluetoothCantBeActivated);
                        }
                        else
                        {
                            //Bug workaround - without this ViewModel is loaded before bluetooth is enabled
                            await Task.Delay(500);
                            var tst = adapter.IsBluetoothEnabled();
                            await Task.Delay(250);
                            await HostScreen.Router.Navigate.Execute(Splat.Locator.Current.GetService<DeviceListViewModel>());
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
                else
                {
                    await HostScreen.Router.Navigate.Execute(Splat.Locator.Current.GetService<DeviceListViewModel>());
                }

                adapter = null;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error when clicking on Bluetooth Button ");
            }
        }

        async Task wifiButton_ClickedAsync()
        {
            // Passes only when the active connection types include WiFi; other network types such
            // as cellular do not count.
            if (Plugin.Connectivity.CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi))
            {
                DeviceSettingsViewModel viewModel = new DeviceSettingsViewModel(null, ConnectionTechnology.WiFi);
                await HostScreen.Router.Navigate.Execute(viewModel);
            }
            else
            {
                // The user's answer is not used; either button just dismisses the dialog.
                await UserDialogs.Instance.ConfirmAsync(AppResources.WiFiDeactivated, AppResources.PleaseEnableWiFi, AppResources.OK, AppResources.Cancel);
            }
        }

        async Task simulatorButton_ClickedAsync()
        {
            // Title entry is limited to 20 characters; cancelling skips the whole device creation.
            PromptResult promptResult = await  UserDialogs.Instance.PromptAsync(new PromptConfig
            {
                Title = $"Simulator {AppResources.Title}",
                InputType = InputType.Name,
                OkText = AppResources.OK,
                CancelText = AppResources.Cancel,
                MaxLength = 20,
            });

            if (promptResult.Ok)
            {
                using (IProgressDialog progress = _dialog.Loading())
                {
                    BelteMexLoadMenuManager deviceLoadMenuManager = new BelteMexLoadMenuManager();

                    // Tile icon settings are loaded before the main menu item and its texts are
                    // looked up.
                    await deviceLoadMenuManager.SetTileIconSettingsDataAsync();
                    var mainItem = deviceLoadMenuManager.GetDeviceMainMenuItem("0100");
                    var textList = deviceLoadMenuManager.GetDeviceMenuTexts(mainItem.ID);

                    var host = System.Net.Dns.GetHostEntry(string.Empty);

                    var device = new ZASimulatorDevice(mainItem);

                    // Each language's texts replace any entry already in App.Translations for that
                    // language code.
                    foreach (var text in textList)
                    {
                        App.Translations[text.LanguageCode] = text.Texts;
                    }


                    device.Translations = textList;

                    device.Title = promptResult.Text;
                    // A confirmed but empty entry falls back to the default title "Simulator".
                    if (promptResult.Text == "")
                    {
                        device.Title = "Simulator";
                    }

                    // The cast through object compiles for any type and throws
                    // InvalidCastException at run time if the registered service is not a
                    // UserLiteDBService.
                    var deviceService = (UserLiteDBService)(object)Locator.Current.GetService<LiteDBService<User>>();
                    // The device is saved under the current user's Id, so
                    // GlobalSettings.Instance.CurrentUser must be set before this runs.
                    deviceService.AddDevice(GlobalSettings.Instance.CurrentUser.Id, device);

                    // Stored before the new MyDevicesViewModel is created, so the segment "2" is
                    // already in place when that page is built.
                    Application.Current.Properties["MyDevicesSelectedSegment"] = "2";

                    MyDevicesViewModel viewModel = new MyDevicesViewModel();
                    // Continuation after navigation is moved to the main thread scheduler; the
                    // loading dialog closes once the using block ends.
                    await HostScreen.Router.Navigate.Execute(viewModel).ObserveOn(MainThreadScheduler);
                    deviceLoadMenuManager = null;
                }
            }
        }

        /// <summary>
        /// Closes the popup with animation.
        /// </summary>
        public Task onBackButtonPressedAsync() => closePopUpAsync();
    }
}
