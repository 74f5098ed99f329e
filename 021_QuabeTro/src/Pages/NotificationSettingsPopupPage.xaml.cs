/*
 * Shows a popup page that builds its own view model when constructed and hands hardware
 * back-button presses to that view model.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;

using QuabeTro.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuabeTro.Pages
{
    /// <summary>
    ///  Popup page to setup connection to an Azure notification hub for the device. 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPopupPage : PopupPage
    {
        public NotificationSettingsPopupPage()
        {
            InitializeComponent();

            // All three view model constructor arguments are passed as null here.
            BindingContext = new NotificationSettingsPopupViewModel(null, null, null);
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model's back handling runs on a thread-pool task that is not awaited, so
            // this override returns at once; returning true marks the press as handled, so the
            // page is not closed by the default back behavior.
            Task.Run(async () => await (BindingContext as NotificationSettingsPopupViewModel).OnBackButtonPressedAsync());

            return true;
        }
    }
}
