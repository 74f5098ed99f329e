using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    /// <summary>
    /// The "About" popup of the side menu: the app's version and build, closed with OK or back.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPopupPage : PopupPage
    {
        private readonly AboutPopupViewModel _viewModel = new AboutPopupViewModel(null, null, null);

        public AboutPopupPage()
        {
            InitializeComponent();
            BindingContext = _viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            _ = _viewModel.OnBackButtonPressedAsync();
            return true;
        }
    }
}
