using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Security;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using QuabeTro.LanguageResources;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// Sign-in with user name and password on the IoT hub environment picked from the list.
    /// </summary>
    public partial class LoginViewModel : BaseViewModel
    {
        [Reactive]
        public partial string UserName { get; set; }

        [Reactive]
        public partial string Password { get; set; }

        [Reactive]
        public partial bool RemainLoggedIn { get; set; }

        [Reactive]
        public partial ObservableCollection<string> HubPickerItems { get; set; }

        /// <summary>
        /// The picked environment (bound to the picker's selected item).
        /// </summary>
        [Reactive]
        public partial object SelectedIndex { get; set; }

        public ReactiveCommand<Unit, Unit> Login { get; }

        public ReactiveCommand<EventArgs, Unit> SelectedIndexChangedCommand { get; }

        public LoginViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.Login, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = AppResources.Login;
            // The picker's entries. SelectedIndex holds the picked entry string itself, not its
            // position.
            HubPickerItems = new ObservableCollection<string> { "dev", "dev2", "test", "prod", "esdTest" };
            // Starts on the environment stored in GlobalSettings.
            SelectedIndex = GlobalSettings.Instance.IotHub;
            // Each change is saved straight to GlobalSettings; a selection that is not a string
            // stores null.
            SelectedIndexChangedCommand = ReactiveCommand.Create<EventArgs>(args => GlobalSettings.Instance.IotHub = SelectedIndex as string);
            Login = ReactiveCommand.CreateFromTask(loginAsync);
        }

        private async Task loginAsync()
        {
            // The password travels to the sign-in call as a SecureString; a null Password gives an
            // empty one.
            var password = new SecureString();
            foreach (var c in Password ?? "")
            {
                password.AppendChar(c);
            }
            if (await Locator.Current.GetService<IIdentityService>().SignInAsync(UserName, password))
            {
                UserDialogs.Instance.Toast(AppResources.SuccessfullySignedIn);
                // On success the page is left by going back to the one that opened it.
                await HostScreen.Router.NavigateBack.Execute().ObserveOn(MainThreadScheduler);
            }
            else
            {
                // A failed sign-in leaves the user on this page with the entries kept.
                await UserDialogs.Instance.AlertAsync(AppResources.LoginFailed);
            }
        }
    }
}
