using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using QuabeTro.Languages;
using QuabeTro.ViewModels;
using QuabeTro.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Events;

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
            // All XAML bindings, including Languages, SelectedLanguageItem, Resources and
            // CloseCommand, resolve against this view model; they stay unresolved until it is set.
            this.BindingContext = popupVM;
        }
    }
}
