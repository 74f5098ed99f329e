/*
 * Wires the page to its view model while the page is active: it binds the title, device list and
 * two commands, and sends list taps to the view model's selection command. Subscriptions added to
 * the activation disposables end when the page deactivates.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayConnectedDevicesPage : ReactiveContentPage<GatewayConnectedDevicesViewModel>
    {
        private IDisposable _listViewItemTapped;

        public GatewayConnectedDevicesPage()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Bind is two-way, so a title set on the page also flows back to the view model.
                this.Bind(ViewModel, vm => vm.Title, v => v.Title);
                this.OneWayBind(ViewModel, vm => vm.DeviceList, v => v.ListView.ItemsSource);

                this.BindCommand(ViewModel, vm => vm.NavigateToSettingsCommand, v => v.NavigateToSettingsToolbarItem);
                this.BindCommand(ViewModel, vm => vm.AddGatewayDeviceCommand, v => v.AddGatewayDeviceButton);

                // The as-cast gives null for any tapped item that is not a ListItemWithIcon, so
                // the command then receives null.
                _listViewItemTapped =
                    Observable.Select(ListView.Events().ItemTapped, args =>
                            args.Item as ListItemWithIcon)
                        .InvokeCommand(ViewModel.ListItemSelectedCommand)
                        .DisposeWith(disposables);

                Disposable.Create(() => { _listViewItemTapped.Dispose(); });
            });
        }
    }
}
