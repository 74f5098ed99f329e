using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.SecureStorage;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services.Database;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// PIN entry for a device that is being added: the device must accept the PIN, which is then
    /// kept in secure storage under the device's ID, and the device is stored for the current
    /// user. Pin, EntryFocused and the PIN rule come from PINentryViewModel.
    /// </summary>
    public partial class VerifyPinViewModel : PINentryViewModel
    {
        private readonly IBelteMex _device;

        [Reactive]
        public partial bool ValidPin { get; private set; }

        public bool IsEncryptionSwitchVisible { get; }

        public ReactiveCommand<Unit, Unit> pinEntryCompletedCommand { get; }

        public ReactiveCommand<object, Unit> EncryptionSwitchToggledCommand { get; }

        public VerifyPinViewModel(IBelteMex device, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(device.getDeviceService(), mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _device = device;
            Title = device.Title;
            // Starts true so the empty PIN shown at first raises no error; Skip(1) keeps that
            // initial value from being checked.
            ValidPin = true;
            // ValidPin follows every later change of Pin.
            this.WhenAnyValue(x => x.Pin).Skip(1).Subscribe(pin => ValidPin = isValidPIN(pin));
            pinEntryCompletedCommand = ReactiveCommand.CreateFromTask(verifyPinAsync);
            EncryptionSwitchToggledCommand = ReactiveCommand.Create<object>(_ =>
            {
                // Only a BelteMex has the Encryption flag; for other devices the toggle does
                // nothing.
                if (_device is BelteMex belteMex)
                {
                    belteMex.Encryption = !belteMex.Encryption;
                }
            });
        }

        private async Task verifyPinAsync()
        {
            // Checked again here, because the command can run whatever ValidPin currently shows.
            if (!isValidPIN(Pin))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.InvalidPINMessage);
                return;
            }
            var deviceService = _device.getDeviceService();
            UserDialogs.Instance.ShowLoading();
            // Connects only when not already connected; every early return below hides the loading
            // dialog first.
            if (!await deviceService.IsConnected() && !await deviceService.ConnectAsync())
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.CouldNotConnect);
                return;
            }
            if (!await deviceService.AuthenticateDevice(Pin))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.PINnotValid);
                return;
            }
            // Stored only after the device has accepted the PIN, under the device's ID.
            CrossSecureStorage.Current.SetValue(_device.ID.ToString(), Pin);
            // The service registered for LiteDBService<User> must be a UserLiteDBService, or the
            // cast throws.
            var userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
            userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, _device);
            // The connection opened for the check is closed before leaving.
            await deviceService.DisconnectDeviceAsync();
            UserDialogs.Instance.HideLoading();
            // Resets navigation, so going back cannot return to the PIN page.
            await HostScreen.Router.NavigateAndReset.Execute(new MyDevicesViewModel(_device)).ObserveOn(MainThreadScheduler);
        }

        /// <summary>
        /// Leaving without an accepted PIN closes the connection opened for it.
        /// </summary>
        public async Task onDisappearingAsync()
        {
            if (!_device.Authenticated && await _device.getDeviceService().IsConnected())
            {
                await _device.getDeviceService().DisconnectDeviceAsync();
            }
        }
    }
}
