/*
 * A ReactiveUI page that, once activated, ties its title, value entry and the visibility of the
 * enum list, visibility list, entry area and submenu tile to a ParameterChangeViewModel. Both the
 * OK button and the entry's Completed event run the same view-model command.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages
{
    using Microsoft.AppCenter.Crashes;
    using ReactiveUI;
    using ReactiveUI.XamForms;
    using Splat;
    using NLog;
    using QuabeTro.Controls;
    using QuabeTro.ViewModels;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterChangePage : ReactiveContentPage<ParameterChangeViewModel>
    {
        private ParameterChangeViewModel _parameterChangePageVM;
        public ParameterChangePage()
        {
            this.InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.Bind(ViewModel, vm => vm.Title, v => v.Title);

                // Two-way binding: typing updates ParameterValueEntryText, and view-model changes
                // refill the entry.
                this.Bind(ViewModel, vm => vm.ParameterValueEntryText, v => v.parameterValueEntry.Text);
                this.BindCommand(ViewModel, vm => vm.parameterValueEntry_CompletedCommand, v => v.OkButton);

                this.OneWayBind(ViewModel, vm => vm.ExplSubmenuToSpecialTileIsVisible, v => v.ExplSubmenuToSpecialTile.IsVisible);

                // One-way bindings, because the view only shows these flags and never writes them
                // back.
                this.OneWayBind(ViewModel, vm => vm.ParameterEnumListIsVisible, v => v.parameterEnumListView.IsVisible);
                this.OneWayBind(ViewModel, vm => vm.ParameterValueEntryIsVisible, v => v.ParameterValueEntryStackLayout.IsVisible);
                this.OneWayBind(ViewModel, vm => vm.ParameterVisibilityListIsVisible, v => v.parameterVisibilityListView.IsVisible);

                // Pressing return in the entry runs the same command as OK, and adding the
                // subscription to disposables ends it when the page deactivates.
                disposables.Add(parameterValueEntry.Events()
                    .Completed.InvokeCommand(ViewModel.parameterValueEntry_CompletedCommand));
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

    }
}
