/*
 * View model for a gateway device configuration screen. It exposes a bindable list of device cells
 * and two reactive commands. On each activation it rebuilds the list and resets the title.
 * Selecting a cell routes the cell to a handler, and the add command opens a serial-number prompt
 * through a shared dialog service.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Reactive.Disposables;
using Acr.UserDialogs;
using System.Collections.Concurrent;
using DranoDor.LorneNix;
using Newtonsoft.Json;

namespace QuabeTro.ViewModels
{
    public class GatewayDirectDeviceConfigViewModel: BaseViewModel
    {
        /// <summary>
        /// The setter raises a change notification only when a different collection instance is
        /// assigned, so bindings update when activation replaces the list.
        /// </summary>
        public ObservableCollection<BelteMexCellViewModel> DeviceList { get => deviceList; set => this.RaiseAndSetIfChanged(ref deviceList, value); }
        private ObservableCollection<BelteMexCellViewModel> deviceList;

        public ReactiveCommand<BelteMexCellViewModel, Unit> ListItemSelectedCommand { get; set; }
        public ReactiveCommand<System.Reactive.Unit, Unit> AddGatewayDeviceCommand { get; }
        IUserDialogs _dialog = UserDialogs.Instance;

        public GatewayDirectDeviceConfigViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(QuabeTro.LanguageResources.AppResources.Config, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // ConfigureAwait(false) lets the command's continuation resume off the UI thread.
            ListItemSelectedCommand = ReactiveCommand.CreateFromTask<BelteMexCellViewModel>(async (listItem) => await configDataItem_SelectedAsync(listItem).ConfigureAwait(false));
            // The command takes Unit, so its argument carries no data and is ignored.
            AddGatewayDeviceCommand = ReactiveCommand.CreateFromTask(async (args) => await navigateToAddGatewayDevice_Clicked());

            // This runs on every activation, so the list and title are refreshed each time the
            // view appears.
            this.WhenActivated(async (CompositeDisposable disposables) => {
                DeviceList = getDeviceList();
                Title = QuabeTro.LanguageResources.AppResources.Config;
            });
        }

        private async Task configDataItem_SelectedAsync(BelteMexCellViewModel sender)
        {
            var test = sender;
        }

        /// <summary>
        /// A new collection is built on each call, so the list is replaced rather than appended to.
        /// </summary>
        private ObservableCollection<BelteMexCellViewModel> getDeviceList()
        {
            var deviceList = new ObservableCollection<BelteMexCellViewModel>();

            return deviceList;
        }

        private async Task navigateToAddGatewayDevice_Clicked()
        {
            // The prompt uses localized title, abort and OK texts, with a name-style input field.
            var test = await _dialog.PromptAsync(new PromptConfig
            {
                Title = QuabeTro.LanguageResources.AppResources.SerialNumber,
                CancelText = QuabeTro.LanguageResources.AppResources.Abort,
                OkText = QuabeTro.LanguageResources.AppResources.OK,
                InputType = InputType.Name,
                OnTextChanged = (textChangedArgs) =>
                {
                }
            });
        }
    }
}
