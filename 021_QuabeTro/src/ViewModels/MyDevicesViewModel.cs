/*
 * Shows the current user's saved devices, one connection-technology segment at a time (Bluetooth,
 * Wifi or Simulator). Devices are read from the user database service, wrapped in
 * BelteMexCellViewModel cells and grouped by ConnectionTechnology into GroupedDevices, which the
 * page binds to. Sorting, filtering and text search all rebuild that collection; filter and search
 * work from a snapshot in _groupedDevicesCopy, which is taken when their toolbar panel opens and
 * restored when it closes. On the Bluetooth segment, a BLE scan of up to 60 seconds matches
 * advertisements to listed devices by UUID, updating signal strength and the native handle and
 * flagging devices whose advertised product code has changed. Selecting a device stops the scan
 * and, depending on its kind and connection technology, connects, authenticates with a PIN from
 * secure storage and navigates through the ReactiveUI router.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmHelpers;
using Plugin.BluetoothLE;
using Plugin.Media;
using Plugin.SecureStorage;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using DranoDor.BluetoothLE;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Extensions;
using QuabeTro.LanguageResources;
using QuabeTro.Messages;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.BrateVik;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Connectivity;
using QuabeTro.Helper;

namespace QuabeTro.ViewModels
{
    public partial class MyDevicesViewModel : BaseViewModel
    {
		/// <summary>
        /// Device List to bind GroupedDevices (SortedList) to as Itemsource
        /// </summary>
        [ReactiveAttribute]
        public partial ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> GroupedDevices { get; set; }
        
        /// <summary>
        /// The numeric values matter: Default is 0, every ...Ascending member is odd (1, 3, 5, 7)
        /// and every ...Descending member is even (2, 4, 6, 8). UpdateDeviceList picks the order
        /// direction from that parity, so new members must keep the pattern.
        /// </summary>
        public enum MyDevicesListSorting
        {
            Default,
            TitleAscending,
            TitleDescending,
            CreationDateAscending,
            CreationDateDescending,
            ConnectionTypeAscending,
            ConnectionTypeDescending,
            SignalStrengthAscending,
            SignalStrengthDescending
        }

        /// <summary>
        /// True, when Searchbar or Sorting stack is set to visible
        /// </summary>
        [ReactiveAttribute]
        public partial bool SearchbarIsVisible { get; set; }

        /// <summary>
        /// Toggled by the sorting toolbar button; each time it turns true, UpdateSorting loads the
        /// stored sort into the picker text and arrow image.
        /// </summary>
        [ReactiveAttribute]
        public partial bool SortingIsVisible { get; set; }

		/// <summary>
		/// Opening the filter panel snapshots the shown groups into _groupedDevicesCopy, and
		/// closing it puts that snapshot back into GroupedDevices.
		/// </summary>
		[ReactiveAttribute]
        public partial bool FilterIsVisible { get; set; }

        /// <summary>
        /// Set true when a scan subscription starts and false from the subscription's Finally
        /// action, from StopScan, from OnDelete or after a failed start. StartBackgroundScanAsync
        /// returns at once while it is true. Every write is posted with BeginInvokeOnMainThread, so
        /// the value can lag behind the scan it describes, which is why that check also asks the
        /// adapter's own IsScanning.
        /// </summary>
        [ReactiveAttribute]
        public partial bool IsScanning { get; private set; }

        /// <summary>
        /// Set true together with SearchbarIsVisible when the search bar opens and false when it
        /// closes, so the view can move keyboard focus.
        /// </summary>
        [ReactiveAttribute]
        public partial bool SearchBarFocused { get; set; }

		private string _searchedText;

        /// <summary>
        /// Disposed, when set, before a device is opened in Item_Selected and before a device is
        /// deleted in OnDelete.
        /// </summary>
        private CompositeDisposable _rssiUpdateSub;

        /// <summary>
        /// Direction flags, one per sort key. Each SortBy... method inverts its flag first and then
        /// orders ascending when the flag is true, so repeated taps on the same key alternate the
        /// direction. UpdateDeviceList sets them to the stored direction, and UpdateSorting sets
        /// them to its opposite.
        /// </summary>
        private bool _titleOrderedAscending;

        private bool _creationDateOrderedAscending;

        private bool _connectionTypeOrderedAscending;

        private bool _signalStrengthOrderedAscending;

        /// <summary>
        /// NLog logger for scan and connection errors; debug traces elsewhere go through Splat's
        /// this.Log() instead.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Bound to the sort picker. SortPickerItemPicked compares it with the entries of
        /// SortingOptions to choose the sort key, and the SortBy... methods write back the label of
        /// the key they applied.
        /// </summary>
        [ReactiveAttribute]
        public partial string CurrentSortTypeString { get; set; }

        /// <summary>
        /// "sort_up.png" after an ascending sort and "sort_down.png" after a descending one.
        /// </summary>
        [ReactiveAttribute]
        public partial string SortOrderButtonImage { get; private set; }

        /// <summary>
        /// Order matters: SortPickerItemPicked maps positions 0 to 3 to title, date, signal
        /// strength and connection type.
        /// </summary>
        [ReactiveAttribute]
        public partial List<string> SortingOptions { get; set; }

        /// <summary>
        /// Order matters: FilterValuePickedAsync treats position 0 as "all" and positions 1 to 3 as
        /// product code, connection type and firmware.
        /// </summary>
        [ReactiveAttribute]
        public partial List<string> FilterOptions { get; set; }

        /// <summary>
        /// Picking an option runs FilterOptionPickedAsync, which raises a change for FilterValues
        /// so the value picker reloads its list.
        /// </summary>
        [ReactiveAttribute]
        public partial string CurrentFilterOption { get; set; }

        /// <summary>
        /// Computed on every read from CurrentFilterOption rather than stored, so it has to be
        /// re-read after the option changes; FilterOptionPickedAsync raises the change notification
        /// for that.
        /// </summary>
        public List<string> FilterValues
        {
            get
            {
                // Null is returned here, for the "all" option (final else) and for unknown
                // options, so the value picker has nothing to offer.
                if (CurrentFilterOption == null)
                {
                    return null;
                }
                else if(CurrentFilterOption == AppResources.ProductCode)
                {
                    // Product codes come from every device stored for the user, across all
                    // connection types, not only the shown segment; GroupedDevices is only checked
                    // for null. Devices without a code are skipped and duplicates removed, e.g.
                    // codes A, A and null give the single entry A.
                    if(GroupedDevices != null)
                    {
                        var allDevices = _userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id);
                        var productCodes = new List<string>();

                        foreach (var device in allDevices)
                        {
                            if (device.ProductCode != null)
                            {
                                productCodes.Add(device.ProductCode);
                            }
                        }
                        return productCodes.Distinct().ToList();
                    }
                    else
                    {
                        return null;
                    }
                }
                else if(CurrentFilterOption == AppResources.ConnectionType)
                {
                    var connectionTypes = new List<string>();

                    // Unlike the other options, these values come from the group keys currently
                    // shown, so only technologies present in GroupedDevices appear. Each key's
                    // ToString gives the enum member name, which FilterByConnectionType compares
                    // against the device's ConnectionType.ToString().
                    foreach(var df in GroupedDevices)
                    {
                        connectionTypes.Add(df.Key.ToString());
                    }
                    return connectionTypes.Distinct().ToList();
                }
                else if (CurrentFilterOption == AppResources.Firmware)
                {
                    // Firmware versions are taken from all stored devices of the user, with null
                    // versions skipped and duplicates removed by Distinct.
                    var allDevices = _userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id);
                    var firmwareVersions = new List<string>();

                    foreach (var device in allDevices)
                    {
                        if (device.Firmware != null)
                        {
                            firmwareVersions.Add(device.Firmware);
                        }
                    }
                    return firmwareVersions.Distinct().ToList();
                }
                else
                {
                    return null;
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// The value chosen in the second picker; each FilterBy... method also writes back the
        /// value it filtered on.
        /// </summary>
        [ReactiveAttribute]
        public partial string CurrentFilterValue { get; set; }

        [ReactiveAttribute]
        public partial int segementedStackWidth { get; set; }

        /// <summary>
        /// Built by getSegmentedStackChildren with three items; selectedSegment_ClickedAsync
        /// restyles them when a segment is tapped.
        /// </summary>
        [ReactiveAttribute]
        public partial ObservableCollection<SegementedStackItem> SegmentedStackChildren { get; set; }

        /// <summary>
        /// Label of the selected segment, or an empty string when no segments exist or the index is
        /// past the end.
        /// </summary>
        public string SelectedSegment
        {
            get
            {
                if (SegmentedStackChildren != null && SelectedSegmentIndex < SegmentedStackChildren.Count)
                {
                    return SegmentedStackChildren[SelectedSegmentIndex].LabelText;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Position of the selected segment. UpdateDeviceList also compares it with
        /// (int)ConnectionType, so the segment at position i lists only devices whose
        /// ConnectionType has the numeric value i; segment order and enum values have to agree.
        /// </summary>
        public int SelectedSegmentIndex { get; set; }

        [ReactiveAttribute]
        public partial string SearchedText { get; set; }

        /// <summary>
        /// Set true when a segment change starts and false once the list has been rebuilt or found
        /// empty.
        /// </summary>
        [ReactiveAttribute]
        public partial bool DeviceListIsRefreshing { get; set; }

        /// <summary>
        /// Starts a scan only when none is running; taps during a scan do nothing.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ScanButtonClickedCommand { get; internal set; }

        /// <summary>
        /// Displays a label, when devicelist is empty
        /// </summary>
        [ReactiveAttribute]
        public partial string DevicesListIsEmptyLabel { get; set; }

        /// <summary>
        /// Displays if SegementedStack "Bluetooth" is selected
        /// </summary>
        [ReactiveAttribute]
        public partial bool IsScanStackLayoutVisible { get; internal set; }

        /// <summary>
        /// Each of these expression-bodied properties creates a new Command every time it is read.
        /// The ReactiveCommands further down (Item_SelectedCommand and the scan commands) are
        /// created once in the constructor instead.
        /// </summary>
        public Command OnCloudCommand => new Command<BelteMexCellViewModel>(async sender => await onCloudAsync(sender));
        public Command OnSettingsCommand => new Command<BelteMexCellViewModel>(async sender => await OnSettingsAsync(sender));
        public Command OnDeleteCommand => new Command<BelteMexCellViewModel>(sender => OnDelete(sender));
		public Command SearchBarTextChangedCommand => new Command(() => SearchBar_OnTextChanged());
        public Command SearchCommand => new Command(SearchBar_Search);
        public Command SearchToolBarButton_ClickedCommand => new Command(() => SearchToolBarButton_Clicked());
        public Command SortingToolBarButton_ClickedCommand => new Command(() => SortingToolBarButton_Clicked());
        public Command SortByTitleCommand => new Command(() => SortByTitle());
        public Command SortByDateCommand => new Command(() => SortByDate());
        public Command SortBySignalCommand => new Command(() => SortBySignalStrength());
        /// <summary>
        /// Created in the constructor from Item_Selected; it receives the tapped cell view model.
        /// </summary>
        public ReactiveCommand<BelteMexCellViewModel, Unit> Item_SelectedCommand { get; set; }
        public Command SearchBar_FocusedCommand => new Command(SearchBar_Focused);
        public Command SearchBar_UnfocusedCommand => new Command(SearchBar_Unfocused);
        public Command SortPickerIndexChangedCommand => new Command(SortPickerItemPicked);
        public Command FilterToolBarButton_ClickedCommand => new Command(FilterToolBarButton_Clicked);
        public Command FilterOptionsIndexChangedCommand => new Command(FilterOptionPickedAsync);
        public Command FilterValuesIndexChangedCommand => new Command(FilterValuePickedAsync);

        public Command SortOrderButtonClickedCommand => new Command(SortOrderButtonClicked);

        /// <summary>
        /// Created once in the constructor; Start runs StartBackgroundScanAsync and Stop runs
        /// StopScan.
        /// </summary>
        public ReactiveCommand<Unit, Unit> StartBackgroundScanCommand { get; set; }
        public ReactiveCommand<Unit, Unit> StopBackgroundScanCommand { get; set; }
        /// <summary>
        /// The tap parameter reaches selectedSegment_ClickedAsync, which reads it as label text; a
        /// parameter that is not a string becomes null there and no segment matches.
        /// </summary>
        public Command SegmentFrameTapCommand => new Command(async (sender) => await selectedSegment_ClickedAsync(sender));

        /// <summary>
        /// Captured from the stored sort each time the search bar opens.
        /// </summary>
        public MyDevicesListSorting CurrentSortType { get; private set; }

        private IBelteMex _selectedDevice;

        /// <summary>
        /// Source of the stored devices and the stored sort order; every query passes the current
        /// user's Id.
        /// </summary>
        private UserLiteDBService _userDBService;

        /// <summary>
        /// Subscription of the running scan. It is disposed before a new scan starts, in StopScan,
        /// in OnDelete and when starting fails; disposing it runs the scan's Finally action, which
        /// clears IsScanning.
        /// </summary>
        private IDisposable _scanSub;

        /// <summary>
        /// Holds UserDialogs.Instance as read at construction; other calls read
        /// UserDialogs.Instance directly.
        /// </summary>
        public IUserDialogs _userDialogs;

        /// <summary>
        /// Groups shown at the moment the search bar or filter panel was opened. Search and all
        /// filters rebuild GroupedDevices from it, and closing either panel restores it. It stays
        /// empty until one of them has been opened.
        /// </summary>
        private ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> _groupedDevicesCopy;

        /// <summary>
        /// The list opens on the segment last chosen (application property
        /// "MyDevicesSelectedSegment"); a device just added is offered a new alias.
        /// </summary>
        public MyDevicesViewModel(IBelteMex addedDevice = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.MyDevices, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = AppResources.MyDevices;
            // The registered LiteDBService<User> has to be a UserLiteDBService; any other type
            // makes this cast throw InvalidCastException.
            _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
            _userDialogs = UserDialogs.Instance;
            GroupedDevices = new ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();
            _groupedDevicesCopy = new ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();
            // The segments have to exist before activation, which indexes them to restore the
            // saved one.
            SegmentedStackChildren = getSegmentedStackChildren();
            // Position in both lists selects behaviour elsewhere, so new entries must be appended
            // to keep the existing positions.
            SortingOptions = new List<string> { AppResources.Title, AppResources.Date, AppResources.SignalStrength, AppResources.ConnectionType };
            FilterOptions = new List<string> { AppResources.All, AppResources.ProductCode, AppResources.ConnectionType, AppResources.Firmware };
            // These ReactiveCommands are created once here, unlike the Command properties, which
            // are rebuilt on every read.
            Item_SelectedCommand = ReactiveCommand.CreateFromTask<BelteMexCellViewModel>(Item_Selected);
            ScanButtonClickedCommand = ReactiveCommand.CreateFromTask(ScanButtonClickedAsync);
            StartBackgroundScanCommand = ReactiveCommand.CreateFromTask(StartBackgroundScanAsync);
            StopBackgroundScanCommand = ReactiveCommand.Create(StopScan);
            // Runs on every activation: listens for side-menu navigation, reopens the saved
            // segment, then offers an alias for a device passed in at construction. Clearing
            // addedDevice afterwards means the alias prompt appears only on the first activation.
            this.WhenActivated(async (CompositeDisposable disposables) =>
            {
                SubscribeToMenuButtonPressed();
                // The property holds the segment position as a string and defaults to 0 when
                // absent. Math.Min clamps it to the last segment, e.g. a saved "3" (written by the
                // MQTT case) with three segments opens position 2, Simulator.
                var segment = Application.Current.Properties.TryGetValue("MyDevicesSelectedSegment", out var value) ? int.Parse((string)value) : 0;
                await selectedSegment_ClickedAsync(SegmentedStackChildren[Math.Min(segment, SegmentedStackChildren.Count - 1)].LabelText);
                await deviceAdded(addedDevice);
                addedDevice = null;
            });
        }

        /// <summary>
        /// Subscribing to messages from SideMenu Navigation, scanning again
        /// </summary>
        private void SubscribeToMenuButtonPressed()
		{
            // Any side-menu navigation stops the scan and then removes this subscription, so it
            // fires at most once; the next activation subscribes again.
            MessagingCenter.Subscribe<SideMenuNavigationMessage>(this, "SideMenuNavigationMessage", async message =>
            {
                this.Log().Debug("Navigating To:" + message.NavigateTo);
                StopScan();

                MessagingCenter.Unsubscribe<SideMenuNavigationMessage>(this, "SideMenuNavigationMessage");

            });
        }

        

        /// <summary>
        /// Ignores the tap while a scan is running; all permission and adapter handling happens in
        /// StartBackgroundScanAsync.
        /// </summary>
        private async Task ScanButtonClickedAsync()
        {
            if (!IsScanning)
                await StartBackgroundScanAsync();
        }

        /// <summary>
        /// Returns true only when location-when-in-use is granted. If it is refused, the user may
        /// open the app settings, and the status is read again right after that call returns.
        /// </summary>
        private async Task<bool> checkLocationPermissionAsync()
        {
			var status = await Helper.Tools.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());
            if (status != PermissionStatus.Granted)
            {
                if (await UserDialogs.Instance.ConfirmAsync(AppResources.LocationToScanAndIndicateBleDevicesNeeded + "\n" + AppResources.GoToSettingsQuestion, AppResources.LocationPermissionNeeded, AppResources.OK, AppResources.Cancel))
                {
                    DependencyService.Get<IMobileDeviceManager>().GoToAppSettings();
                    status = await new Permissions.LocationWhenInUse().CheckStatusAsync();
                }
            }
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Handles a segment tap. It clears the list, restyles the segments, persists the chosen
        /// position, starts or stops scanning for that technology and finally rebuilds the list. It
        /// also runs on activation with the saved segment's label.
        /// </summary>
        private async Task selectedSegment_ClickedAsync(object text)
        {
            var segmentedLabelText = text as string;

            // The list is emptied at once, while the refresh flag and loading dialog wait for the
            // final main-thread callback to be reset and hidden.
            if (GroupedDevices != null)
            {
                GroupedDevices.Clear();
            }

            Device.BeginInvokeOnMainThread(() => DeviceListIsRefreshing = true);

            _userDialogs.ShowLoading();

            

            // Inactive segments use a dark-theme resource color as their background, or white in
            // other themes.
            var currentTheme = GlobalSettings.Instance.CurrentTheme;
            var backgroundAndFontColor = Color.White;

            if (currentTheme == OSAppTheme.Dark)
            {
                backgroundAndFontColor = (Color)Application.Current.Resources["ZAgrayDark"];
            }

            // Only the segment whose label equals the given text becomes active and sets
            // SelectedSegmentIndex. With no match, for example a null text, every segment turns
            // inactive and the previous index stays.
            for (int i = 0; i < SegmentedStackChildren.Count; i++)
            {
                if (SegmentedStackChildren[i].LabelText.Equals(segmentedLabelText))
                {
                    var segItem = SegmentedStackChildren[i];
                    segItem.IsActive = true;
                    segItem.LabelTextColor = Color.White;
                    segItem.FrameBackgroundColor = (Color)Application.Current.Resources["ZAblue"];
                    // Writing the item back through the indexer makes the ObservableCollection
                    // raise a Replace notification, so the bound view redraws that segment.
                    SegmentedStackChildren[i] = segItem;
                    SelectedSegmentIndex = i;
                }
                else
                {
                    var segItem = SegmentedStackChildren[i];
                    segItem.IsActive = false;
                    segItem.LabelTextColor = (Color)Application.Current.Resources["ZAblue"];
                    segItem.FrameBackgroundColor = backgroundAndFontColor;
                    SegmentedStackChildren[i] = segItem;
                }
            }

            // The cases match the literal labels set in getSegmentedStackChildren; each one stores
            // its position as the saved segment. Only Bluetooth shows the scan controls, and Wifi
            // and Simulator stop any running scan.
            switch (segmentedLabelText)
            {
                case "Bluetooth":
                    Device.BeginInvokeOnMainThread(() => IsScanStackLayoutVisible = true);
                    Application.Current.Properties["MyDevicesSelectedSegment"] = "0";
                    // A scan starts only when the user has stored devices, since there would be
                    // nothing in the list to match.
                    var devices = _userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id);
                    if (devices?.Count() != 0)
                    {
                        // Android requires location permission before a BLE scan; without it the
                        // switch is left, but the segment is still saved and the list rebuilt.
                        if (Device.RuntimePlatform == "Android")
                        {
                            if (_userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id).Count() != 0)
                            {
                                // On Android, scanning needs location permission; without it no
                                // scan starts, but the segment is saved and the list refreshed.
                                if (!await checkLocationPermissionAsync()) break;                                
                            }
                        }
                        await StartBackgroundScanAsync();
                    }
                        break;
                case "Wifi":
                    Device.BeginInvokeOnMainThread(() => IsScanStackLayoutVisible = false);
                    Application.Current.Properties["MyDevicesSelectedSegment"] = "1";
                    // Leaving the Bluetooth segment stops scanning, because scan results only
                    // update the Bluetooth group.
                    StopScan();
                    break;
                case "Simulator":
                    Application.Current.Properties["MyDevicesSelectedSegment"] = "2";
                    Device.BeginInvokeOnMainThread(() => IsScanStackLayoutVisible = false);
                    StopScan();
                    break;
                case "MQTT":
                    Application.Current.Properties["MyDevicesSelectedSegment"] = "3";
                    break;
            }

            // Persists the segment position written above so the next activation reopens it.
            await Application.Current.SavePropertiesAsync();

            // The rebuild runs on the main thread after saving; UpdateDeviceList itself posts
            // further main-thread updates to replace GroupedDevices.
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateDeviceList();
                DeviceListIsRefreshing = false;
                UserDialogs.Instance.HideLoading();
            });
        }

        /// <summary>
        /// Resets SelectedSegmentIndex to 0 and builds the three segments with the first one
        /// active. Their positions 0, 1 and 2 are what gets saved as the selected segment and what
        /// UpdateDeviceList compares with ConnectionType.
        /// </summary>
        public ObservableCollection<SegementedStackItem> getSegmentedStackChildren()
        {

            SelectedSegmentIndex = 0;

            var stackChildrenList = new ObservableCollection<SegementedStackItem>();

            var currentTheme = GlobalSettings.Instance.CurrentTheme;
            var backgroundAndFontColor = Color.White;

            if (currentTheme == OSAppTheme.Dark)
            {
                backgroundAndFontColor = (Color)Application.Current.Resources["ZAgrayDark"];
            }


            // Each segment takes a third of the screen width less 10, e.g. a width of 370 gives
            // frames of 120.
            stackChildrenList.Add(new SegementedStackItem()
            {
                IsActive = true,
                LabelText = "Bluetooth",
                LabelTextColor = Color.White,
                FrameBackgroundColor = (Color)Application.Current.Resources["ZAblue"],
                FrameWidth = (App.ScreenWidth - 10) / 3
            });

            stackChildrenList.Add(new SegementedStackItem() 
            {                
                IsActive = false,
                LabelText = "Wifi",
                LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                FrameBackgroundColor = backgroundAndFontColor,
                FrameWidth = (App.ScreenWidth - 10) / 3
            });

            stackChildrenList.Add(new SegementedStackItem() 
            {
                IsActive = false,
                LabelText = "Simulator",
                LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                FrameBackgroundColor = backgroundAndFontColor,
                FrameWidth = (App.ScreenWidth - 10) / 3
            });

            return stackChildrenList;
        }

        /// <summary>
        /// Does nothing for null. Otherwise it lets the user rename the new device, then lists only
        /// the stored Bluetooth devices and marks the new one as busy until a scan result for it
        /// arrives.
        /// </summary>
        private async Task deviceAdded(IBelteMex belteMex)
        {
            if (belteMex != null)
            {
                // The loading dialog is hidden so the confirm and prompt dialogs can be seen, and
                // it is shown again once they close.
                UserDialogs.Instance.HideLoading();

                if(await UserDialogs.Instance.ConfirmAsync(AppResources.DeviceAddedChangeAliasQuestion, AppResources.ChangeAlias, AppResources.OK, AppResources.No))
                {
                    PromptResult result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                    {
                        Title = AppResources.ChangeAlias,
                        Placeholder = "Alias",
                        InputType = Acr.UserDialogs.InputType.Name,
                        CancelText = AppResources.Cancel,
                        OkText = AppResources.OK
                    });

                    // An empty or cancelled prompt keeps the existing title, and nothing is
                    // written to the database.
                    if(string.IsNullOrEmpty(result.Text) == false)
                    {
                        belteMex.Title = result.Text;
                        _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, belteMex);
                    }
                }

                UserDialogs.Instance.ShowLoading();

                // The new list contains only the Bluetooth group. The two First calls require that
                // group to exist and to hold a device with the added device's ID; otherwise they
                // throw InvalidOperationException.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var query = _userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id)
                    .Where(x => x.ConnectionType == ConnectionTechnology.Bluetooth)
                    .GroupBy(
                        d => d.ConnectionType,
                        d => d,
                        (key, deviceGroup) => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>
                        (key, deviceGroup.Select(x => new BelteMexCellViewModel(x))));

                    GroupedDevices = new ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>(query);

                    // Setting ActivityIndicatorIsRunning here keeps the cell spinning until the
                    // scan subscriber finds this device and turns it off.
                    var groupedDevice = GroupedDevices.Where(x => x.Key == ConnectionTechnology.Bluetooth)
                        .First().Where(x => x.Device.ID == belteMex.ID).First();
                    groupedDevice.ActivityIndicatorIsRunning = true;
                });
            }
        }

		/// <summary>
		/// Repeats the Bluetooth-segment start logic: it scans only when the user has stored
		/// devices and, on Android, only after location permission is granted.
		/// </summary>
		public async Task handleActivationAsync()
        {
            if (_userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id).Count() != 0)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    if (!await checkLocationPermissionAsync()) return;
                }
                await StartBackgroundScanAsync();
            }
            
        }

        /// <summary>
        /// Starts a BLE scan for the CyleRo service and matches each advertisement to the listed
        /// Bluetooth devices. It leaves at once if a scan is already running, and gets the adapter
        /// on first, differently per platform. A scan that starts ends after 60 seconds.
        /// </summary>
        private async Task StartBackgroundScanAsync()
        {
            if (IsScanning || CrossBleAdapter.Current.IsScanning)
            {
                return;
            }

            // The old subscription is released before a new one is assigned; disposal runs its
            // Finally action, which clears IsScanning.
            if (_scanSub != null)
            {
                _scanSub.Dispose();
            }

            var mobileDeviceManager = DependencyService.Get<IMobileDeviceManager>();
            if (!mobileDeviceManager.IsBluetoothEnabled())
            {
                // iOS cannot switch Bluetooth on from the app, so this branch always returns. From
                // iOS 13 on, an unauthorized adapter leads to the app settings; otherwise the user
                // is sent to the phone's settings to turn Bluetooth on.
                if (Device.RuntimePlatform == "iOS")
                {                    
                    if (mobileDeviceManager.IsAdapterStatusUnauthorized() && DeviceInfo.Version.Major >= 13)
                    {
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsQuestion, AppResources.BluetoothPermissionNeeded, AppResources.OK, AppResources.Cancel))
                        {
                            mobileDeviceManager.GoToAppSettings();
                        }                        
                    }
                    else
                    {
                        _userDialogs.HideLoading();
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.EnableBluetoothInSettingsQuestion, AppResources.ActivateBluetooth, AppResources.Settings, AppResources.Cancel))
                        {
                            mobileDeviceManager.GoToSmartphoneSettings();
                        }
                    }

                    return;
                }
                else
                {
                    // Android asks before switching Bluetooth on itself. Declining, or a failed
                    // EnableBluetooth call, ends without scanning; success waits 50 ms before
                    // going on.
                    if (await UserDialogs.Instance.ConfirmAsync(AppResources.ActivateBluetoothQuestion, AppResources.BluetoothDisabled, AppResources.OK, AppResources.Cancel))
                    {
                        if (mobileDeviceManager.EnableBluetooth())
                        {

                            UserDialogs.Instance.Toast(AppResources.BluetoothEnabledMessage);
                            await Task.Delay(50);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // The try also covers starting the scan, so the catch below handles both adapter and
            // scan failures.
            try
            {
                // If the adapter is still off after one more enable call and a 50 ms wait, the
                // scan is not started now. Instead a one-off subscription waits for the PoweredOn
                // status and calls this method again.
                if (!mobileDeviceManager.IsBluetoothEnabled())
                {
                    mobileDeviceManager.EnableBluetooth();
                    await Task.Delay(50);
                    var isAdapterEnabld = BluetoothLEManager.Instance.AdapterEnabled();
                    if (!isAdapterEnabld || !mobileDeviceManager.IsBluetoothEnabled())
                    {
                        // Take(1) means this retry fires once for the first PoweredOn status. It
                        // is observed on the task-pool scheduler, so the retried start runs off
                        // the main thread.
                        CrossBleAdapter.Current.WhenStatusChanged().Where(status => status == AdapterStatus.PoweredOn).Take(1).SubscribeOn(TaskPoolScheduler).ObserveOn(TaskPoolScheduler).Subscribe(async status =>
                        {
                            this.Log().Debug(("Adapter Status changed to: " + status.ToString()));
                            await StartBackgroundScanAsync();
                        });

                        logger.Error("Adapter is not enabled");
                        return;
                    }
                }

                // Set before the subscription exists, so a second call while this one is starting
                // is stopped by the guard at the top.
                Device.BeginInvokeOnMainThread(() => IsScanning = true);

                var cyleRoUUIDString = CyleRo.SERVICE_ID;

                // Finally sits before TakeUntil. When the 60-second timer fires, TakeUntil
                // completes and disposes the upstream subscription, which runs the Finally action
                // and clears IsScanning; StopScan's Dispose reaches it the same way.
                _scanSub = BluetoothLEManager.Instance
                .StartBleScanAsync(cyleRoUUIDString, Device.RuntimePlatform)
                .Finally(() =>
                {   
                    Device.BeginInvokeOnMainThread(() => IsScanning = false);

                })
                .TakeUntil(Observable.Timer(TimeSpan.FromSeconds(60)))
                .Subscribe(scanResult =>
                {
                    string title = scanResult.AdvertisementData.LocalName;

                    // Advertisements whose local name or device name ends in eight zeros are
                    // dropped before any matching.
                    if (title?.EndsWith("00000000") == true || scanResult.Device.Name?.EndsWith("00000000") == true)
                    {
                        return;
                    }

                    // Results are matched only against the Bluetooth group. When that group is
                    // missing or empty, the else branch ends the scan by disposing the
                    // subscription.
                    var deviceGrouping = GroupedDevices.Where(x => x.Key == ConnectionTechnology.Bluetooth).FirstOrDefault();

                    if (deviceGrouping != null && deviceGrouping.Count > 0)
                    {

                        var deviceList = deviceGrouping.Items;

                        if (deviceList != null && deviceList.Count > 0)
                        {
                            // A device matches when its stored ID equals the advertising
                            // peripheral's UUID; unmatched advertisements change nothing.
                            var deviceVM = deviceList.Where(dev => dev.Device.ID == scanResult.Device.Uuid).FirstOrDefault();

                            if (deviceVM != null)
                            {
                                var device = deviceVM.Device;

                                // The signal strength is written on every matching advertisement,
                                // which is the value SortBySignalStrength orders by. The busy
                                // indicator started by deviceAdded is turned off on the main
                                // thread.
                                deviceVM.Rssi = scanResult.Rssi;

                                Device.BeginInvokeOnMainThread(() => deviceVM.ActivityIndicatorIsRunning = false);

                                // The native handle is stored on the first sighting only, so a
                                // later connect can use it. A product-code mismatch below replaces
                                // it with the latest one.
                                if (((CyleRo)device).NativeDevice == null)
                                {
                                    ((CyleRo)device).NativeDevice = scanResult.Device;
                                }

                                // Fallback order: the advertised local name, then the peripheral's
                                // name, then the title stored from an earlier advertisement.
                                title = title ?? scanResult?.Device?.Name ?? ((CyleRo)device).AdvertisedTitle;

                                // The product code is the four characters at positions 6 to 9 of
                                // the advertised title. A missing title or one shorter than 10
                                // characters holds none, so it is not checked.
                                if ((title?.Length ?? 0) < 10)
                                    return;

                                // For example, the title abcdef0123 yields 0123.
                                var productCode = title.Substring(6, 4);

                                // A differing code marks the device with ListStatus "update" and
                                // stores the new title. When the user then selects it,
                                // bluetoothDeviceSelectedAsync reads both to offer re-adding the
                                // device.
                                if (!device.ProductCode.Equals(productCode))
                                {
                                    device.ListStatus = "update";
                                    ((CyleRo)device).NativeDevice = scanResult.Device;

                                    // The alarm image is posted only when the cell still shows a
                                    // different file image, so repeated advertisements do not
                                    // queue the same update again.
                                    if (deviceVM.ProductImage is FileImageSource fileImage && fileImage.File != "alarm_red.png")
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            deviceVM.ProductImage = "alarm_red.png";
                                            deviceVM.ProductImage = "alarm_red.png";
                                        });
                                    }

                                    ((CyleRo)device).AdvertisedTitle = title;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a Bluetooth group there is nothing to match, so the scan is
                        // ended.
                        _scanSub.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                // On a start failure the subscription is released. Only when the exception message
                // is exactly "There is already an existing scan" is a new scan subscribed. That
                // scan has no 60-second limit and no product-code check; it updates only RSSI and
                // the native handle.
                if (_scanSub != null)
                {
                    _scanSub.Dispose();
                }

                if (ex.Message == "There is already an existing scan")
                {
                    var cyleRoUUIDString = CyleRo.SERVICE_ID;

                    _scanSub = BluetoothLEManager.Instance
                    .StartBleScanAsync(cyleRoUUIDString, Device.RuntimePlatform)
                    .Finally(() =>
                    {                        
                        Device.BeginInvokeOnMainThread(() => IsScanning = false);
                    })
                    .Subscribe(scanResult =>
                    {
                        // With no Bluetooth group the list is null, and the result is not matched.
                        var deviceList = GroupedDevices.Where(x => x.Key == ConnectionTechnology.Bluetooth).FirstOrDefault()?.Items;

                        if (deviceList != null && deviceList.Count > 0)
                        {
                            var deviceVM = deviceList.Where(dev => dev.Device.ID == scanResult.Device.Uuid).FirstOrDefault();

                            if (deviceVM != null)
                            {
                                var device = deviceVM.Device;

                                deviceVM.Rssi = scanResult.Rssi;

                                if (((CyleRo)device).NativeDevice == null)
                                {
                                    ((CyleRo)device).NativeDevice = scanResult.Device;
                                }
                            }
                        }

                        this.Log().Debug("SCANNING");
                    });
                }

                // After either path the error is logged, the loading dialog hidden and IsScanning
                // cleared.
                logger.Error(ex, "Exception has been thrown when (start) scanning");
                UserDialogs.Instance.HideLoading();
                Device.BeginInvokeOnMainThread(() => IsScanning = false);
            }
        }

        /// <summary>
        /// Disposes the scan subscription when one was ever assigned and always asks the BLE
        /// manager to stop, so it is harmless to call with no scan running. The field is not
        /// cleared, so a later call disposes the same subscription again.
        /// </summary>
        public void StopScan()
        {
            if (_scanSub != null)
            {
                Device.BeginInvokeOnMainThread(() => IsScanning = false);
                _scanSub.Dispose();
            }
            // The manager is told to stop even when no subscription exists here, which also covers
            // a scan started from elsewhere.
            var blemanager = BluetoothLEManager.Instance;
            blemanager.StopScan();
        }

        /// <summary>
        /// Rebuilds GroupedDevices from the database for the selected segment, ordered by the
        /// stored sort. Only devices whose ConnectionType value equals SelectedSegmentIndex are
        /// kept, and the result replaces the bound collection on the main thread.
        /// </summary>
        private void UpdateDeviceList()
        {

            Func<BelteMex, Object> sorting;

            // The stored sort chooses both the key selector and the direction; the switch also
            // sets the matching direction flag so the next tap on that key reverses it.
            var sortType = _userDBService.GetMyDevicesListSorting(GlobalSettings.Instance.CurrentUser.Id);


            // Default, or any value not listed, sorts by title; default sets no direction flag.
            switch (sortType)
            {
                default:
                    sorting = s => s.Title;
                    break;
                case MyDevicesListSorting.TitleAscending:
                    sorting = s => s.Title;
                    _titleOrderedAscending = true;
                    break;
                case MyDevicesListSorting.TitleDescending:
                    sorting = s => s.Title;
                    _titleOrderedAscending = false;
                    break;
                case MyDevicesListSorting.CreationDateAscending:
                    sorting = s => s.CreationDate;
                    _creationDateOrderedAscending = true;
                    break;
                case MyDevicesListSorting.CreationDateDescending:
                    sorting = s => s.CreationDate;
                    _creationDateOrderedAscending = false;
                    break;
                case MyDevicesListSorting.ConnectionTypeAscending:
                    sorting = s => s.ConnectionType;
                    _connectionTypeOrderedAscending = true;
                    break;
                case MyDevicesListSorting.ConnectionTypeDescending:
                    sorting = s => s.ConnectionType;
                    _connectionTypeOrderedAscending = false;
                    break;
                case MyDevicesListSorting.SignalStrengthAscending:
                    sorting = s => s.Rssi;
                    _signalStrengthOrderedAscending = true;
                    break;
                case MyDevicesListSorting.SignalStrengthDescending:
                    sorting = s => s.Rssi;
                    _signalStrengthOrderedAscending = false;
                    break;

            }


            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> groupedData = new ObservableCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();
            
            var devices = _userDBService.GetDevices(GlobalSettings.Instance.CurrentUser.Id);

			// For example, with SelectedSegmentIndex 0 only devices whose ConnectionType has the
			// value 0 become cells.
			var viewModels = devices?.Where(x => (int)x.ConnectionType == SelectedSegmentIndex).Select(d => new BelteMexCellViewModel(d)).ToList();

			// A null or empty result clears the list, shows the empty-list label and stops the
			// refresh indicator.
			if (viewModels == null || viewModels.Count == 0)
            {
                Device.BeginInvokeOnMainThread(() => 
				{
                    GroupedDevices?.Clear();
                    DevicesListIsEmptyLabel = AppResources.DeviceListIsEmpty;
                    DeviceListIsRefreshing = false;
                });
                return;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => DevicesListIsEmptyLabel = "");
                // Default and the odd values (every ...Ascending member) take OrderBy here, and the
                // even ...Descending members take OrderByDescending.
                var sel = sortType == MyDevicesListSorting.Default || (int)sortType % 2 == 1;

                // For example, CreationDateDescending has the value 4 and 4 % 2 is 0, so devices
                // are ordered by CreationDate with OrderByDescending.
                if (sel)
                {
                    // GroupBy keeps the order of its source within each group, so ordering before
                    // grouping sorts every group. The query is lazy and is evaluated when the new
                    // collection is built on the main thread.
                    groupedData = viewModels.OrderBy(device => sorting((BelteMex)device.Device)).GroupBy(device => device.Device.ConnectionType)
					.Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
                }
                else
                {
                    groupedData = viewModels.OrderByDescending(device => sorting((BelteMex)device.Device)).GroupBy(device => device.Device.ConnectionType)
					.Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
                }
                // A new collection instance is assigned rather than refilled, so the view receives
                // a single property change for GroupedDevices.
                Device.BeginInvokeOnMainThread(() =>
                {                    
                    GroupedDevices?.Clear();
                    GroupedDevices = new ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>(groupedData);
                    DeviceListIsRefreshing = false;
                });
            }
            
        }

        /// <summary>
        /// Loads the stored sort into the picker label and arrow image. Each direction flag is set
        /// to the opposite of the stored direction, because picking that key toggles the flag
        /// before sorting. For example, stored TitleAscending sets the flag false, and picking
        /// Title flips it to true and sorts ascending. Default changes nothing.
        /// </summary>
        public void UpdateSorting()
        {
            var sortType = _userDBService.GetMyDevicesListSorting(GlobalSettings.Instance.CurrentUser.Id);

            switch (sortType)
            {
                default:
                    break;
                case MyDevicesListSorting.TitleAscending:
                    _titleOrderedAscending = false;
                    CurrentSortTypeString = AppResources.Title;
                    SortOrderButtonImage = "sort_up.png";
                    break;
                case MyDevicesListSorting.TitleDescending:
                    _titleOrderedAscending = true;
                    CurrentSortTypeString = AppResources.Title;
                    SortOrderButtonImage = "sort_down.png";
                    break;
                case MyDevicesListSorting.CreationDateAscending:
                    _creationDateOrderedAscending = false;
                    CurrentSortTypeString = AppResources.Date;
                    SortOrderButtonImage = "sort_up.png";
                    break;
                case MyDevicesListSorting.CreationDateDescending:
                    _creationDateOrderedAscending = true;
                    CurrentSortTypeString = AppResources.Date;
                    SortOrderButtonImage = "sort_down.png";
                    break;
                case MyDevicesListSorting.ConnectionTypeAscending:
                    _connectionTypeOrderedAscending = false;
                    CurrentSortTypeString = AppResources.ConnectionType;
                    SortOrderButtonImage = "sort_up.png";
                    break;
                case MyDevicesListSorting.ConnectionTypeDescending:
                    _connectionTypeOrderedAscending = true;
                    CurrentSortTypeString = AppResources.ConnectionType;
                    SortOrderButtonImage = "sort_down.png";
                    break;
                case MyDevicesListSorting.SignalStrengthAscending:
                    _signalStrengthOrderedAscending = false;
                    CurrentSortTypeString = AppResources.SignalStrength;
                    SortOrderButtonImage = "sort_up.png";
                    break;
                case MyDevicesListSorting.SignalStrengthDescending:
                    _signalStrengthOrderedAscending = true;
                    CurrentSortTypeString = AppResources.SignalStrength;
                    SortOrderButtonImage = "sort_down.png";
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the picker label; a label matching no entry does nothing. Each dispatch
        /// toggles that key's direction, so choosing the same key twice reverses the order.
        /// </summary>
        public void SortPickerItemPicked()
        {
            if(CurrentSortTypeString == SortingOptions[0])
            {
                SortByTitle();
            }
            else if (CurrentSortTypeString == SortingOptions[1])
            {
                SortByDate();
            }
            else if (CurrentSortTypeString == SortingOptions[2])
            {
                SortBySignalStrength();
            }
            else if (CurrentSortTypeString == SortingOptions[3])
            {
                // It is connection Type
                SortByConnectionType();
            }
        }

        /// <summary>
        /// Restores the snapshot before anything else, so the previous filter is undone; the "all"
        /// option then rebuilds the list from the database.
        /// </summary>
        private void FilterOptionPickedAsync()
        {
            GroupedDevices.Clear();
            foreach (var gDevs in _groupedDevicesCopy) 
            {
                GroupedDevices.Add(gDevs);
            }
            if (CurrentFilterOption == FilterOptions[0])
            {
                UpdateDeviceList();

            }
            // FilterValues is computed rather than stored, so the value picker only sees the new
            // option's values after this notification.
            this.RaisePropertyChanged(nameof(FilterValues));
        }

        /// <summary>
        /// Starts from the snapshot again, then applies the filter for the option's position in
        /// FilterOptions using the chosen value.
        /// </summary>
        private void FilterValuePickedAsync()
        {
            GroupedDevices.Clear();
            foreach (var gDevs in _groupedDevicesCopy) 
            {
                GroupedDevices.Add(gDevs);
            }
            if (CurrentFilterOption == FilterOptions[0])
            {
                UpdateDeviceList();

            }
            else if(CurrentFilterOption == FilterOptions[1])
            {
                FilterByProductCode(CurrentFilterValue);
            }
            else if(CurrentFilterOption == FilterOptions[2])
            {
                FilterByConnectionType(CurrentFilterValue);
            }
            else if(CurrentFilterOption == FilterOptions[3])
            {
                FilterByFirmware(CurrentFilterValue);
            }
        }

        /// <summary>
        /// Flattens the snapshot, keeps the devices with exactly this product code, sorts them by
        /// title ascending and regroups them by connection type. GroupedDevices is refilled in
        /// place rather than replaced, and no match leaves it empty.
        /// </summary>
        private void FilterByProductCode(string productCode)
        {
            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();

            foreach (var group in _groupedDevicesCopy)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }

            // The query is lazy: Count and the loop below each evaluate it, and each evaluation
            // creates new group objects.
            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> groupedData = belteMexList
            .Where(device => device.Device.ProductCode == productCode)
            .OrderBy(device => device.Title).GroupBy(device => device.Device.ConnectionType)
            .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            
            GroupedDevices.Clear();

            if(groupedData.Count() != 0)
            {
                foreach (var data in groupedData)
                {
                    GroupedDevices.Add(data);
                }
            }
            // The applied value is written back to CurrentFilterValue.
            CurrentFilterValue = productCode;
        }

        /// <summary>
        /// Same steps as FilterByProductCode, matching the device's Firmware string exactly.
        /// </summary>
        private void FilterByFirmware(string firmwareVersion)
        {
            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in _groupedDevicesCopy)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> groupedData = belteMexList
            .Where(device => device.Device.Firmware == firmwareVersion)
            .OrderBy(device => device.Title).GroupBy(device => device.Device.ConnectionType)
            .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            
            GroupedDevices.Clear();

            if(groupedData.Count() != 0)
            {
                foreach (var data in groupedData)
                {
                    GroupedDevices.Add(data);
                }
            }
            CurrentFilterValue = firmwareVersion;
        }

        /// <summary>
        /// Same steps as FilterByProductCode, comparing the enum name of each device's
        /// ConnectionType with the given text, e.g. "Bluetooth".
        /// </summary>
        private void FilterByConnectionType(string connectionType)
        {
            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in _groupedDevicesCopy)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> groupedData = new ObservableCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();            
            
            groupedData = belteMexList
            .Where(device => device.Device.ConnectionType.ToString() == connectionType)
            .OrderBy(device => device.Title).GroupBy(device => device.Device.ConnectionType)
            .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
           
            GroupedDevices.Clear();

            if(groupedData.Count() != 0)
            {
                foreach (var data in groupedData)
                {
                    GroupedDevices.Add(data);
                }
            }
            CurrentFilterValue = connectionType;

        }

        /// <summary>
        /// Re-running the current picker choice toggles that key's direction flag, which reverses
        /// the order.
        /// </summary>
        private void SortOrderButtonClicked()
        {
            SortPickerItemPicked();
        }

        /// <summary>
        /// Sorts what is currently shown, so a search or filter result stays applied. The flag is
        /// toggled, the choice is written to GlobalSettings and the devices are regrouped. The
        /// arrow and label are updated on the main thread.
        /// </summary>
        private void SortByTitle()
        {
            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in GroupedDevices)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }
            // Toggling before ordering means the first tap after a false flag sorts ascending.
            _titleOrderedAscending = !_titleOrderedAscending;

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> grouped;

            if (_titleOrderedAscending)
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.TitleAscending;
                grouped = belteMexList.OrderBy(device => device.Title).GroupBy(device => device.Device.ConnectionType)
					.Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }
            else
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.TitleDescending;
                grouped = belteMexList.OrderByDescending(device => device.Title).GroupBy(device => device.Device.ConnectionType)
					.Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }

            // Clearing first is harmless because the lazy query reads the local belteMexList, not
            // GroupedDevices. ToList then realises it inside the main-thread callback.
            GroupedDevices.Clear();
            Device.BeginInvokeOnMainThread(() =>
            {
                GroupedDevices.Clear();
                foreach (var item in grouped.ToList()) GroupedDevices.Add(item);
                SortOrderButtonImage = _titleOrderedAscending ? "sort_up.png" : "sort_down.png";
                CurrentSortTypeString = AppResources.Title;
            });
        }

        /// <summary>
        /// Same pattern as SortByTitle, ordering by the device's CreationDate.
        /// </summary>
        private void SortByDate()
        {
            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in GroupedDevices)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }
            _creationDateOrderedAscending = !_creationDateOrderedAscending;

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> grouped = new ObservableRangeCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();
            
            if (_creationDateOrderedAscending)
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.CreationDateAscending;
                grouped = belteMexList.OrderBy(device => device.Device.CreationDate)
                .GroupBy(device => device.Device.ConnectionType)
                .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }
            else
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.CreationDateDescending;
                grouped = belteMexList.OrderByDescending(device => device.Device.CreationDate)
                .GroupBy(device => device.Device.ConnectionType)
                .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }

            GroupedDevices.Clear();
            Device.BeginInvokeOnMainThread(() =>
            {
                GroupedDevices.Clear();
                foreach (var item in grouped.ToList()) GroupedDevices.Add(item);
                SortOrderButtonImage = _creationDateOrderedAscending ? "sort_up.png" : "sort_down.png";
                CurrentSortTypeString = AppResources.Date;
            });

            this.Log().Debug("SORT BY DATE");
        }

        /// <summary>
        /// Same pattern as SortByTitle, ordering by the cell's Rssi, which scan results keep
        /// updating.
        /// </summary>
        private void SortBySignalStrength()
        {

            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in GroupedDevices)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }
            _signalStrengthOrderedAscending = !_signalStrengthOrderedAscending;

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> grouped = new ObservableCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();
            
            if (_signalStrengthOrderedAscending)
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.SignalStrengthAscending;
                grouped = belteMexList.OrderBy(device => device.Rssi)
                .GroupBy(device => device.Device.ConnectionType)
                .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }
            else
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.SignalStrengthDescending;
                grouped = belteMexList.OrderByDescending(device => device.Rssi)
                .GroupBy(device => device.Device.ConnectionType)
                .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }

            GroupedDevices.Clear();
            Device.BeginInvokeOnMainThread(() =>
            {
                GroupedDevices.Clear();
                foreach (var item in grouped.ToList()) GroupedDevices.Add(item);
                SortOrderButtonImage = _signalStrengthOrderedAscending ? "sort_up.png" : "sort_down.png";
                CurrentSortTypeString = AppResources.SignalStrength;
            });

            this.Log().Debug("SORT BY DATE");
        }

        /// <summary>
        /// The order key and the group key are the same here, so the direction only changes the
        /// order of the groups. Unlike the other sort methods, the list is cleared only inside the
        /// main-thread callback.
        /// </summary>
        private void SortByConnectionType()
        {
            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in GroupedDevices)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }

            _connectionTypeOrderedAscending = !_connectionTypeOrderedAscending;

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> grouped = new ObservableCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();

            if (_connectionTypeOrderedAscending)
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.ConnectionTypeAscending;
                grouped = belteMexList.OrderBy(device => device.Device.ConnectionType)
                .GroupBy(device => device.Device.ConnectionType)
                .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }
            else
            {
                GlobalSettings.Instance.MyDevicesListSorting = MyDevicesListSorting.ConnectionTypeDescending;
                grouped = belteMexList.OrderByDescending(device => device.Device.ConnectionType)
                .GroupBy(device => device.Device.ConnectionType)
                .Select(deviceGroup => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(deviceGroup.Key, deviceGroup));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                GroupedDevices.Clear();
                foreach (var item in grouped.ToList()) GroupedDevices.Add(item);
                SortOrderButtonImage = _connectionTypeOrderedAscending ? "sort_up.png" : "sort_down.png";
                CurrentSortTypeString = AppResources.ConnectionType;
            });

            this.Log().Debug("SORT BY DATE");
        }

        /// <summary>
        /// Opening snapshots the shown groups, records the stored sort and shows and focuses the
        /// bar. Closing hides it and restores the snapshot, which discards any search result.
        /// </summary>
        private void SearchToolBarButton_Clicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (SearchbarIsVisible)
                {
                    SearchBarFocused = false;
                    SearchbarIsVisible = false;
                    GroupedDevices.Clear();
                    foreach (var gDevs in _groupedDevicesCopy) GroupedDevices.Add(gDevs);
                }
                else
                {
                    // The snapshot has to be taken before the bar becomes visible, since every
                    // text change filters from it.
                    var cD = _userDBService.GetMyDevicesListSorting(GlobalSettings.Instance.CurrentUser.Id);
                    _groupedDevicesCopy.Clear();
                    foreach (var gDevs in GroupedDevices)
                    {
                        _groupedDevicesCopy.Add(gDevs);
                    }
                    CurrentSortType = cD;
                    SearchbarIsVisible = true;
                    SearchBarFocused = true;
                }
            });
        }

        /// <summary>
        /// Only opening the panel reloads the stored sort; closing just hides it.
        /// </summary>
        private void SortingToolBarButton_Clicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SortingIsVisible = !SortingIsVisible;
                if (SortingIsVisible)
                {
                    UpdateSorting();
                }
            });
        }

        /// <summary>
        /// Same open and close pattern as the search bar, without changing focus.
        /// </summary>
        private void FilterToolBarButton_Clicked()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (FilterIsVisible)
                {
                    FilterIsVisible = false;
                    GroupedDevices.Clear();
                    foreach (var gDevs in _groupedDevicesCopy)
                    {
                        GroupedDevices.Add(gDevs);
                    }
                }
                else
                {
                    FilterIsVisible = true;
                    _groupedDevicesCopy.Clear();
                    foreach (var gDevs in GroupedDevices)
                    {
                        _groupedDevicesCopy.Add(gDevs);
                    }
                }
            });

        }

        /// <summary>
        /// Submitting runs the same filter as a text change.
        /// </summary>
        private void SearchBar_Search()
        {
            this.Log().Debug("Search!!!");
            SearchBar_OnTextChanged();
        }

        /// <summary>
        /// Filters the snapshot by a case-insensitive substring of the cell Title and lists matches
        /// newest first, grouped by connection type. For example, "ab" matches "Lab 2".
        /// </summary>
        private void SearchBar_OnTextChanged()
        {
            // A null text becomes empty, and every title contains the empty string, so all
            // snapshot devices are listed.
            if (SearchedText == null)
            {
                SearchedText = "";
            }

            ObservableCollection<BelteMexCellViewModel> belteMexList = new ObservableCollection<BelteMexCellViewModel>();
            foreach (var group in _groupedDevicesCopy)
            {
                foreach (var device in group)
                {
                    belteMexList.Add(device);
                }
            }

            IEnumerable<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>> grouped = new ObservableCollection<DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>>();
            
            grouped = belteMexList.Where(d => d.Title.Contains(SearchedText, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(d => d.Device.CreationDate)
            .GroupBy(g => g.Device.ConnectionType)
            .Select(p => new DeviceGrouping<ConnectionTechnology, BelteMexCellViewModel>(p.Key, p));


            // The clear happens at once, but each group is added in its own main-thread callback.
            GroupedDevices.Clear();
            if (grouped.Count() != 0)
            {
                foreach (var item in grouped)
                {
                    Device.BeginInvokeOnMainThread(() => GroupedDevices.Add(item));
                }
            }
        }

        private void SearchBar_Focused()
        {

        }

        private void SearchBar_Unfocused()
        {
        }

        /// <summary>
        /// Stops scanning before opening anything, then routes by cell. Cells showing the file
        /// images icon.png or language.png open the gateway pages, master devices connect and open
        /// master management, and all others go through GoToTabbedPageAsync.
        /// </summary>
        public async Task Item_Selected(BelteMexCellViewModel selectedItem)
        {
            UserDialogs.Instance.ShowLoading();
            StopScan();
            if (_rssiUpdateSub != null)
            {
                _rssiUpdateSub.Dispose();
            }

            // The match is on the image source's ToString text, "File: " followed by the file
            // name.
            if (selectedItem.ProductImage.ToString() == "File: icon.png")
            {
                var orfvm = new GatewayBasicSettingsViewModel(null, null, null, null);
                HostScreen.Router.Navigate.Execute(orfvm).ObserveOn(MainThreadScheduler).Subscribe();
                UserDialogs.Instance.HideLoading();

            }
            else if (selectedItem.ProductImage.ToString() == "File: language.png")
            {
                var orfvm = new GatewayConnectedDevicesViewModel(null, null, null);
                HostScreen.Router.Navigate.Execute(orfvm).ObserveOn(MainThreadScheduler).Subscribe();
                UserDialogs.Instance.HideLoading();
            }
            else if (selectedItem.Device.IsMaster)
            {
                // A master device is connected first, and the navigation stack is reset only on
                // success; failure hides the loading dialog and shows an alert.
                var deviceService = selectedItem.Device.getDeviceService();
                var connected = await deviceService.ConnectAsync();
                if (connected)
                {
                    var mbMasterMgmtViewModel = new MbMasterMgmtViewModel(deviceService, null, null, null);
                    HostScreen.Router.NavigateAndReset.ThrownExceptions.Subscribe(exc => this.Log().Debug(exc, "Excetipn when navigation"));
                    HostScreen.Router.NavigateAndReset.Execute(mbMasterMgmtViewModel).ObserveOn(MainThreadScheduler).Subscribe();
                    UserDialogs.Instance.HideLoading();
                    
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(AppResources.CouldNotConnect);
                }
            }
            else
            {
                await GoToTabbedPageAsync(selectedItem.Device);
            }
        }

        /// <summary>
        /// Chooses the connect path by connection technology; MQTT does nothing. The catch only
        /// covers code awaited here: the default branch connects inside a posted main-thread
        /// callback, and failures there do not reach it.
        /// </summary>
        public async Task GoToTabbedPageAsync(IBelteMex selectedDevice)
        {
            try
            {
                switch (selectedDevice.ConnectionType)
                {
                    case ConnectionTechnology.Bluetooth:
                        await bluetoothDeviceSelectedAsync(selectedDevice);
                        break;
                    case ConnectionTechnology.WiFi:
                        await wifiDeviceSelectedAsync(selectedDevice);
                        break;
                    case ConnectionTechnology.Simulator:
                        await simulatorDeviceSelectedAsync(selectedDevice);
                        break;
                    case ConnectionTechnology.MQTT:
                        break;

                    // After a successful connect, access level, device parameters and holding
                    // register 4 are read before the tabbed page replaces the navigation stack. A
                    // failed connect shows an alert and restarts scanning.
                    default:
                        {
                            var deviceService = selectedDevice.getDeviceService();
                            deviceService = selectedDevice.getDeviceService();

                            Device.BeginInvokeOnMainThread(async() =>
                            {
                                if (await deviceService.ConnectAsync())
                                {
                                    await deviceService.GetAccessLevelAsync();
                                    await deviceService.GetDeviceParameter();
                                    await deviceService.GetSingleHoldingRegisterAsync(4);

                                    var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                                    HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();
                                }
                                else
                                {
                                    logger.Error("Could not connect");
                                    UserDialogs.Instance.Alert(AppResources.ErrorConnectDeviceNetwork);
                                    UserDialogs.Instance.HideLoading();
                                    await StartBackgroundScanAsync();
                                }
                            });
                            
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                this.Log().Debug(ex, "Exception when going to tabbed page");
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(AppResources.ErrorConnectDevice);
            }
        }

        /// <summary>
        /// Connects first when the device is not yet connected, then does the same three reads and
        /// resets navigation to the tabbed page.
        /// </summary>
        private async Task simulatorDeviceSelectedAsync(IBelteMex selectedDevice)
        {
            var deviceService = selectedDevice.getDeviceService();
            if(selectedDevice.Connected)
            {
                await deviceService.GetAccessLevelAsync();
                await deviceService.GetDeviceParameter();
                await deviceService.GetSingleHoldingRegisterAsync(4);

                var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();
            }
            else
            {
                // The connect result is not checked before the reads that follow.
                var result = await deviceService.ConnectAsync();

                await deviceService.GetAccessLevelAsync();
                await deviceService.GetDeviceParameter();
                await deviceService.GetSingleHoldingRegisterAsync(4);

                var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();
            }
        }

        /// <summary>
        /// Needs WiFi among the phone's active connection types. An already connected device skips
        /// connecting. Otherwise another connected WiFi device in the list must be disconnected
        /// first, and the tabbed page opens once connecting succeeds.
        /// </summary>
        private async Task wifiDeviceSelectedAsync(IBelteMex selectedDevice)
        {
            Plugin.Connectivity.Abstractions.ConnectionType type = Plugin.Connectivity.Abstractions.ConnectionType.WiFi;
            if(CrossConnectivity.Current.ConnectionTypes.Contains(type) == false)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.ActivateWiFi);
                return;
            }

            var deviceService = selectedDevice.getDeviceService();

            // An existing connection goes straight to the reads and navigation, with no check for
            // other connected devices.
            if (selectedDevice.Connected)
            {
                await deviceService.GetAccessLevelAsync();
                await deviceService.GetDeviceParameter();
                await deviceService.GetSingleHoldingRegisterAsync(4);

                var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();
                return;
            }

            // Only one WiFi device may be connected at a time: another connected device with a
            // different ID has to be disconnected after confirmation. Cancelling or a failed
            // disconnect ends without connecting.
            var cyleRoGroupingCheckedDevice = GroupedDevices.Where(x => x.Key == ConnectionTechnology.WiFi)
			.FirstOrDefault();
            if (cyleRoGroupingCheckedDevice != null && cyleRoGroupingCheckedDevice.Count > 0)
            {
                var devList = cyleRoGroupingCheckedDevice.Items;
                if(devList != null && devList.Count != 0 )
                {
                    var connectedDevice = devList.Where(deviceInList => deviceInList.Device.Connected && deviceInList.Device.ID != selectedDevice.ID).FirstOrDefault();
                    if(connectedDevice != null)
                    {
                        if(await UserDialogs.Instance.ConfirmAsync(AppResources.AlreadyConnectedDisconnectFirst, AppResources.AlreadyConnected, AppResources.DisconnectAndConnectWithSelected, AppResources.Cancel))
                        {
                            if(await connectedDevice.Device.getDeviceService().DisconnectDeviceAsync() == false)
                            {
                                await UserDialogs.Instance.AlertAsync(AppResources.CouldNotDisconnect, AppResources.DisconnectFailed);
                                return;
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                    }
                }
            }

            // A new connection goes directly to the tabbed page, without the three reads done on
            // the other paths.
            UserDialogs.Instance.ShowLoading();

            if (await deviceService.ConnectAsync())
            {

                var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();
            }

            else
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(AppResources.ErrorConnectDevice);
            }
        }

        /// <summary>
        /// Makes sure the adapter is on, waiting 50 ms more if needed, and does nothing further
        /// when it stays off. A device flagged "update" by the scan is offered for re-adding. Any
        /// other device connects, authenticates with its saved PIN and opens the tabbed page.
        /// </summary>
        private async Task bluetoothDeviceSelectedAsync(IBelteMex selectedDevice)
        {
            try
            {
                UserDialogs.Instance.HideLoading();

                // tryToActivateBluetoothAsync may only prompt, so the adapter is checked again
                // afterwards, and nothing happens when it is still off.
                if (BluetoothLEManager.Instance.AdapterEnabled() is false)
                {
                    await tryToActivateBluetoothAsync();
                }

                if (BluetoothLEManager.Instance.AdapterEnabled() is false)
                {
                    await Task.Delay(50);
                }

                if (BluetoothLEManager.Instance.AdapterEnabled() is true)
                {
                    // The flag comes from a product-code mismatch seen by the scan. Confirming
                    // removes the stored device and starts authentication for a new CyleRo built
                    // from the advertised title, native handle and the menu for the new code.
                    if (selectedDevice.ListStatus == "update")
                    {
                        UserDialogs.Instance.HideLoading();

                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.AddOnModuleChangedMessage, AppResources.AddOnModuleChanged, AppResources.OK, AppResources.Cancel))
                        {
                            _userDBService.RemoveDevice(GlobalSettings.Instance.CurrentUser.Id, selectedDevice);

                            // AdvertisedTitle is only stored on this path after the scan has
                            // checked that the title has at least 10 characters, so the substring
                            // is in range.
                            var deviceMenuProductCode = ((CyleRo)selectedDevice).AdvertisedTitle.Substring(6, 4);

                            DeviceMenuMainItem deviceMainMenuItem = new BelteMexLoadMenuManager().GetDeviceMainMenuItem(deviceMenuProductCode);
                            await GoToAuthenticationAsync(new CyleRo(((CyleRo)selectedDevice).AdvertisedTitle, ((CyleRo)selectedDevice).NativeDevice, deviceMainMenuItem));
                            
                        }

                        UserDialogs.Instance.HideLoading();

                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading();

                        var deviceService = selectedDevice.getDeviceService();

                        // ConfigureAwait(false) lets the code after this await continue on a
                        // thread-pool thread, so the dialogs and router calls that follow may run
                        // off the main thread.
                        if (await deviceService.ConnectAsync().ConfigureAwait(false))
                        {
                            // The PIN is stored under the device ID's string form, and the PIN
                            // change below writes to the same key.
                            var savedPin = CrossSecureStorage.Current.GetValue(selectedDevice.ID.ToString());

                            if (savedPin != null)
                            {
                                var authenticated = await deviceService.AuthenticateDevice(savedPin);

                                // One retry after 250 ms is made before the saved PIN counts as
                                // rejected.
                                if (!authenticated)
                                {
                                    this.Log().Debug("Try authenticating again");
                                    await Task.Delay(250);
                                    authenticated = await deviceService.AuthenticateDevice(savedPin);
                                }

                                if (authenticated)
                                {
                                    await deviceService.GetAccessLevelAsync().ConfigureAwait(false);
                                    await deviceService.GetDeviceParameter().ConfigureAwait(false);
                                    await deviceService.GetSingleHoldingRegisterAsync(4).ConfigureAwait(false);

                                    var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                                    HostScreen.Router.NavigateAndReset.ThrownExceptions.Subscribe(exc => this.Log().Debug(exc, "Excetipn when navigation"));

                                    // The loading dialog stays up while navigation runs and is
                                    // hidden when the using block disposes it.
                                    using (UserDialogs.Instance.Loading())
                                    {
                                        await HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler);
                                    }
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();

                                    // On a rejected PIN the user may enter a new one. Only a PIN
                                    // the device accepts is saved and the device upserted; a
                                    // refusal, cancel or invalid PIN disconnects.
                                    if (await UserDialogs.Instance.ConfirmAsync( AppResources.ChangeSavedPINQuestion,AppResources.ErrorAuthenticateDevice + "\n" +AppResources.PINChangedMaybe, AppResources.OK, AppResources.Cancel))
                                    {
                                        PromptConfig configPrompt = new PromptConfig();
                                        configPrompt.InputType = Acr.UserDialogs.InputType.Number;
                                        configPrompt.CancelText = AppResources.No;
                                        configPrompt.OkText = AppResources.Yes;
                                        // The prompt is numeric and limited to four characters.
                                        configPrompt.MaxLength = 4;
                                        configPrompt.Title = AppResources.ChangePIN;

                                        var result = await UserDialogs.Instance.PromptAsync(configPrompt);

                                        if (result.Ok)
                                        {
                                            UserDialogs.Instance.ShowLoading();
                                            if (await deviceService.AuthenticateDevice(result.Value))
                                            {
                                                CrossSecureStorage.Current.SetValue(deviceService.GetDevice().ID.ToString(), result.Value);
                                                _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, deviceService.GetDevice());

                                                var tabbedDeviceViewModel = new TabbedDeviceViewModel(deviceService, null, null, null);
                                                HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();

                                                UserDialogs.Instance.HideLoading();

                                            }
                                            else
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await UserDialogs.Instance.AlertAsync(AppResources.PINnotValid);

                                                await deviceService.DisconnectDeviceAsync();
                                            }
                                        }
                                        else
                                        {
                                            await deviceService.DisconnectDeviceAsync();
                                        }
                                    }

                                    else
                                    {
                                        await deviceService.DisconnectDeviceAsync();
                                    }
                                }
                            }
                            else
                            {
                                // Without a saved PIN the device is disconnected again after the
                                // alert.
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.Alert("PIN is null or empty");
                                await deviceService.DisconnectDeviceAsync();
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert(AppResources.ErrorConnectDevice);
                            await deviceService.DisconnectDeviceAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error when clicking on Bluetooth Button ");
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(AppResources.ErrorConnectDevice);
            }
        }

        /// <summary>
        /// Tries to get Bluetooth usable. On Android, location permission comes first: it is
        /// explained, requested and, if still refused, the app settings are offered and the method
        /// returns. iOS can only point to the phone settings. Android can switch Bluetooth on and
        /// then waits 500 ms. Exceptions are only logged, so callers must check the adapter again.
        /// </summary>
        private async Task tryToActivateBluetoothAsync()
        {
            try
            {
                var mobileDeviceManager = DependencyService.Get<IMobileDeviceManager>();


                // On Android a refused permission ends here, before any attempt to enable
                // Bluetooth.
                if (Device.RuntimePlatform == "Android")
                {
                    var locationPermissonStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    if (locationPermissonStatus != PermissionStatus.Granted)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.LocationForBleScanAndConnectNeededMessage, okText: AppResources.OK);
                        locationPermissonStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }

                    if (locationPermissonStatus != PermissionStatus.Granted)
                    {
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.GoToSettingsQuestion, AppResources.LocationPermissionNeeded, AppResources.OK, AppResources.Cancel))
                        {
                            mobileDeviceManager.GoToAppSettings();
                        }
                        return;
                    }
                }

                if (Device.RuntimePlatform == "iOS")
                {
                    if (!mobileDeviceManager.IsBluetoothEnabled())
                    {
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.EnableBluetoothInSettingsQuestion, AppResources.ActivateBluetooth, AppResources.Settings, AppResources.Cancel))
                        {
                            mobileDeviceManager.GoToSmartphoneSettings();
                        }
                        return;
                    }
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    if (!mobileDeviceManager.IsBluetoothEnabled())
                    {
                        if (await UserDialogs.Instance.ConfirmAsync(AppResources.ActivateBluetoothQuestion, AppResources.ActivateBluetooth, AppResources.OK, AppResources.Cancel))
                        {
                            UserDialogs.Instance.ShowLoading();
                            if (!mobileDeviceManager.EnableBluetooth())
                            {
                                await UserDialogs.Instance.AlertAsync(AppResources.BluetoothCantBeActivated);
                                return;
                            }

                            // The 500 ms pause gives the adapter time to come up before the caller
                            // checks AdapterEnabled.
                            await Task.Delay(500);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error when clicking on Bluetooth Button ");

            }
        }

        /// <summary>
        /// Both Firmware and BLEVersion must parse as plain decimals in the invariant culture. For
        /// example, "1.5" parses, but "1,5" fails because invariant culture uses a point, and "-1"
        /// fails because no sign is allowed. A failure alerts and goes nowhere; otherwise the
        /// product code chooses barcode scanning or PIN entry.
        /// </summary>
        private async Task GoToAuthenticationAsync(CyleRo selectedDevice)
        {

            //Firmware and Bleversion equal a number
            var firmware = double.TryParse(selectedDevice.Firmware, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double firmwareVersion);
            var bleVersion = double.TryParse(selectedDevice.BLEVersion, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out double bleVersionNumber);

            if (!firmware)
            {
                logger.Error("Firmware Version " + selectedDevice.Firmware + " couldn't be parsed");
                await UserDialogs.Instance.AlertAsync(AppResources.InvalidDeviceVersion);
            }
            else if (!bleVersion)
            {
                logger.Error("Ble Version " + selectedDevice.BLEVersion + " couldn't be parsed");
                await UserDialogs.Instance.AlertAsync(AppResources.InvalidBleVersion);
            }
            else
            {
                // These four product codes open barcode scanning; all others open PIN
                // verification.
                if (selectedDevice.ProductCode == "0101" || selectedDevice.ProductCode == "0204" || selectedDevice.ProductCode == "0205" || selectedDevice.ProductCode == "0303")
                {
                    var scanBarcodeVM = new ScanBarcodeViewModel(selectedDevice, null, null, null);
                    await HostScreen.Router.Navigate.Execute(scanBarcodeVM).ObserveOn(MainThreadScheduler);
                }
                else
                {
                    var verifyPinVM = new VerifyPinViewModel(selectedDevice, null, null, null);
                    await HostScreen.Router.Navigate.Execute(verifyPinVM).ObserveOn(MainThreadScheduler);
                }
            }
        }

        /// <summary>
        /// Needs a mobile gateway set on the current user; without one, the user may open the IoT
        /// settings page in its setup mode. With a gateway and a non-null AuthResponseMsg, the
        /// device is looked up by serial number, and the settings page gets either the found device
        /// or the local one.
        /// </summary>
        private async Task onCloudAsync(BelteMexCellViewModel sender)
        {
            var device = sender.Device as BelteMex;
            if (GlobalSettings.Instance.CurrentUser.MobileGateway == null)
            {
                if(await UserDialogs.Instance.ConfirmAsync("To upload data of the selected device, the mobile phone has to be set up as gateway", "Mobile gateway not set up", "set up as mobile Gateway", AppResources.Cancel))
                {
                    using (UserDialogs.Instance.Loading())
                    {
                        IoTDeviceGeneralSettingsViewModel iotdgsvm = new IoTDeviceGeneralSettingsViewModel(true, null, null, null, null, null);
                        await HostScreen.Router.Navigate.Execute(iotdgsvm).ObserveOn(MainThreadScheduler);
                    }
                }
                return;
            }
            else
            {
                using (UserDialogs.Instance.Loading())
                {
                    // The loading dialog covers the lookup and the navigation and is hidden when
                    // the using block ends.
                    if (sender.Device != null)
                    {
                        if (GlobalSettings.Instance.AuthResponseMsg != null)
                        {
                            // A null lookup result passes the local device to the settings page in
                            // the third argument instead of the second.
                            var dev = await new DeviceManagement().getDeviceByDeviceIdAsync(device.SerialNumber);

                            if (dev != null)
                            {
                                IoTDeviceGeneralSettingsViewModel iotdgsvm = new IoTDeviceGeneralSettingsViewModel(false, dev, null, null, null, null);
                                await HostScreen.Router.Navigate.Execute(iotdgsvm).ObserveOn(MainThreadScheduler);
                            }
                            else
                            {
                                IoTDeviceGeneralSettingsViewModel iotdgsvm = new IoTDeviceGeneralSettingsViewModel(false, null, sender.Device, null, null, null);
                                await HostScreen.Router.Navigate.Execute(iotdgsvm).ObserveOn(MainThreadScheduler);
                            }
                        }
                        else
                        {

                            await _userDialogs.AlertAsync("User is not logged in");
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Opens device settings with ConnectionTechnology.Bluetooth for every device, whatever its
        /// own technology.
        /// </summary>
        public async Task OnSettingsAsync(BelteMexCellViewModel sender)
        {
            var viewModel = new DeviceSettingsViewModel(sender.Device.getDeviceService(), ConnectionTechnology.Bluetooth, null, null, null);
            await HostScreen.Router.Navigate.Execute(viewModel).ObserveOn(MainThreadScheduler);
        }

        /// <summary>
        /// Deletes device from local db
        /// </summary>
        public async void OnDelete(BelteMexCellViewModel sender)
        {
            // Scanning is stopped before the confirmation dialog, whichever answer is given.
            if (_rssiUpdateSub != null)
            {
                _rssiUpdateSub.Dispose();
            }

            if (_scanSub != null)
            {                
                Device.BeginInvokeOnMainThread(() => IsScanning = false);
                _scanSub.Dispose();
                BluetoothLEManager.Instance.StopScan();
            }
            // Declining the dialog leaves the device in both the list and the database.
            var result = await UserDialogs.Instance.ConfirmAsync(AppResources.DeleteMyDeviceMessage, AppResources.Attention, AppResources.OK, AppResources.Abort);

            var belteMex = sender.Device as BelteMex;

            if (result)
            {
				UserDialogs.Instance.ShowLoading();

                if (belteMex.Connected)
                {
                    await belteMex.disconnect();
                }
                
                // The device's group must be present in the shown list, since First throws
                // InvalidOperationException otherwise. The cell is removed from that group before
                // the database entry is deleted.
                var cyleRoGroupingCheckedDevice = GroupedDevices.Where(x => x.Key == belteMex.ConnectionType).First();
                var device = cyleRoGroupingCheckedDevice.Where(x => x.Device.ID == belteMex.ID).FirstOrDefault();

                cyleRoGroupingCheckedDevice.Remove(device);
                _userDBService.RemoveDevice(GlobalSettings.Instance.CurrentUser.Id, belteMex);

                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// The home view model is resolved from Splat under HomeViewModel's full type name, and the
        /// navigation stack is reset to it.
        /// </summary>
        internal async Task OnBackButtonPressedAsync()
        {
            var homeScreen = Locator.Current.GetService<IRoutableViewModel>(typeof(HomeViewModel).FullName);
            HostScreen.Router.NavigateAndReset.Execute(homeScreen).ObserveOn(MainThreadScheduler).Subscribe();
        }
    }
}
