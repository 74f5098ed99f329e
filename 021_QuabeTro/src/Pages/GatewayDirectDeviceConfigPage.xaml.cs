/*
 * Ties the page to its view model while the page is active: the title binds both ways, the device
 * list feeds the list view, the add button runs a command, and tapped items go to a selection
 * command. Everything is registered inside WhenActivated, so all of it is disposed when the page
 * deactivates.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayDirectDeviceConfigPage :
        ReactiveContentPage<GatewayDirectDeviceConfigViewModel>
    {
        IDisposable _listViewItemTapped;

        public GatewayDirectDeviceConfigPage()
        {

            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel, vm => vm.Title, v => v.Title);
                this.OneWayBind(ViewModel, vm => vm.DeviceList, v => v.ListView.ItemsSource);
                this.BindCommand(ViewModel, vm => vm.AddGatewayDeviceCommand, v => v.AddGatewayDeviceButton);

                // The `as` cast sends null to the command for any tapped item that is not a
                // ListItemWithIcon.
                _listViewItemTapped = ListView.Events().ItemTapped
                    .Select(args => args.Item as ListItemWithIcon)
                    .InvokeCommand(ViewModel.ListItemSelectedCommand)
                    .DisposeWith(disposables);
            });

        }
    }
}
