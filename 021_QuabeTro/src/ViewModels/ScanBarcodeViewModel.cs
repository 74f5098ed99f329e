/*
 * Takes a serial number from a camera scan or from manual entry. Once the number has the form
 * eight digits, slash, three digits, it is written onto the held BelteMex and the app navigates to
 * PIN verification. ValidSerialNumber is derived reactively from BarcodeEntryText after
 * activation, so every path sets that text and then reads the flag. ShouldScan gates scan results:
 * it is cleared when a result is taken and set again on an invalid number, on activation and on
 * appearing. Button states are tracked by comparing their text with localized resources.
 */
using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Rg.Plugins.Popup.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuabeTro.Helper;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using ZXing;

namespace QuabeTro.ViewModels
{
    public partial class ScanBarcodeViewModel : BaseViewModel
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private BelteMex _currentBelteMex = null;

        private bool _authenticationCanceled;
        /// <summary>
        /// Created in WhenActivated; until then it is null and ValidSerialNumber reads false.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _validSerialNumber;

        [Reactive]
        public partial string ScanButtonText { get; set; }
        [Reactive]
        public partial Color ScanButtonColor { get; set; }
        [Reactive]
        public partial bool BarcodeEntryIsVisible { get; set; }
        [Reactive]
        public partial string BarcodeEntryText { get; set; }
        [Reactive]
        public partial bool IsAnalyzing { get; set; }
        [Reactive]
        public partial bool IsScanning { get; set; }
        [Reactive]
        public partial bool IsVisible { get; set; }
        [Reactive]
        public partial bool ShouldScan { get; private set; }
        [Reactive]
        public partial bool IsEnabled { get; set; }
        [Reactive]
        public partial Result ScanResult { get; set; }
        [Reactive]
        public partial View ScanView { get; set; }

        public bool EntryFocused { get; set; }

        public bool ValidSerialNumber => this._validSerialNumber?.Value ?? false;

        [Reactive]
        public partial ZXing.Mobile.MobileBarcodeScanningOptions ScannerOptions { get; set; }

        public ICommand ScanResultReceived_Command => new Command(async () => await this.ZXingScannerView_OnScanResultAsync());

        public ICommand StartScanning_ClickedCommand { get; set; }
        public ICommand ManualInput_ClickedCommand { get; set; }
        public ICommand BarcodeEntry_CompletedCommand { get; set; }
        public ICommand BarcodeEntry_TextChangedCommand { get; set; }


        /// <summary>
        /// Accepts exactly twelve characters that split at '/' into eight digits and three digits,
        /// such as "12345678/901". "1234/5678/90" also has twelve characters but fails because its
        /// first part is "1234". Null returns false.
        /// </summary>
        private bool isValidSerialNumber(string serialNumber)
        {
            if (serialNumber != null && serialNumber.Length == 12 && serialNumber.Contains('/'))
            {
                string[] parts = serialNumber.Split('/');
                string firstPart = parts[0];
                string secondPart = parts[1];

                if (firstPart.Length == 8 && secondPart.Length == 3 &&
                    firstPart.ToCharArray().All(char.IsDigit) &&
                    secondPart.ToCharArray().All(char.IsDigit))
                {
                    return true;
                }
            }
            return false;
        }

        public override async Task InitializeAsync(object navigationData)
        {

            // Null navigation data keeps the BelteMex from the constructor. An argument that is
            // not a BelteMex sets the field to null through as.
            if (navigationData != null)
            {
                this._currentBelteMex = navigationData as BelteMex;
            }

            EntryFocused = true;

            await base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// Re-arms scanning only if the scanner was left visible, so a stopped scanner stays off.
        /// </summary>
        internal void OnAppearing()
        {
            if (IsVisible)
            {
                ShouldScan = true;
            }
        }

        /// <summary>
        /// With no resolutions reported, it falls back to 800 by 600. On iOS it takes the last
        /// entry in the list; on other platforms it takes the first.
        /// </summary>
        ZXing.Mobile.CameraResolution HandleCameraResolutionSelectorDelegate(List<ZXing.Mobile.CameraResolution> availableResolutions)
        {
            if (availableResolutions == null || availableResolutions.Count < 1)
            {
                return new ZXing.Mobile.CameraResolution() { Width = 800, Height = 600 };
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                return availableResolutions[availableResolutions.Count - 1];
            }
            return availableResolutions[0];
        }


        internal async Task ZXingScannerView_OnScanResultAsync()
        {
            // ShouldScan is cleared before awaiting verification, so further results are ignored
            // until verifyBarcodeAsync re-arms scanning on an invalid number.
            if (ShouldScan)
            {
                ShouldScan = false;
                await this.verifyBarcodeAsync(ScanResult.Text);
            }
        }

        /// <summary>
        /// The button text picks the branch. On the Scan text it requests camera permission and, if
        /// granted, relabels the button Stop and shows the scanner. On the Stop text it hides the
        /// scanner and restores the theme-dependent color. ShouldScan becomes true first in either
        /// case.
        /// </summary>
        public async void startScanning_Clicked()
        {
            ShouldScan = true;
            OSAppTheme osTheme = GlobalSettings.Instance.CurrentTheme;

            if (ScanButtonText.Equals(AppResources.Scan))
            {
                if (await PermissionHelper.getCameraPermissionAsync())
                {
                    ScanButtonColor = (Color)Application.Current.Resources["ZAgrayDark"];
                    ScanButtonText = AppResources.Stop;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.IsEnabled = true;
                        this.IsVisible = true;
                        this.IsAnalyzing = true;
                        this.IsScanning = true;
                    });
                }
            }
            else if (ScanButtonText.Equals(AppResources.Stop))
            {
                string defaultColorKey = "ZAblue";
                if (osTheme == OSAppTheme.Dark)
                {
                    defaultColorKey = "WhiteColor";
                }

                IsVisible = false;
                IsAnalyzing = false;
                ScanButtonColor = (Color)Application.Current.Resources[defaultColorKey];
                ScanButtonText = AppResources.Scan;
            }
        }

        /// <summary>
        /// Two-step button: the first press reveals the entry and relabels the button Next. The
        /// second press verifies the text and resets the button afterwards, whether or not the
        /// number was valid.
        /// </summary>
        public async Task manualInput_ClickedAsync(object sender)
        {
            Button button = sender as Button;

            if (button.Text.Equals(AppResources.ManualInput))
            {
                BarcodeEntryIsVisible = true;
                button.BackgroundColor = (Color)Application.Current.Resources["ZAgold"];
                button.Text = AppResources.Next;
            }

            else if (button.Text.Equals(AppResources.Next))
            {
                await this.verifyBarcodeAsync(BarcodeEntryText);

                button.BackgroundColor = (Color)Application.Current.Resources["ZAblue"];
                button.Text = AppResources.ManualInput;
            }
        }

        /// <summary>
        /// Anything other than digits and '/' reverts the text to its old value. When the text
        /// grows to eight or more characters with no slash, one is inserted at index 8. Typing the
        /// eighth digit of "12345678" gives "12345678/", and pasting "123456789" gives
        /// "12345678/9". Deleting never adds a slash.
        /// </summary>
        private void barcodeEntry_TextChanged(object sender)
        {
            TextChangedEventArgs textChangedArgs = sender as TextChangedEventArgs;

            string newText = textChangedArgs.NewTextValue;
            string formattedSerialText = newText;

            if (!newText.Replace("/", "").ToCharArray().All(x => char.IsDigit(x)))
            {
                BarcodeEntryText = textChangedArgs.OldTextValue;
                return;
            }

            if (newText.Length >= 8 && textChangedArgs.NewTextValue.Length > (textChangedArgs.OldTextValue?.Length ?? 0) && !newText.Contains('/'))
            {
                formattedSerialText = formattedSerialText.Insert(8, "/");
            }

            BarcodeEntryText = formattedSerialText;
        }

        private async Task barcodeEntry_CompletedAsync(object sender)
        {
            // The command parameter may be the text itself or the Entry; when it is not a string,
            // the Entry's Text is used.
            string serialNumber = sender as string;

            if (serialNumber == null)
            {
                serialNumber = (sender as Entry).Text;
            }

            BarcodeEntryText = serialNumber;
            await this.verifyBarcodeAsync(serialNumber);
            this.Log().Debug("Barcode Entry Completed... verifyBarcode...");
        }


        /// <summary>
        /// A null or empty barcode keeps the current BarcodeEntryText, so validation runs on
        /// whatever was already entered.
        /// </summary>
        private async Task verifyBarcodeAsync(string barcode)
        {

            if (!string.IsNullOrEmpty(barcode))
            {
                BarcodeEntryText = barcode;
            }
            
            if (ValidSerialNumber)
            {
                // This requires a BelteMex to have been passed as navigation data; otherwise
                // _currentBelteMex is null here.
                this._currentBelteMex.SerialNumber = BarcodeEntryText;

                // toggle the initial values for each pass
                this._authenticationCanceled = false;

                var verifyPinVM = new VerifyPinViewModel(this._currentBelteMex);

                // Navigation is started on the main thread and not awaited, so this method returns
                // before the PIN page is shown.
                Device.BeginInvokeOnMainThread(() =>
                {
                        HostScreen.Router.Navigate.Execute(verifyPinVM).Subscribe();
                });
            }
            else
            {
                // Re-arms scanning so the next scan result is accepted after the alert.
                this.ShouldScan = true;

                await UserDialogs.Instance.AlertAsync(AppResources.InvalidSerialNumberText, AppResources.InvalidSerialNumberTitle);
            }

        }
        
        
        /// <summary>
        /// Stops accepting scan results while hidden. The BelteMex is dropped only when
        /// _authenticationCanceled is set.
        /// </summary>
        internal void OnDisappearing()
        {
            ShouldScan = false;
            if (_authenticationCanceled)
            {
                _currentBelteMex = null;
            }
        }

        public ScanBarcodeViewModel(IBelteMex belteMex = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base(AppResources.Scan, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            this._currentBelteMex = belteMex as BelteMex;
            this.StartScanning_ClickedCommand = new Command(() => startScanning_Clicked());
            this.ManualInput_ClickedCommand = new Command(async (object sender) => await manualInput_ClickedAsync(sender));
            this.BarcodeEntry_CompletedCommand = new Command(async (object sender) => await barcodeEntry_CompletedAsync(sender));
            this.BarcodeEntry_TextChangedCommand = new Command((sender) => barcodeEntry_TextChanged(sender));

            // Runs on each activation: it re-arms scanning and rebuilds the ValidSerialNumber
            // helper from BarcodeEntryText.
            this.WhenActivated((CompositeDisposable disposable) =>
            {
                ShouldScan = true;

                this.WhenAnyValue(x => x.BarcodeEntryText, serialNumber =>
                    isValidSerialNumber(serialNumber))
                        .ToProperty(this, v => v.ValidSerialNumber, out _validSerialNumber);
            });
        }
    }
}
