/*
 * Popup page in which a checkbox controls access to the data protection button. IsCheckedChanged
 * shows the enabled button when the box is ticked and shows DataProtectionButtonDisabled when it
 * is cleared. The view model is set after InitializeComponent, and the back button is handled so
 * it does not close the popup.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataProtectionPopupPage : PopupPage
    {
        public DataProtectionPopupPage()
        {
            InitializeComponent();
            BindingContext = new DataProtectionPopupViewModel(null, null, null);
        }

        /// <summary>
        /// These lifecycle and animation overrides only forward to the base class, so the popup
        /// keeps its default behavior.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin() => base.OnAppearingAnimationBegin();

        protected override void OnAppearingAnimationEnd() => base.OnAppearingAnimationEnd();

        protected override void OnDisappearingAnimationBegin() => base.OnDisappearingAnimationBegin();

        protected override void OnDisappearingAnimationEnd() => base.OnDisappearingAnimationEnd();

        protected override System.Threading.Tasks.Task OnAppearingAnimationBeginAsync() => base.OnAppearingAnimationBeginAsync();

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync() => base.OnAppearingAnimationEndAsync();

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync() => base.OnDisappearingAnimationBeginAsync();

        protected override System.Threading.Tasks.Task OnDisappearingAnimationEndAsync() => base.OnDisappearingAnimationEndAsync();
        /// <summary>
        /// Returning true marks the back press as handled, so it never dismisses this popup.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
        protected override bool OnBackgroundClicked() => base.OnBackgroundClicked();


        private void IsCheckedChanged(object sender, System.EventArgs e)
        {
            // The cast assumes the sender is an InputKit CheckBox; any other sender throws
            // InvalidCastException.
            if(((Plugin.InputKit.Shared.Controls.CheckBox)sender).IsChecked)
            {
                this.DataProtectionButton.IsEnabled = true;
                this.DataProtectionButton.IsVisible = true;
                this.DataProtectionButtonDisabled.IsVisible = false;
            }
            else
            {
                // After either branch, exactly one of the two buttons is visible, and the hidden
                // real button is also disabled.
                this.DataProtectionButton.IsEnabled = false;

                this.DataProtectionButton.IsVisible = false;
                this.DataProtectionButtonDisabled.IsVisible = true;
            }
        }
    }
}
