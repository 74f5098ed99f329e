/*
 * Builds the dashboard's list of device menu entries and parameters, and writes slider values to
 * the connected device. The constructor takes the device from the service and wires the slider
 * command. Each activation starts a read of holding register 2. lookForParamtersInSubmenus walks
 * the menu tree, queues adds to the main thread, then queues a re-sort by PositionIndex. Tapping a
 * holding-register tile checks the access level and then navigates to a ParameterChangeViewModel,
 * while the slider rounds its value and writes it to register 2 before showing a toast.
 */
using Acr.UserDialogs;
using MvvmHelpers;
using MvvmHelpers.Interfaces;
using NLog;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DranoDor.DeviceMenu;
using DranoDor.DeviceMenu.Models;
using DranoDor.Exceptions;
using DranoDor.IoT.Gateway.Models;
using QuabeTro.Controls;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public class DashboardViewModel : BaseViewModel
    {
        private IDeviceService _deviceService;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ObservableCollection<DeviceParameterOrSubmenu> DeviceParameterList { get; set; }

        public ICommand SliderValueChangedCommand { get; set; }
        public string Speed { get; set; }
        /// <summary>
        /// The getter builds a new Command on every read, so each binding read gets a distinct
        /// instance.
        /// </summary>
        public Command TileTappedCommand => new Command(Tile_Tapped);
        public IBelteMex CurrentDevice { get; set; }

        public DashboardViewModel(IDeviceService deviceService, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) 
            : base("Dashboard", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            // The bool returned by SliderValueChangedAsync is discarded here.
            SliderValueChangedCommand = new Command(async (sender) => await SliderValueChangedAsync(sender));
            DeviceParameterList = new ObservableCollection<DeviceParameterOrSubmenu>();

            // With a null service, _deviceService and CurrentDevice stay unset, and the activation
            // read below is skipped by its null-conditional calls.
            if (deviceService != null)
            {
                _deviceService = deviceService;
                CurrentDevice = deviceService.GetDevice();
                // The value is discarded; only the Menus getter is run.
                _ = CurrentDevice.DeviceMenu.Menus;
            }


            this.WhenActivated((CompositeDisposable disposables) =>
            {
                // Runs on each activation. Only faulted tasks are logged, and a successful read's
                // result is not used here.
                _deviceService?.GetSingleHoldingRegisterAsync(2)?.ContinueWith((t) => logger.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            });
        }

        /// <summary>
        /// Depth-first: a submenu flagged for the dashboard is added itself, then its qualifying
        /// parameters, then its children. For example, submenu A (PositionIndex 3) holding
        /// parameter p (PositionIndex 1) ends up ordered p, A.
        /// </summary>
        public void lookForParamtersInSubmenus(List<DeviceMenuItem> subMenuList)
        {
            foreach (var subMenu in subMenuList)
            {
                if (subMenu.ShowOnDashboardTabPage)
                {
                    // Adds are queued with BeginInvokeOnMainThread, so the bound collection only
                    // changes on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DeviceParameterList.Add(new DeviceParameterOrSubmenu { Submenu = subMenu, PositionIndex = subMenu.PositionIndex });
                    });
                }

                foreach (var parameterItem in subMenu.Parameters)
                {
                    if (parameterItem.ShowOnDashboardTabPage)
                    {
                        // A parameter passes if it is shown on lower levels or its AccessLevel is
                        // at most the device's. With the device at 3, a parameter at 2 passes,
                        // while one at 4 passes only if ShowOnLowerAccessLevel is set.
                        if (parameterItem.ShowOnLowerAccessLevel || parameterItem.AccessLevel <= _deviceService.GetDevice().AccessLevel)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DeviceParameterList.Add(new DeviceParameterOrSubmenu { Parameter = parameterItem, PositionIndex = parameterItem.PositionIndex });
                            });
                        }
                    }
                }

                if (subMenu.SubMenus.Count > 0)
                {
                    lookForParamtersInSubmenus(subMenu.SubMenus);
                }
            }

            // The snapshot is taken on the main thread after the Add calls queued above. Nested
            // calls also snapshot, so the same list is sorted more than once.
            Device.BeginInvokeOnMainThread(() =>
            {
                // OrderBy is stable, so entries with equal PositionIndex keep their insertion
                // order.
                var parameterAndSubMenusOrdered = DeviceParameterList.OrderBy((p) => p.PositionIndex).ToList();
                DeviceParameterList.Clear();
                // The same collection instance is refilled, so bindings see the sorted items.
                foreach (var item in parameterAndSubMenusOrdered)
                    DeviceParameterList.Add(item);
            });
        }

        /// <summary>
        /// Only DeviceParameterItem tiles backed by a holding register do anything. Because the
        /// method is async void, exceptions are not returned to the command.
        /// </summary>
        private async void Tile_Tapped(object obj)
        {
            if (obj is DeviceParameterItem deviceParameterItem)
            {
                if(deviceParameterItem.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HOLDING)
                {
                    // A parameter needing a higher level than the device has only gets a dialog
                    // and causes no navigation.
                    if(deviceParameterItem.AccessLevel > CurrentDevice.AccessLevel)
                    {
                        await UserDialogs.Instance.ConfirmAsync(AppResources.ChangeAccessLevelMessage, AppResources.MissingAuthority, "Ok", null);
                        return;
                    }

                    var paramChangeItem = new ParameterChangeItem
                    {
                        ViewModel = GetType(),
                        Parameter = deviceParameterItem,
                        NavigationDeviceMenus = null,
                        DeviceService = _deviceService,
                    };

                    TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;
                    var parameterChangeViewModel = new ParameterChangeViewModel(paramChangeItem, null, null, null);
                    // Navigation is awaited with its result observed on MainThreadScheduler.
                    await HostScreen.Router.Navigate.Execute(parameterChangeViewModel).ObserveOn(MainThreadScheduler);
                }
            }
        }

        public async Task<bool> SliderValueChangedAsync(object sender)
        {
            var slider = sender as ExtendedSlider;

            // When HoldingRegisters is null, nothing is written and the method returns false.
            if (CurrentDevice.DataStore.HoldingRegisters != null)
            {
                // Math.Round rounds halves to even, so 37.5 becomes 38 and 36.5 becomes 36.
                ushort value = (ushort)Math.Round(slider.Value);
                return await SetSpeed(value);
            }

            return false;
        }

        private async Task<bool> SetSpeed(ushort value = 0)
        {           
            // Writes the same register 2 that is read on activation.
            bool success = await _deviceService.WriteHoldingAsync(2, value);

            // The toast appears after a 500 ms wait whether or not the write succeeded.
            await Task.Delay(500);

            if (success)
                UserDialogs.Instance.Toast(AppResources.SuccessfullySetSpeedTo);
            else
                UserDialogs.Instance.Toast(AppResources.CouldNotSetSpeed);

            return success;
        }
    }
}
