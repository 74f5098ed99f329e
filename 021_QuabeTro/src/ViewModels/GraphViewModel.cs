/*
 * A view model for a graph screen that holds the device parameters to plot. The constructor reads
 * the current device from the device service, starts with an empty parameter list and wires two
 * commands: adding navigates through the host screen's router to a parameter menu view model, and
 * deleting removes the given item from the list. Each activation of the view sets the plotting
 * flag.
 */
using System;


using System.Collections.ObjectModel;


using System.Reactive;

using System.Reactive.Concurrency;
using System.Reactive.Disposables;

using System.Reactive.Linq;

using System.Threading.Tasks;


using MvvmHelpers;

using NLog;

using ReactiveUI;

using ReactiveUI.SourceGenerators;

using DranoDor.DeviceMenu.Models;

using QuabeTro.Converters;

using QuabeTro.Models;

using QuabeTro.Services;



namespace QuabeTro.ViewModels

{
    public partial class GraphViewModel : BaseViewModel

    {
        private IDeviceService _deviceService;

        /// <summary>
        /// Static, so it is shared by every instance; it is set to true just before navigating to
        /// the parameter menu.
        /// </summary>
        public static bool IsGraphViewActive = false;

        [Reactive] public partial IBelteMex CurrentDevice { get; private set; }

        private GuidToStringConverter _guidConverter { get; set; }

        public IDisposable DataStoreChanged { get; set; }

        [Reactive] public partial ObservableCollection<DeviceParameterItem> GraphParameters { get; set; }

        public ReactiveCommand<Unit, Unit> AddParameterCommand { get; }

        public ReactiveCommand<Unit, Unit> StartPlotCommand { get; }

        public ReactiveCommand<Unit, Unit> CenterGraphCommand { get; }

        public ReactiveCommand<Unit, Unit> GraphParametersChanged { get; }

        public ReactiveCommand<DeviceParameterItem, Unit> OnDeleteCommand { get; }

        public bool IsPlotting { get; private set; }



        public GraphViewModel(IDeviceService deviceService = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Graph", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _deviceService = deviceService;
            // The service defaults to null, in which case the null-conditional call leaves
            // CurrentDevice null.
            CurrentDevice = deviceService?.GetDevice();
            GraphParameters = new ObservableCollection<DeviceParameterItem>();
            AddParameterCommand = ReactiveCommand.CreateFromTask(addParameterExecuted);
            // Removing an item that is not in the collection leaves it unchanged.
            OnDeleteCommand = ReactiveCommand.Create<DeviceParameterItem>(parameter => { GraphParameters.Remove(parameter); });
            this.WhenActivated(ViewModelActivated);
        }

        private async Task addParameterClickedAsync()

        {
            IsGraphViewActive = true;

            LoadedParameterMenuViewModel vm = new LoadedParameterMenuViewModel(_deviceService);

            // The menu view model gets the same device service, and the await finishes when the
            // router's Navigate command completes.
            await HostScreen.Router.Navigate.Execute(vm);
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private Task addParameterExecuted()

        {
            return addParameterClickedAsync();
        }

        /// <summary>
        /// WhenActivated calls this each time the view is activated.
        /// </summary>
        private void ViewModelActivated(CompositeDisposable disposables)

        {
            IsPlotting = true;

            Disposable.Create(() =>

            {
                DataStoreChanged.Dispose();
            });
        }
    }
}
