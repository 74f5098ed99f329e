/*
 * Settings page that, while active, shows the view model's title and item list and sends each
 * tapped item, cast to ListItemWithIcon, to the view model's selection command. The activation
 * scope disposes these subscriptions on deactivation; back presses go to the view model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppSettingsPage : ReactiveContentPage<AppSettingsViewModel>
    {
        private IDisposable _listViewItemTapped;

        public AppSettingsPage()
        {
            this.InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // An empty title leaves only the arrow on the back button of pages pushed above this
            // one.
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);

            this.WhenActivated(disposables =>
            {
                // view model and bindings
                this.Bind(ViewModel, vm => vm.Title, v => v.Title).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.InfoCollection, v => v.ListView.ItemsSource).DisposeWith(disposables);
                // A tapped item of another type becomes null and is still passed to the command.
                this._listViewItemTapped = ListView.Events().ItemTapped
                    .Select(args => args.Item as Models.ListItemWithIcon)
                    .InvokeCommand(ViewModel.ListItemSelectedCommand)
                    .DisposeWith(disposables);


                Disposable.Create(() =>
                {
                    this._listViewItemTapped.Dispose();
                }).DisposeWith(disposables);

            });
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel?.OnBackButtonPressedAsync();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself; the view model call above is not awaited.
            return true;
        }


    }
}
