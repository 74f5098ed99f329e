/*
 * Code-behind for the CommandsViewModel page: it builds its XAML, applies the iOS safe area, and
 * binds the title while the page is active.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    public partial class CommandsPage : ReactiveUI.XamForms.ReactiveContentPage<CommandsViewModel>
    {
        public CommandsPage()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.WhenActivated(disposables =>
            {
                // The binding is disposed on deactivation, so repeated activations never stack
                // duplicate bindings.
                this.Bind(ViewModel, vm => vm.Title, v => v.Title)
                    .DisposeWith(disposables);
            });
        }
    }
}
