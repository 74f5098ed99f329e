/*
 * Backs a popup page whose OK command and back-button handler both close the topmost popup with
 * animation through the shared popup navigation. It also exposes the app's version and build as
 * one display string. The constructor passes the "Image" title and any supplied schedulers or host
 * screen to the base view model.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Input;

using ReactiveUI;

using Rg.Plugins.Popup.Services;

using Xamarin.Forms;

namespace QuabeTro.ViewModels
{
    internal class ImagePopupViewModel : BaseViewModel
    {
        public ImagePopupViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Image", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
        }
        public ICommand OkButton_ClickedCommand => new Command(async () => await OkButton_ClickedAsync());
        private async Task OkButton_ClickedAsync()
        {
            //close popup
             await  PopupNavigation.Instance.PopAsync(true);
        }
        public async Task OnBackButtonPressedAsync()
        {
            //close popup
            await  PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// For a version string of "1.0" and a build of "7", this yields "1.0 (7)".
        /// </summary>
        public string VersionAndBuildNumber => Xamarin.Essentials.AppInfo.VersionString + " (" + Xamarin.Essentials.AppInfo.BuildString + ")";
    }
}
