/*
 * Builds the analysis tab's tiles from a device menu tree and handles taps and slider changes on
 * them. lookForParamtersInSubmenus walks submenus recursively, queues flagged submenus and
 * permitted parameters onto the main thread, then queues a reorder by PositionIndex. Tapping a
 * holding-register parameter checks the device's access level before opening the parameter editor.
 * The slider path writes a rounded value through the device service and toasts the outcome.
 */
using Acr.UserDialogs;
using C1.Xamarin.Forms.Chart;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Controls;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.LanguageResources;
using DranoDor.LorneNix.Standard.OperationData;
using QuabeTro.Helper;

namespace QuabeTro.ViewModels
{
    public class AnalyzeTabViewModel : BaseViewModel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();


        private readonly IDeviceService _deviceService;

        public ObservableCollection<DeviceParameterOrSubmenu> DeviceParameterList { get; set; } = new ObservableCollection<DeviceParameterOrSubmenu>();

        /// <summary>
        /// Each read of this property builds a new Command wrapping Tile_Tapped.
        /// </summary>
        public Command TileTappedCommand => new Command(Tile_Tapped);
        public ReactiveCommand<Unit, Unit> GoToGraphCommand { get; }

        public AnalyzeTabViewModel(IDeviceService deviceService, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Analyze", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            this._deviceService = deviceService;

            this.CurrentDevice = this._deviceService.GetDevice();

            var parameterList = this.CurrentDevice.DeviceMenu.Menus;

            // set reactive command to go to the GraphView
            this.GoToGraphCommand = ReactiveCommand.CreateFromTask(async (obj) => await GoToGraphViewAsync(obj));
        }

        /// <summary>
        /// Creates a fresh GraphViewModel with the same device service on every execution; the obj
        /// argument is ignored.
        /// </summary>
        async Task GoToGraphViewAsync(object obj)
        {
            var graphVM = new GraphViewModel(this._deviceService);
            await this.HostScreen.Router.Navigate.Execute(graphVM).ObserveOn(this.MainThreadScheduler);
        }


        /// <summary>
        /// Depth-first: each menu queues itself when flagged, then its flagged parameters, then
        /// descends into SubMenus. Every addition goes through BeginInvokeOnMainThread, so the
        /// additions have not run yet when this returns; they run later in queue order. Existing
        /// entries are not cleared, so a second call adds duplicates.
        /// </summary>
        public void lookForParamtersInSubmenus(List<DeviceMenuItem> subMenuList)
        {
            foreach (DeviceMenuItem subMenu in subMenuList)
            {
                if (subMenu.ShowOnAnalysisTabPage)
                {
                    // The foreach variable is fresh per iteration in C#, so each queued lambda
                    // adds its own subMenu.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DeviceParameterList.Add(new DeviceParameterOrSubmenu()
                        {
                            Submenu = subMenu,
                            PositionIndex = subMenu.PositionIndex
                        });
                    });
                }

                foreach (DeviceParameterItem parameterItem in subMenu.Parameters)
                {
                    if (parameterItem.ShowOnAnalysisTabPage)
                    {
                        // ShowOnLowerAccessLevel bypasses the level check. Otherwise a parameter
                        // at level 2 shows on a device at level 3 but not on one at level 1.
                        if (parameterItem.ShowOnLowerAccessLevel || parameterItem.AccessLevel <= this._deviceService.GetDevice().AccessLevel)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.DeviceParameterList.Add(new DeviceParameterOrSubmenu()
                                {
                                    Parameter = parameterItem,
                                    PositionIndex = parameterItem.PositionIndex
                                });
                            });
                        }
                    }
                }
                if (subMenu.SubMenus.Count > 0)
                {
                    this.lookForParamtersInSubmenus(subMenu.SubMenus);
                }
            }

            // The ordering is taken on the main thread, after the additions queued above have run.
            // Each recursive call also reorders the shared list.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The sorted copy is materialized before Clear, because a lazy query would read
                // the emptied list. OrderBy is stable, so equal PositionIndex values keep their
                // queue order; indices 3, 1, 2 become 1, 2, 3.
                ObservableCollection<DeviceParameterOrSubmenu> parameterAndSubMenusOrdered =
                    new ObservableCollection<DeviceParameterOrSubmenu>(this.DeviceParameterList.OrderBy(p => p.PositionIndex));

                this.DeviceParameterList.Clear();
                // Refills the same collection instance, so a binding holding it sees the ordered contents.
                foreach (DeviceParameterOrSubmenu item in parameterAndSubMenusOrdered)
                {
                    this.DeviceParameterList.Add(item);
                }
            });
        }

        /// <summary>
        /// Only parameters backed by a holding register react. The current access level is fetched
        /// from the device service at tap time rather than read from CurrentDevice.
        /// </summary>
        private async void Tile_Tapped(object obj)
        {
            DeviceParameterItem parameterItem = obj as DeviceParameterItem;

            if(parameterItem.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HOLDING)
            {
                int requiredAccessLevel = parameterItem.AccessLevel;
                ushort currentAccessLevel = await this._deviceService.GetAccessLevelAsync();

                if (requiredAccessLevel <= currentAccessLevel)
                {
                    ParameterChangeItem parameterChangeItem = new ParameterChangeItem
                    {
                        ViewModel = this.GetType(),
                        Parameter = parameterItem,
                        NavigationDeviceMenus = null,
                        DeviceService = this._deviceService
                    };

                    // sorgt dafür, dass die Analyze Seite nicht verlassen wird bzw die Funktion "DeviceDisconnectedAsync" nicht aufgerufen wird
                    TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;

                    var parameterChangeVM = new ParameterChangeViewModel(parameterChangeItem);
                    await this.HostScreen.Router.Navigate.Execute(parameterChangeVM).ObserveOn(this.MainThreadScheduler);
                }
                else
                {
                    await UserDialogs.Instance.ConfirmAsync(AppResources.ChangeAccessLevelMessage, AppResources.MissingAuthority, "Ok");
                }
            }
        }

        /// <summary>
        /// Writes only when the data store has holding registers; otherwise it returns false.
        /// Math.Round uses banker's rounding by default, so 37.6 becomes 38 and 2.5 becomes 2
        /// before the cast.
        /// </summary>
        public async Task<bool> SliderValueChangedAsync(object sender)
        {
            var slider = sender as ExtendedSlider;

            if (this.CurrentDevice.DataStore.HoldingRegisters != null)
            {
                ushort value = (ushort)Math.Round(slider.Value);
                return await SetSpeed(value);
            }

            return false;
        }

        /// <summary>
        /// Passes the fixed first argument 2 with the value to WriteHoldingAsync. It then waits 500
        /// ms before the success or failure toast, so callers get the result only after that pause.
        /// </summary>
        private async Task<bool> SetSpeed(ushort value = 0)
        {
            bool success = await this._deviceService.WriteHoldingAsync(2, value);
            await Task.Delay(500);
            if (success)
            {
                UserDialogs.Instance.Toast(AppResources.SuccessfullySetSpeedTo);
            }
            else
            {
                UserDialogs.Instance.Toast(AppResources.CouldNotSetSpeed);
            }

            return success;
        }


        public IBelteMex CurrentDevice { get; private set; }

    }
}
