/*
 * Shows the device's menu as a grid of tiles for the Analyze tab, with GrdView doing the building
 * and sliding. When the page is activated, the device and its menu come from the view model, and
 * tiles are built once. Later activations and width changes rebuild them from the stored menu.
 * Deactivation, disappearing and leaving the tab all stop the special tile slide.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using DranoDor.DeviceMenu.Models;
using DranoDor.ModbusBase.Universal;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyzeTabPage : ReactiveContentPage<AnalyzeTabViewModel>, ITabbedPageTab
    {
        /// <summary>
        /// Last allocated size. It starts as the page's Width and Height before layout, which
        /// Xamarin.Forms reports as -1, so OnSizeAllocated can tell when there is no earlier size.
        /// </summary>
        private double _width;
        private double _height;

        private IDeviceService _deviceService;
        private List<DeviceMenuItem> _deviceMenu;

        public IBelteMex CurrentDevice { get; private set; }

        public bool IsInitiated { get; private set; }

        /// <summary>
        /// Set around each buildTiles call. The activation paths skip building while it is set.
        /// </summary>
        public bool IsBuildingTiles { get; private set; }

        public ObservableCollection<DeviceParameterOrSubmenu> DeviceParameterList { get; set; } = new ObservableCollection<DeviceParameterOrSubmenu>();

        public AnalyzeTabPage()
        {
            InitializeComponent();
            this.On<iOS>().SetUseSafeArea(true);
            _width = Width;
            _height = Height;

            IconImageSource = ImageSource.FromFile("analysis.png");

            this.WhenActivated(disposables =>
            {
                // Each ViewModel value rebinds Title and takes the device, its service and its
                // menu. Tiles are built here only until IsInitiated is set.
                this.WhenAnyValue(x => x.ViewModel).Subscribe(analyzeTabVM =>
                {
                    this.Bind(ViewModel, vm => vm.Title, v => v.Title);
                    CurrentDevice = analyzeTabVM.CurrentDevice;
                    GrdView.CurrentDevice = CurrentDevice;
                    _deviceService = GrdView.CurrentDevice.getDeviceService();
                    _deviceMenu = CurrentDevice.DeviceMenu.Menus;

                    if (!IsInitiated && !IsBuildingTiles)
                    {
                        IsBuildingTiles = true;
                        GrdView.buildTiles(_deviceMenu, GetType(), CurrentDevice.AccessLevel);
                        IsBuildingTiles = false;
                        IsInitiated = true;
                    }
                });

                // On later activations, once tiles exist, they are rebuilt from the stored menu.
                if (!IsBuildingTiles && IsInitiated)
                {
                    IsBuildingTiles = true;
                    GrdView.buildTiles(_deviceMenu, GetType(), CurrentDevice.AccessLevel);
                    IsBuildingTiles = false;
                }

                // Disposed with the activation's disposables, so the slide stops whenever the page
                // is deactivated.
                Disposable.Create(() =>
                {
                    handleDeactivation();
                }).DisposeWith(disposables);
            });
        }

        private void handleDeactivation()
        {
            if (GrdView != null)
            {
                GrdView.stopSpecialTileSlide();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            var oldWidth = _width;

            base.OnSizeAllocated(width, height);

            if (_width == width && _height == height)
                return;

            _width = width;
            _height = height;

            // On the first real layout the size is only stored, because the initial build happens
            // on activation.
            if (oldWidth == -1)
                return;

            // Only a width change rebuilds. For example, rotating from 360 to 640 rebuilds the
            // tiles for the new App.ScreenWidth, while a change in height alone just stores the
            // new height.
            if (width != oldWidth)
            {
                App.ScreenWidth = (int)_width;
                IsBuildingTiles = true;
                // Skipped until a ViewModel value has supplied the menu and the device.
                if (_deviceMenu != null && CurrentDevice != null)
                {
                    GrdView.buildTiles(_deviceMenu, GetType(), CurrentDevice.AccessLevel);
                }
                IsBuildingTiles = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Avoid exit
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GrdView.stopSpecialTileSlide();
        }

        /// <summary>
        /// Lets the tabbed host stop the slide when this tab is left.
        /// </summary>
        public void OnTabbedPageDisappearing() => GrdView.stopSpecialTileSlide();
    }
}
