/*
 * Code-behind for a compiled XAML page whose ReactiveUI view model is typed as
 * ManualWebViewViewModel.
 */
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualWebViewPage : ReactiveContentPage<ManualWebViewViewModel>
    {
        public ManualWebViewPage()
        {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
