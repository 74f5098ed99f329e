/*
 * Connects this page to its view model while the page is active: the title is bound both ways, the
 * list shows the view model's data, and each tapped row is passed to the view model's command.
 * Every subscription is tied to the activation's disposables, so it ends when the page
 * deactivates.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.XamForms;
using QuabeTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GatewayBasicSettingsPage : ReactiveContentPage<GatewayBasicSettingsViewModel>
    {
        /// <summary>
        /// Holds the tap subscription, which is also disposed with the activation's disposables.
        /// </summary>
        IDisposable _listViewItemTapped;

		public GatewayBasicSettingsPage ()
		{
			InitializeComponent();

            // Runs on every activation, so the bindings are rebuilt each time the page reappears.
            this.WhenActivated(
                disposables =>
                {

                    this.Bind(ViewModel, vm => vm.Title, v => v.Title)
                        .DisposeWith(disposables);

                    this.OneWayBind(ViewModel, vm => vm.BasicConfigData, v => v.ListView.ItemsSource)
                        .DisposeWith(disposables);

                    _listViewItemTapped = ListView.Events().ItemTapped.Select(args =>
                    {
                        // A tapped item of any other type becomes null, and null is still sent to
                        // the command.
                        return args.Item as Models.ListItemWithIcon;
                    })
                        .InvokeCommand(ViewModel.ListItemSelectedCommand)
                        .DisposeWith(disposables);

                    Disposable.Create(
                    () =>
                    {
                        _listViewItemTapped.Dispose();
                    });
                });
		}
	}
}
