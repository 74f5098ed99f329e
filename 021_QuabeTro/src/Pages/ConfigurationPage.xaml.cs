/*
 * Code-behind for the ConfigurationViewModel page, with the same setup: XAML, iOS safe area and a
 * title binding scoped to activation.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    public partial class ConfigurationPage : ReactiveUI.XamForms.ReactiveContentPage<ConfigurationViewModel>
    {
        public ConfigurationPage()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            this.WhenActivated(disposables =>
            {
                // The binding is two-way, so a Title change on either side updates the other until
                // the page deactivates.
                this.Bind(ViewModel, vm => vm.Title, v => v.Title)
                    .DisposeWith(disposables);
            });
        }
    }
}
