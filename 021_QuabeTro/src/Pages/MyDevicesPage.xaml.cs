/*
 * Shows a device list page whose controls mirror its view model and whose list taps become view
 * model commands. On each activation it binds list contents, search, filter, sorting and scan
 * state, plus the three-segment selector's widths, colours and labels. In the same block it
 * subscribes to list item taps, casts each tapped item to a BelteMexCellViewModel and invokes
 * Item_SelectedCommand with it. When the page's width changes after layout, it resizes the
 * segmented selector from the app's screen width. Back presses are handed to the view model
 * instead of the default navigation.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using QuabeTro.Controls;
using QuabeTro.ViewModels;

namespace QuabeTro.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyDevicesPage : ReactiveContentPage<MyDevicesViewModel>, ISecondaryMenuSupport
	{
	    private bool _appeared;
	    /// <summary>
	    /// Keeps the tap subscription so OnDisappearing can dispose it, in addition to the
	    /// activation disposables.
	    /// </summary>
	    private IDisposable _deviceListViewTappedSub;
	    /// <summary>
	    /// Last allocated size, used to ignore repeated OnSizeAllocated calls; both start at 0.
	    /// </summary>
	    private double _width;
	    private double _height;

        public MyDevicesPage ()
		{
		    InitializeComponent ();
            // Keeps the page content inside the iOS safe area.
            On<iOS>().SetUseSafeArea(true);

		    // Bindings made here are released through disposables when the page deactivates, and
		    // are made again on the next activation.
		    this.WhenActivated(disposables =>
            {
                this.OneWayBind(ViewModel, vm => vm.GroupedDevices, v => v.DevicesListView.ItemsSource);
                this.Bind(ViewModel, vm => vm.SearchbarIsVisible, v => v.Searchbar.IsVisible);
                this.Bind(ViewModel, vm => vm.FilterIsVisible, v => v.FilterStackLayout.IsVisible);
                this.Bind(ViewModel, vm => vm.SortingIsVisible, v => v.SortingStackLayout.IsVisible);
                this.OneWayBind(ViewModel, vm => vm.DevicesListIsEmptyLabel, v => v.DevicesListIsEmptyLabel.Text);
                this.OneWayBind(ViewModel, vm => vm.IsScanStackLayoutVisible, v => v.ScanStackLayout.IsVisible);
                this.OneWayBind(ViewModel, vm => vm.IsScanning, v => v.ScanActivityIndicator.IsRunning);
                this.OneWayBind(ViewModel, vm => vm.IsScanning, v => v.IsScanningText.IsVisible);
                // The scan button shows only while no scan runs, the inverse of the activity
                // indicator and scanning text.
                this.OneWayBind(ViewModel, vm => vm.IsScanning, v => v.ScanButton.IsVisible, isScanning => !isScanning);

                this.BindCommand(ViewModel, vm => vm.ScanButtonClickedCommand, x => x.ScanButtonTapGestureRecognizer);

                // Segmented Control
                this.OneWayBind(ViewModel, vm => vm.segementedStackWidth, x => x.SegmentedStack.WidthRequest);
                // Indices 0, 1 and 2 map to the Bluetooth, Wifi and Simulator frames, so
                // SegmentedStackChildren needs at least three entries.
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].FrameWidth, x => x.SegmentFrameBluetooth.WidthRequest);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].FrameWidth, x => x.SegmentFrameWifi.WidthRequest);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].FrameWidth, x => x.SegmentFrameSimulator.WidthRequest);

                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].FrameBackgroundColor, x => x.SegmentFrameBluetooth.BackgroundColor);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].FrameBackgroundColor, x => x.SegmentFrameWifi.BackgroundColor);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].FrameBackgroundColor, x => x.SegmentFrameSimulator.BackgroundColor);

                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].LabelText, x => x.SegmentLabelBluetooth.Text);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].LabelText, x => x.SegmentLabelWifi.Text);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].LabelText, x => x.SegmentLabelSimulator.Text);

                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[0].LabelTextColor, x => x.SegmentLabelBluetooth.TextColor);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[1].LabelTextColor, x => x.SegmentLabelWifi.TextColor);
                this.OneWayBind(ViewModel, vm => vm.SegmentedStackChildren[2].LabelTextColor, x => x.SegmentLabelSimulator.TextColor);

                /* InvokeCommand */
                _deviceListViewTappedSub = DevicesListView.Events().ItemTapped
                    .Select<ItemTappedEventArgs, BelteMexCellViewModel>(
                        args => args.Item as BelteMexCellViewModel)
                    .InvokeCommand(ViewModel.Item_SelectedCommand).DisposeWith(disposables);
            });
		}

        protected override void OnSizeAllocated(double width, double height)
		{
		    double oldWidth = _width;
			base.OnSizeAllocated(width, height);
			// The base call runs first, and an unchanged size stops here without touching stored
			// values or layout.
			if (width.Equals(_width) && height.Equals(_height))
				return;

			_width = width;
			_height = height;

		    if (oldWidth.Equals(-1d))
		        return;

		    // A change in height only updates the stored size and leaves the segment widths as
		    // they are.
		    if (width.Equals(oldWidth))
		        return;

            /* Update control sizes */
		    SegmentedStack.WidthRequest = App.ScreenWidth - 10;
	        // The width comes from App.ScreenWidth rather than the width argument; with a screen
	        // width of 370 the stack requests 360 and each segment 120.
	        SegmentFrameBluetooth.WidthRequest = (App.ScreenWidth - 10) / 3;
	        SegmentFrameWifi.WidthRequest = (App.ScreenWidth - 10) / 3;
	        SegmentFrameSimulator.WidthRequest = (App.ScreenWidth - 10) / 3;
        }

	    protected override void OnDisappearing()
	    {
	        // Stops list taps from invoking the command once the page is no longer shown.
	        _deviceListViewTappedSub.Dispose();
	        base.OnDisappearing();
	    }

	    /// <summary>
	    /// Both handler arguments are ignored, and callers get the page's live ToolbarItems
	    /// collection.
	    /// </summary>
	    public IList<ToolbarItem> GetToolbarItems(EventHandler toolbarItemsUpdated, EventHandler initiateTearDown)
	    {
	        return ToolbarItems;
	    }

	    public void RemoveToolbarItem(ToolbarItem toolbarItem)
	    {
	        ToolbarItems.Remove(toolbarItem);
	    }

	    protected override bool OnBackButtonPressed()
	    {
	        // The view model's back handling is started on a worker thread and not awaited.
	        Task.Run(
	            async () => await ViewModel.OnBackButtonPressedAsync());

	        // Returning true marks the back press as handled, so Xamarin.Forms performs no default
	        // navigation.
	        return true;
	    }
	}
}
