/*
 * A view model for a PIN entry page that sends a four-digit-range PIN to the device service and
 * reports whether the device's access level changed. The constructor reads the access level and
 * device from the injected service, and InitializeAsync then swaps in the service passed as
 * navigation data and queries the level again. Completing the entry validates the PIN, asks for
 * confirmation, sends it, waits, re-reads the level and navigates back. When the level changed, it
 * also resets the parameter navigation state held on App.
 */
using ReactiveUI.SourceGenerators;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using QuabeTro.Converters;
using QuabeTro.Models;
using QuabeTro.Services;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using NLog;
using ReactiveUI;
using Splat;
using DranoDor.LorneNix;
using DranoDor.DeviceMenu.Models;
using System.Collections.ObjectModel;
using ReactiveUI.XamForms;
using System.Reactive.Disposables;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Diagnostics;

namespace QuabeTro.ViewModels
{
    public partial class PINentryViewModel : BaseViewModel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private IDeviceService _deviceService;

        [Reactive] public partial bool EntryFocused { get; set; }
        [Reactive] public partial string AccessLevel { get; set; }
        [Reactive] public partial string Pin { get; set; }
        [Reactive] public partial BelteMex CurrentDevice { get; private set; }

        /// <summary>
        /// Each read of this property builds a new Command wrapping the handler.
        /// </summary>
        public Command pinEntry_CompletedCommand => new Command(sender => pinEntry_Completed(sender));
        public Command pinEntry_TextChangedCommand => new Command(sender => pinEntry_TextChanged(sender));

        public PINentryViewModel(IDeviceService deviceService = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base(QuabeTro.LanguageResources.AppResources.PINentry, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _deviceService = deviceService;
            // AccessLevel is kept as text, so later comparisons parse it back to a number.
            AccessLevel = _deviceService.GetDevice().AccessLevel.ToString();
            CurrentDevice = _deviceService.GetDevice() as BelteMex;

            this.WhenActivated((CompositeDisposable disposable) =>
            {
                EntryFocused = true;
            });
        }

        public async override Task InitializeAsync(object navigationData)
        {
            // From here on the service comes from the navigation data, while CurrentDevice still
            // refers to the device read in the constructor.
            _deviceService = navigationData as IDeviceService;
            await getAccessLevelAsync();
            EntryFocused = true;
            await base.InitializeAsync(navigationData);
        }

        private async Task getAccessLevelAsync()
        {
            var response = await _deviceService.GetAccessLevelAsync();
            // A response of 0 counts as no usable answer and falls back to the device's input
            // registers.
            if (response != 0)
                AccessLevel = response.ToString();
            else
            {
                // Index 49 is the 50th register, so a count of at least 50 guarantees it exists.
                if (CurrentDevice.DataStore.InputRegisters.Count >= 50)
                    AccessLevel = CurrentDevice.DataStore.InputRegisters[49].ToString();
                else
                    AccessLevel = QuabeTro.LanguageResources.AppResources.ErrorGetCurrentAccessLevel;
            }
        }

        protected bool isValidPIN(string pin)
        {
            UInt16 result;
            // TryParse already rejects negative and above-65535 text, so only the upper bound
            // narrows the range: "12345" parses but is rejected, while "0042" passes.
            if (UInt16.TryParse(pin, out result))
            {
                if ((result >= 0) && (result <= 9999))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        private async void pinEntry_Completed(object sender)
        {
            this.Log().Debug("Test");
            if (isValidPIN(Pin))
            {
                QuabeTro.Converters.GuidToStringConverter guidConv = new QuabeTro.Converters.GuidToStringConverter();
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(QuabeTro.LanguageResources.AppResources.ConfirmPINentryQuestion))
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(QuabeTro.LanguageResources.AppResources.ChangingParameter, Acr.UserDialogs.MaskType.Black);
                    // The PIN passed validation above, so this Parse cannot fail.
                    if (await _deviceService.PINcodeInput(UInt16.Parse(Pin)))
                    {
                        // The access level is read back only after a fixed 2750 ms wait.
                        await Task.Delay(2750);
                        UInt16? response = await _deviceService.GetAccessLevelAsync();
                        // This counts as a change when the stored level is not numeric (such as
                        // the error text) or differs from the reply. For example, stored "1" and
                        // reply 2 lead into this branch.
                        if ((response != null) && (!UInt16.TryParse(AccessLevel, out UInt16 currentLevel) || (response != currentLevel)))
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Toast(QuabeTro.LanguageResources.AppResources.AccessLevelChanged);
                            AccessLevel = response.ToString();
                            // The new level is also written onto the service's device object, so
                            // later GetDevice() callers see it.
                            _deviceService.GetDevice().AccessLevel = (UInt16)response;
                            // Resetting the segment and the menu collection makes parameter
                            // navigation start over under the new access level.
                            App.currentParameterSegment = 0;
                            App.currentParameterTabNavigationDeviceMenus = new ObservableCollection<DeviceMenuItem>();
                            await Task.Delay(2750);
                            // The loading mask stays up until navigation back has run.
                            await HostScreen.Router.NavigateBack.Execute().ObserveOn(MainThreadScheduler);
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Toast(QuabeTro.LanguageResources.AppResources.PINcodeTransmitted);
                            await HostScreen.Router.NavigateBack.Execute().ObserveOn(MainThreadScheduler);
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        // When the device rejects the PIN, the page stays open and the user can
                        // try again.
                        Acr.UserDialogs.UserDialogs.Instance.Toast(QuabeTro.LanguageResources.AppResources.PINnotValid);
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    }
                }
            }
        }

        private void pinEntry_TextChanged(object sender)
        {
            this.Log().Debug("Test");
        }
    }
}
