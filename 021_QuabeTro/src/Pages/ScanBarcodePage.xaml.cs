using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    /// <summary>
    /// Reads a device's serial number from its barcode, or by hand, before the PIN is asked for.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanBarcodePage : ReactiveContentPage<ScanBarcodeViewModel>
    {
        public ScanBarcodePage()
        {
            InitializeComponent();
            // The view model's activation (its serial number check) follows the page's.
            this.WhenActivated(disposables => { });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel?.OnDisappearing();
            base.OnDisappearing();
        }
    }
}
