/*
 * Popup page that creates its own view model and hands hardware back presses to that view model's
 * async back handler.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseConnectionTypePopupPage : Rg.Plugins.Popup.Pages.PopupPage {
        public ChooseConnectionTypePopupPage() {
            InitializeComponent();

            this.BindingContext = new ChooseConnectionTypeViewModel();
        }

        protected override bool OnBackButtonPressed() {
            // Runs the handler on the thread pool without awaiting it.
            _ = Task.Run(async () => {
                await (this.BindingContext as ChooseConnectionTypeViewModel).onBackButtonPressedAsync();
            });

            // Returning true marks the press as handled, so the default back navigation does not
            // run.
            return true;
        }
    }
}
