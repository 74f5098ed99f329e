using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    /// <summary>
    /// Raises the device's access level: shows the current level and sends the PIN typed in.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINentryPage : ReactiveContentPage<PINentryViewModel>
    {
        public PINentryPage()
        {
            InitializeComponent();
        }
    }
}
