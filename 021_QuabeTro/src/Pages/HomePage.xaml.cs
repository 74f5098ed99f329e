/*
 * Home screen page that binds its toolbar item, buttons and tap gestures to view-model commands
 * while the page is active, and shows or hides the gateway controls from one view-model flag. On
 * resize it records the screen width in App.ScreenWidth and collapses the device image row in
 * short landscape layouts. A back press asks for confirmation instead of leaving, and closes the
 * process on Yes.
 */
using NLog;
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Acr.UserDialogs;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using QuabeTro.LanguageResources;
using Device = Xamarin.Forms.Device;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public HomePage()
        {
            InitializeComponent();
            iOSPage.SetUseSafeArea(On<iOS>(), true);
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            // Bindings are made on activation and added to the disposables, so they are torn down
            // on deactivation and rebuilt on the next activation without stacking.
            this.WhenActivated(disposables =>
            {
                this.BindCommand(ViewModel, vm => vm.NavigateToProfileCommand, v => v.ProfileToolbarItem).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.AddDeviceButtonClickedCommand, v => v.AddDeviceButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.MyDevicesButtonClickedCommand, v => v.MyDevicesButton).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.QuabeTroAsGatewayConfigurationButtonClickedCommand, v => v.QuabeTroGatewayDeviceConfigButtonTapGestureRecognizer).DisposeWith(disposables);
                this.BindCommand(ViewModel, vm => vm.GatewayAlertButtonClickedCommand, v => v.GatewayAlertButtonTapGestureRecognizer).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.GatewayConfigButtonIsVisible, v => v.GatewayAlertButton.IsVisible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.GatewayConfigButtonIsVisible, v => v.QuabeTroGatewayDeviceConfigButton.IsVisible).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.GatewayConfigButtonIsVisible, v => v.GatewayAlertButton.IsVisible).DisposeWith(disposables);
            });

            // Runs on every Appearing, so each time the page shows it re-sends the orientation
            // message to any MessagingCenter subscriber.
            this.Events().Appearing
                .Do(args => MessagingCenter.Send(this, "allowLandScapePortrait"))
                .Subscribe();
        }

        #region -- Overrides --

        private double _width;
        private double _height;
        protected override void OnSizeAllocated(double width, double height)
        {
            // The old width is captured before the fields change, so the later width comparison
            // sees the previous layout.
            var previousWidth = _width;
            base.OnSizeAllocated(width, height);

            //Prevent iOS 13 double allocation of size
            if (Equals(_width, width) && Equals(_height, height))
                return;

            _width = width;
            _height = height;

            //Prevent iOS 13 orientation change on start
            if (Equals(previousWidth, -1))
                return;

            // Only a width change triggers relayout. For example, 800x400 collapses the image row
            // to 0.1 units because the page is landscape and under 500 high, while 400x800
            // restores it to 3 stars.
            if(!Equals(width, previousWidth))
            { 
                App.ScreenWidth = (int)_width;
                if (height < width && height < 500)
                {
                    deviceImageRow.Height = new GridLength(0.1, GridUnitType.Absolute);
                }
                else
                {
                    deviceImageRow.Height = new GridLength(3, GridUnitType.Star);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {

            // The dialog is awaited in a main-thread callback because the override must return
            // synchronously.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await UserDialogs.Instance.ConfirmAsync(AppResources.CloseApp, AppResources.Exit, AppResources.Yes, AppResources.No);
                if (result)
                {
                    Process.GetCurrentProcess().CloseMainWindow();
                    Process.GetCurrentProcess().Close();

                }
            });

            // Returning true consumes the back press, so the page stays unless the user confirms
            // exit.
            return true;
        }

        #endregion

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
        }
    }
}
