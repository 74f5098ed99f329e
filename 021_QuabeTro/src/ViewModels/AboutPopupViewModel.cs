/*
 * Backs the About popup. The OK command and the back-button handler both pop the topmost popup
 * from the Rg.Plugins.Popup stack, and a read-only property formats the app version for display.
 */
using ReactiveUI;
using Rg.Plugins.Popup.Services;
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeTro.Services;
using Splat;

namespace QuabeTro.ViewModels
{
    class AboutPopupViewModel : BaseViewModel
    {
        public AboutPopupViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) 
            : base("About", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

        }

        /// <summary>
        /// A new Command is created on each read of the property.
        /// </summary>
        public ICommand OkButton_ClickedCommand => new Command(async () => await OkButton_ClickedAsync());

        private async Task OkButton_ClickedAsync()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        public async Task OnBackButtonPressedAsync()
        {
            await PopupNavigation.Instance.PopAsync();
        }

        public String VersionAndBuildNumber
        {
            get
            {
                // Combines version and build, for example version 1.2 and build 45 give "1.2
                // (45)".
                return $"{AppInfo.VersionString} ({AppInfo.BuildString})";
            }
        }
    }
}
