/*
 * Page for the terms-of-use view model. It lays out inside the iOS safe area and handles the
 * hardware back button itself by calling the app router's NavigateBack command.
 */
using System.Reactive.Linq;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using ReactiveUI;
using ReactiveUI.XamForms;

using Splat;

using QuabeTro.Controls;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class TermsOfUsePage : ReactiveContentPage<TermsOfUseViewModel>
    {
        public TermsOfUsePage ()
        {
            InitializeComponent ();
            // Keeps content clear of iOS screen insets; other platforms ignore this setting.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override bool OnBackButtonPressed ()
        {
            if (ViewModel != null)
            {
                Locator.Current.GetService<IScreen> ().Router.NavigateBack.Execute ()
                                                                           .ObserveOn (RxApp.MainThreadScheduler);
            }

            // True marks the press handled, so Xamarin.Forms skips its default pop, even when
            // ViewModel is null.
            return true;
        }      
    }
}
