/*
 * Builds and maintains a grid of device menu tiles for the view model's current device. When a
 * view model arrives, the page binds its title, caches the device, its menu and its service, and
 * queues the first tile build on the main thread, which sets IsInitiated. Later activations
 * rebuild the tiles only after that first build has run. A width change updates App.ScreenWidth
 * and rebuilds the tiles. Deactivation or the tab disappearing stops the special tile slide.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Controls;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardTabPage : ReactiveContentPage<DashboardViewModel>, ITabbedPageTab {
        private double _width;
        private double _height;
        private IDeviceService _deviceService;
        private List<DeviceMenuItem> _deviceMenu;
        private bool isActivated;

        public IBelteMex CurrentDevice { get; private set; }
        public string Subtitle { get; set; }

        public bool IsInitiated { get; private set; }
        public bool IsBuildingTiles { get; private set; }

        #region Constructor / Init

        /// <inheritdoc />
        public DashboardTabPage() {
            IconImageSource = ImageSource.FromFile("dashboard.png");
            InitializeComponent();
            this.On<iOS>().SetUseSafeArea(true);

            // Records the size before layout, so OnSizeAllocated can tell the first allocation
            // apart from later ones.
            _width = Width;
            _height = Height;

            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Subscribe(
                    dashboardVM => {
                        this.Bind(ViewModel, vm => vm.Title, v => v.Title);
                        CurrentDevice = dashboardVM.CurrentDevice;
                        _deviceMenu = CurrentDevice.DeviceMenu.Menus;
                        GrdView.CurrentDevice = CurrentDevice;
                        _deviceService = CurrentDevice.getDeviceService();

                        // Only the first view model assignment queues a build; later assignments
                        // just refresh the cached device fields.
                        if (!IsInitiated && !IsBuildingTiles) {
                            Device.BeginInvokeOnMainThread(() => {
                                GrdView.buildTiles(_deviceMenu, GetType(), CurrentDevice.AccessLevel);
                                IsInitiated = true;
                            });
                        }
                    });

            this.WhenActivated(disposables => {
                // Rebuilds from the cached menu and access level on each activation once the
                // initial build has run.
                if (!IsBuildingTiles && IsInitiated) {
                    IsBuildingTiles = true;
                    GrdView.buildTiles(_deviceMenu, GetType(), CurrentDevice.AccessLevel);
                    IsBuildingTiles = false;
                }

                // Tying handleDeactivation to the activation's disposables makes it run when the
                // page deactivates.
                Disposable
                    .Create(handleDeactivation)
                    .DisposeWith(disposables);
            });
        }

        #endregion


        private void handleDeactivation() {
            if (GrdView != null) {
                GrdView.stopSpecialTileSlide();
            }
        }

        protected override void OnSizeAllocated(double width, double height) {
            var prevWidth = _width;

            base.OnSizeAllocated(width, height);
            // An allocation with an unchanged size returns early and leaves the tiles as they are.
            if (_width == width && _height == height) {
                return;
            }

            _width = width;
            _height = height;

            // _width was -1 when app was started, ignore setup of tiles
            if (prevWidth == -1) { return; }

            // A height-only change, such as 400x800 to 400x700, updates the cached size but skips
            // the rebuild.
            if (width != prevWidth) {
                App.ScreenWidth = (int) _width;
                GrdView.buildTiles(_deviceMenu, GetType(), CurrentDevice.AccessLevel);
            }
        }

        private void openInfoDevicePage_Clicked(object sender, EventArgs e) {
        }

        /// <summary>
        /// Returning true consumes the back button, so pressing it does nothing on this page.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }

        public void OnTabbedPageDisappearing() {
            if (GrdView != null) {
                GrdView.stopSpecialTileSlide();
            }
        }
    }
}
