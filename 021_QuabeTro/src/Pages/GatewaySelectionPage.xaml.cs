/*
 * Popup page that passes each edit of its search bar text to the view model's Search command while
 * the page is active.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using ReactiveUI;
using QuabeTro.ViewModels;
using QuabeTro.ViewModels.Base;
using DranoDor.Communication;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySelectionPage : PopupPageBase<GatewaySelectionViewModel>
    {
        public GatewaySelectionPage()
        {
            InitializeComponent();
            ViewModel = new GatewaySelectionViewModel(null, null, null);
            this.WhenActivated(disposables =>
            {
               // Each new text value becomes the command parameter; InvokeCommand skips values
               // that arrive while Search cannot execute, and DisposeWith ends the subscription
               // when the page deactivates.
               GatewaySearchBar
                .Events()
                .TextChanged
                .Select(X => X.NewTextValue)
                .InvokeCommand(this, x => x.ViewModel.Search)
                .DisposeWith(disposables);
            });
        }
    }
}
