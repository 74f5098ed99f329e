/*
 * Shows a device's parameter tab page: a segmented stack of menu sections plus toolbar buttons
 * that run the view model's visibility, PIN, save and load commands. Bindings are created when the
 * page is activated, and every new view model passes its current device and that device's menu to
 * the page and the segmented stack, which is then rebuilt. Size changes re-lay the stack after a
 * width change, and both page and tab disappearance are forwarded to the view model.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.Controls;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterTabPage : ReactiveContentPage<ParameterTabViewModel>, ISecondaryMenuSupport, ITabbedPageTab, IEnableLogger
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the current device.
        /// </summary>
        /// <value>The current device.</value>
        public Models.IBelteMex CurrentDevice { get; private set; }

        /// <summary>
        /// Gets or sets the subtitle.
        /// </summary>
        /// <value>The subtitle.</value>
        public string Subtitle { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:QuabeTro.Pages.ParameterTabPage"/> class.
        /// </summary>
        public ParameterTabPage()
        {
            InitializeComponent();
            // Keeps content inside the iOS safe area so it clears the notch and home indicator.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            this.IconImageSource = Xamarin.Forms.ImageSource.FromFile("parameters.png");

            // On iOS an empty secondary toolbar item is added, alongside the items declared in
            // XAML.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItem cancelBtn = new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Secondary,
                };

                this.ToolbarItems.Add(cancelBtn);
            }

            // Bindings are made each time the page activates, so they exist only while the page is
            // active.
            this.WhenActivated(
                disposables =>
                {
                    this.Bind(this.ViewModel, vm => vm.Title, v => v.Title);
                    this.Log().Debug("Bind UI");

                    this.BindCommand(this.ViewModel, vm => vm.ParameterVisibilitySettings_ClickedCommand, v => v.ParameterVisbilityToolbarButton);
                    this.BindCommand(this.ViewModel, vm => vm.PINentry_ClickedCommand, v => v.PINentryToolbarButton);
                    this.BindCommand(this.ViewModel, vm => vm.SaveParameter_ClickedCommand, v => v.SaveToolbarButton);
                    this.BindCommand(this.ViewModel, vm => vm.LoadParameter_ClickedCommand, v => v.LoadToolbarButton);

                    this.OneWayBind(this.ViewModel, vm => vm.BackNavigationButton, v => v.BackNavigationButtonImage.IsVisible);
                    this.OneWayBind(this.ViewModel, vm => vm.SegmentedStackChildren, v => v.SegmentedStack.SegmentedStackItems);
                    // WhenAnyValue emits the current view model and every later one; the device is
                    // given to the stack before setupSegmentedStack runs, and the width request is
                    // read only after setup.
                    this.WhenAnyValue(x => x.ViewModel).Subscribe(
                        parameterTabVM =>
                        {
                            this.Bind(this.ViewModel, vm => vm.Title, v => v.Title);
                            CurrentDevice = parameterTabVM.CurrentDevice;
                            SegmentedStack.CurrentDevice = CurrentDevice;
                            // Cached so OnSizeAllocated can tell whether a device menu has been
                            // loaded.
                            _deviceMenu = CurrentDevice.DeviceMenu;
                            SegmentedStack.setupSegmentedStack();
                            SegmentedStack.WidthRequest = SegmentedStack.SegmentedStackWidth;
                        });
                    this.Log().Debug("ViewModel OnApprearing...");
                });
        }
        private DranoDor.DeviceMenu.Models.DeviceMenuMainItem _deviceMenu;
        private double _width;
        private double _height;

        /// <summary>
        /// On the size allocated.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Saved before the fields are updated, so a change of width can be detected.
            double formerWdith = _width;
            base.OnSizeAllocated(width, height);

            // Repeated layout passes with the same size do nothing.
            if (_width == width && _height == height)
                return;

            _width = width;
            _height = height;

            if (formerWdith == -1)
                return;

            // Only a width change, such as a rotation, recalculates the visible segments, and only
            // once a device and its menu are known; a height-only change just updates the stored
            // size.
            if (width != formerWdith && _deviceMenu != null && CurrentDevice != null)
            {
                SegmentedStack.calculateVisibleSegmentsAfterRotate(SegmentedStack.SegmentedStackItems.Count);
                // Example: 400x800 rotated to 800x400 makes width greater than height, so the
                // stack height becomes 95; rotating back sets 40.
                if (_width > _height)
                {
                    SegmentedStack.HeightRequest = 95;
                }
                else
                    SegmentedStack.HeightRequest = 40;
            }
        }

        /// <summary>
        /// Returns the page's own ToolbarItems collection; both handler arguments are ignored.
        /// </summary>
        public IList<ToolbarItem> GetToolbarItems(EventHandler toolbarItemsUpdated, EventHandler initiateTearDown)
        {
            return ToolbarItems;
        }

        public void RemoveToolbarItem(ToolbarItem toolbarItem)
        {
            ToolbarItems.Remove(toolbarItem);
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so it does not navigate away.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel?.onDisappearing();
        }

        /// <summary>
        /// Called by the tabbed host when this tab is hidden, which may happen without
        /// OnDisappearing, so the view model is notified on either route.
        /// </summary>
        public void OnTabbedPageDisappearing()
        {
            ViewModel?.onDisappearing();
        }
    }
}
