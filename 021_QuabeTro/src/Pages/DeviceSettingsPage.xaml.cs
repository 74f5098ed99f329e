/*
 * Connects the device settings page to its view model. On activation it binds the title both ways
 * and shows the grouped device properties in the list. It sets button and progress visibility one
 * way, sends each tapped list item to the view model's selection command, and disposes every
 * binding when the page deactivates.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;
using QuabeTro.Models;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSettingsPage : ReactiveContentPage<DeviceSettingsViewModel>
    {
        public DeviceSettingsPage()
        {
            InitializeComponent();
            // On iOS, keeps the page content inside the safe area, away from the notch and home
            // indicator.
            On<iOS>().SetUseSafeArea(true);
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.Title, x => x.Title).DisposeWith(disposable);

                // Use ViewModel observable collection to control a ListView
                this.OneWayBind(ViewModel, x => x.GroupedDeviceProperties, x => x.settingsListView.ItemsSource).DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.IsNextButtonVisible, x => x.ConfirmButton.IsVisible).DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.ProgressBarIsVisible, x => x.ProgressBar.IsVisible).DisposeWith(disposable);
                // The label reads the same flag as the progress bar, so both appear and disappear
                // together.
                this.OneWayBind(ViewModel, x => x.ProgressBarIsVisible, x => x.ProgressBarLabel.IsVisible).DisposeWith(disposable);

                // The tapped item is cast with "as", so an item that is not a DeviceSpecification
                // reaches the command as null.
                settingsListView.Events().ItemTapped.Select(x => x.Item as DeviceSpecification).InvokeCommand(ViewModel.ListViewItemSelectedCommand).DisposeWith(disposable);                
            });
        }
    }
}
