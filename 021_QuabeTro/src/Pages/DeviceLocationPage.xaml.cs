/*
 * Shows the view model's location options in a list and sends each tapped item to the view model's
 * selection command, wiring both only while the page is active.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceLocationPage : ReactiveContentPage<DeviceLocationViewModel>
    {
        public DeviceLocationPage()
        {
            InitializeComponent();

            // The subscription is disposed on deactivation, so re-activating doesn't stack
            // handlers.
            this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.DeviceLocationListView, v => v.DeviceLocationListView.ItemsSource);

                // A tapped item that isn't a LocationOption reaches the command as null.
                DeviceLocationListView
                .Events().ItemTapped
                .Select(args => args.Item as LocationOption)
                .InvokeCommand(ViewModel.Item_SelectedCommand)
                .DisposeWith(disposables);
            });
        }
    }
}
