/*
 * A view model for a popup that lists gateway devices, filters them by search text, and opens a
 * gateway once its password is accepted. On activation it loads the device overview, keeps an
 * unfiltered copy for searching, and watches SelectedDevice. Choosing a device shows a password
 * prompt; if connection data comes back, the gateway id goes into global settings, the router
 * moves to the device settings view, and the popup closes. _navigation must be set before closing
 * or a successful selection, because both use it to pop the popup.
 */
using System;

using System.Collections.Generic;

using System.IO;

using System.Linq;

using System.Reactive;

using System.Reactive.Concurrency;
using System.Reactive.Disposables;

using System.Reactive.Linq;


using System.Threading.Tasks;

using System.Windows.Input;

using Acr.UserDialogs;

using Newtonsoft.Json;

using ReactiveUI;

using ReactiveUI.SourceGenerators;

using Rg.Plugins.Popup.Extensions;

using Splat;



using DranoDor.IoT.Models.ProductVariants.Devices;

using QuabeTro.LanguageResources;

using QuabeTro.BrateVik;






namespace QuabeTro.ViewModels

{
    public partial class GatewaySelectionViewModel : BaseViewModel

    {
        private static IUserDialogs _userDialogs = UserDialogs.Instance;

        internal Xamarin.Forms.INavigation _navigation;

        private DeviceManagement _deviceManagement;

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand CloseCommand => new Xamarin.Forms.Command(CloseButton_ClickedAsync);

        [Reactive] public partial List<DeviceOverviewView> Devices { get; set; }

        /// <summary>
        /// Snapshot taken at activation; every search filters from it, so an empty search text
        /// matches all devices and restores the full list.
        /// </summary>
        public List<DeviceOverviewView> DevicesCopy { get; set; }

        [Reactive] public partial DeviceOverviewView SelectedDevice { get; set; }

        public ReactiveCommand<string, Unit> Search { get; internal set; }



        public GatewaySelectionViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.Gateway, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Search = ReactiveCommand.CreateFromObservable<string, Unit>(searchExecuted);
            this.WhenActivated(ViewModelActivated);
        }

        private IObservable<Unit> search(string searchText)

        {
            return Observable.Start(() =>

            {
                // The filter runs on a pool thread from Observable.Start, but the assignment is
                // posted to the main thread, so the observable can complete before Devices
                // changes.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>

                {
                    // Case-sensitive substring match on id or name: "gw" matches "gw-01" but not
                    // "GW-01". Devices with a null name can still match by id.
                    Devices = DevicesCopy.Where(x => x.DeviceId.Contains(searchText) || x.DeviceName?.Contains(searchText) == true).ToList();
                });
            });
        }

        private async Task gatewaySelectedAsync(DeviceOverviewView device)

        {
            if (device != null)

            {
                var result = await _userDialogs.PromptAsync(new PromptConfig()

                {
                    InputType = Acr.UserDialogs.InputType.Password,

                    Title = AppResources.GatewayPassword,

                    OkText = AppResources.OK,

                    CancelText = AppResources.Cancel,
                });


                if (result.Ok)

                {
                    // Created on first use and reused for later selections.
                    if (_deviceManagement == null)

                    {
                        _deviceManagement = new DeviceManagement();
                    }

                    var gateway = await _deviceManagement.getDeviceByDeviceIdAsync(device.DeviceId);

                    // When no gateway is found, no message is shown and only the selection is
                    // reset.
                    if (gateway != null)

                    {
                        // The service checks the password: it hands out the gateway's connection
                        // data only when the password (sent as a JSON string) matches.
                        if (result.Text != null && await _deviceManagement.getIoTConnectionData(new Device { DeviceId = gateway.DeviceId, GatewayPassword = JsonConvert.ToString(result.Text) }) != null)

                        {
                            GlobalSettings.Instance.GatewayId = device.DeviceId.ToString();

                            // The navigation is awaited before the popup is popped.
                            await HostScreen.Router.Navigate.Execute(new IoTDeviceGeneralSettingsViewModel(isCommEndpoint: true)).ObserveOn(MainThreadScheduler);

                            await _navigation.PopPopupAsync();

                        }

                        else

                        {
                            await _userDialogs.AlertAsync(

                                AppResources.PasswordDidNotMatch,

                                null,

                                null);
                        }
                    }
                }

                // Reset after every outcome so the same device can be picked again; this fires the
                // subscription with null, which the null check above ignores.
                SelectedDevice = null;
            }
        }

        /// <summary>
        /// async void, so an exception here is not reported back to the Command.
        /// </summary>
        private async void CloseButton_ClickedAsync(object obj)

        {
            await _navigation.PopPopupAsync();
        }

        private IObservable<Unit> searchExecuted(string searchText)

        {
            return search(searchText);
        }

        private async void ViewModelActivated(CompositeDisposable disposables)

        {
            // The subscription below is set up only after this load finishes.
            Devices = await (new DeviceManagement()).getDeviceOverview("");

            DevicesCopy = new List<DeviceOverviewView>(Devices);

            // Skip(1) drops the current value that WhenAnyValue emits on subscribing, so only real
            // selections trigger the prompt.
            this.WhenAnyValue(x => x.SelectedDevice).Skip(1).Subscribe(async (gateway) =>

            {
                await gatewaySelectedAsync(gateway);

            }).DisposeWith(disposables);

            // Runs when the activation disposables are disposed.
            Disposable.Create(() =>

            {
                this.Log().Debug("Deactivation inititiated");

            }).DisposeWith(disposables);
        }
    }
}
