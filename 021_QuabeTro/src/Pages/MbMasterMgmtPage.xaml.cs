using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;
using QuabeTro.Models;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MbMasterMgmtPage : ReactiveUI.XamForms.ReactiveContentPage<MbMasterMgmtViewModel>
    {
        /// <summary>
        /// Wires the page to its view model each time the page is activated. ViewModel must be set
        /// before activation, because the tap subscription reads ViewModel.ItemTappedCommand once,
        /// when the activation block runs. Every item in DeviceList must be a
        /// BelteMexCellViewModel. Any other item type makes the "as" cast yield null, and reading
        /// Device then throws on tap.
        /// </summary>
        public MbMasterMgmtPage()
        {
            // Creates the named controls from the XAML. The activation block binds to these
            // fields, so this call has to come first.
            InitializeComponent();

            // This makes the current page the view for the View Model
            //
            this.WhenActivated(disposables =>
            {
                // Bind the text of the Header Label
                this.Bind(ViewModel, vm => vm.HeaderLabelText, v => v.HeaderLabel.Text);

                // Bind the Device List
                this.OneWayBind(ViewModel, vm => vm.DeviceList, v => v.DeviceListView.ItemsSource);

                // Refreshing the list has a little delay, and it requires a nice User Experience
                // There needs to be a Property that indicates whether the List is refreshing or not.
                //
                this.Bind(ViewModel, vm => vm.IsListRefreshing, v => v.DeviceListView.IsRefreshing);

                // Subscribe the command which starts the Auto Addressing
                this.BindCommand(ViewModel, vm => vm.StartAutoAddressingCommand, v => v.AutoAddressingButton);

                // Subscribe the command which scans for devices
                this.BindCommand(ViewModel, vm => vm.DeviceScanCommand, v => v.DeviceScanButton);

                // Subscribe the command which adds a device to the device list
                this.BindCommand(ViewModel, vm => vm.AddDeviceCommand, v => v.AddDeviceButton);

                // When a Cell in the List is tapped, it is the View's job to pass the Command onto the View Model
                // This calls the ItemTappedCommand in the View Model, and it requires to be given the BelteMex instance in the List.
                //
                DeviceListView.Events().ItemTapped
                    .Select(args => (args.Item as BelteMexCellViewModel).Device)
                        .InvokeCommand(ViewModel.ItemTappedCommand).DisposeWith(disposables);
            });
        }
    }
}
