/*
 * Shows the About screen as a ReactiveUI page whose XAML bindings read from a view model the page
 * creates itself.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ReactiveContentPage<AboutViewModel>
    {
        private AboutViewModel aboutPageVM;
        public AboutPage()
        {
            aboutPageVM = new AboutViewModel(null, null, null);
            // Set before InitializeComponent, so bindings built from the XAML resolve against this
            // view model.
            BindingContext = aboutPageVM;
            InitializeComponent();
        }
    }
}
