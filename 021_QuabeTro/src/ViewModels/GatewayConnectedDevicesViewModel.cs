/*
 * Backs a gateway page showing a device list plus two navigation actions. Activation assigns
 * DeviceList a fresh collection and sets a literal title. One command pushes a general-settings
 * view model created with isCommEndpoint set to true onto the host screen's router. The other
 * pushes a new add-device view model, built with all default arguments, so it takes the base
 * class's scheduler and host-screen handling.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using QuabeTro.Models;
using static QuabeTro.Models.ListItemWithIcon;

namespace QuabeTro.ViewModels
{
    public partial class GatewayConnectedDevicesViewModel : BaseViewModel
    {
        public GatewayConnectedDevicesViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Gateway Alias", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            // As with the other list pages, the command blocks overlapping runs while the handler
            // is in progress.
            this.ListItemSelectedCommand = ReactiveCommand.CreateFromTask<ListItemWithIcon>(async (listItem) =>
            {
                await this.configDataItem_SelectedAsync(listItem).ConfigureAwait(false);
            });

            // A synchronous command that starts navigation without awaiting it, so the command
            // completes as soon as the helper returns, before the router finishes.
            this.NavigateToSettingsCommand = ReactiveCommand.Create(() =>
            {
                this.navigateToSettings_Clicked();
            });

            // Awaits the navigation, so the command stays executing, and further taps stay
            // blocked, until the router's navigate observable completes.
            this.AddGatewayDeviceCommand = ReactiveCommand.CreateFromTask(async args =>
            {
                await this.navigateToAddGatewayDevice_Clicked();
            });


            // Load data when page has been Activated.
            // The Disposables will only be recycled when the view gets Deactivated.
            this.WhenActivated(async (CompositeDisposable disposables) =>
            {

                // The helper returns an empty collection, so the page starts each activation with
                // no devices listed.
                DeviceList = getDeviceList();
                
                Title = "Gateway Alias";
            });
        }

        /// <summary>
        /// The generated setter raises change notification, so the bound list refreshes when a new
        /// collection is assigned on activation.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<ListItemWithIcon> DeviceList { get; set; }


        private async Task configDataItem_SelectedAsync(ListItemWithIcon sender)
        {



        }

        #region -----Private Helpers-----

        private ObservableCollection<ListItemWithIcon> getDeviceList()
        {
            return new ObservableCollection<ListItemWithIcon>();

        }

        #endregion

        #region ---------Button Commands---------

        public ReactiveCommand<ListItemWithIcon, Unit> ListItemSelectedCommand { get; set; }
        public ReactiveCommand<Unit, Unit> NavigateToSettingsCommand { get; }
        public ReactiveCommand<Unit, Unit> AddGatewayDeviceCommand { get; }

        #endregion

        #region -----Navigation-----
        private async void navigateToSettings_Clicked()
        {
            // Router.Navigate pushes the new view model onto the navigation stack. ObserveOn
            // delivers the result on the main-thread scheduler, and await resumes when the
            // observable completes.
            await this.HostScreen.Router.Navigate.Execute(new IoTDeviceGeneralSettingsViewModel(isCommEndpoint: true))
                                                  .ObserveOn(this.MainThreadScheduler);
        }

        private async Task navigateToAddGatewayDevice_Clicked()
        {
            // The add-device view model is constructed with no arguments, so its schedulers and
            // host screen are left for BaseViewModel to resolve.
            await this.HostScreen.Router.Navigate.Execute(new GatewayAddDeviceViewModel())
                                                  .ObserveOn(this.MainThreadScheduler);
        }
        #endregion
    }
}
