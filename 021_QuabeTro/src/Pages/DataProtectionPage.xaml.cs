/*
 * Xamarin.Forms page bound to DataProtectionViewModel through ReactiveUI; its constructor loads
 * the compiled XAML and sets a back-button title.
 */
using System.Runtime.CompilerServices;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;
using Connectivity = Xamarin.Essentials.Connectivity;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataProtectionPage : ReactiveContentPage<DataProtectionViewModel>
    {
        public DataProtectionPage()
        {
            InitializeComponent();
            // When hosted in a NavigationPage, pages pushed above this one show this text on their
            // back button.
            NavigationPage.SetBackButtonTitle(this, "Test");
        }
    }
}
