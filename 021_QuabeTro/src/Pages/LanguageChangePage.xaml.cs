using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    /// <summary>
    /// The language list of the settings; choosing an entry sets the language through the view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguageChangePage : ReactiveContentPage<LanguageChangeViewModel>
    {
        public LanguageChangePage()
        {
            InitializeComponent();
            // Activates the view model with the page: it preselects the stored language, then takes the user's pick.
            this.WhenActivated(disposables => { });
        }
    }
}
