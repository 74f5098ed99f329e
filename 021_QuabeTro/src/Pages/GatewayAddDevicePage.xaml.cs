/*
 * While the page is active, it shows the view model's title and device list, and turns each tapped
 * list row into a run of the view model's selection command; the bindings and the tap subscription
 * are tied to the activation's disposables.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.Models;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayAddDevicePage : ReactiveContentPage<GatewayAddDeviceViewModel>
    {
        IDisposable _listViewItemTapped;

        public GatewayAddDevicePage()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                // Two-way binding, so a change to the page title is written back to the view
                // model's title.
                this.Bind(ViewModel, vm => vm.Title,
                          v => v.Title);

                this.OneWayBind(ViewModel, vm => vm.AddDeviceData,
                              v => v.ListView.ItemsSource);


                // The cast uses `as`, so a tapped item that is not a ListItemWithIcon reaches the
                // command as null.
                _listViewItemTapped = ListView.Events().ItemTapped
                      .Select(args => args.Item as ListItemWithIcon)
                      .InvokeCommand(ViewModel.ListItemSelectedCommand)
                      .DisposeWith(disposables);

                Disposable.Create(() =>
                {
                    _listViewItemTapped.Dispose();
                });
            });
        }
    }
}
