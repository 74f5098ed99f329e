/*
 * Backs a popup whose OK command records an "Initialized" entry in the app's persistent properties
 * and then closes the topmost popup.
 */
using System;
using System.Reactive.Concurrency;
using System.Windows.Input;

using Rg.Plugins.Popup.Services;

using ReactiveUI;

using Xamarin.Forms;

namespace QuabeTro.ViewModels
{
    public class DataProtectionPopupViewModel : BaseViewModel
    {
        public DataProtectionPopupViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base("About", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
        }

        /// <summary>
        /// The getter builds a new Command on every read, so bindings each get a fresh instance.
        /// </summary>
        public ICommand OkButton_ClickedCommand => new Command(async () => await OkButton_ClickedAsync());

        async System.Threading.Tasks.Task OkButton_ClickedAsync()
        {
            // The value is stored as the string "true", not a bool, so any reader must compare
            // strings.
            App.Current.Properties["Initialized"] = "true";
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
