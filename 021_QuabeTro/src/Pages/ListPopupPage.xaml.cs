/*
 * Shows a popup page whose XAML bindings resolve against a list view model created in its
 * constructor.
 */
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using QuabeTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages
{
      [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListPopupPage : PopupPage
    {
        ListPopupViewModel popupVM;
        public ListPopupPage()
        {
            InitializeComponent();
            popupVM = new ListPopupViewModel(null, null, null);
            // Setting this after InitializeComponent lets the XAML bindings resolve against this
            // view model.
            this.BindingContext = popupVM;
        }
    }
}
