/*
 * Backs a device parameter tab: one segment tab per top-level device menu that has something to
 * show at the device's access level, and a list of the selected menu's submenus and parameters
 * below it. NavigationDeviceMenus is a path stack. Element 0 is the tab's top menu and the last
 * element is the menu on screen. It is the same collection instance as
 * App.currentParameterTabNavigationDeviceMenus, and App.currentParameterSegment holds the tab
 * index, so each activation rebuilds the tabs and reopens the same menu depth. Selecting a submenu
 * row pushes onto the path and the back command pops it, while selecting a holding-register
 * parameter navigates to a change page. Commands also save holding-register values to a CSV file
 * and open the load, visibility-settings and PIN pages.
 */
using System;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NLog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Controls;
using QuabeTro.Converters;
using QuabeTro.Helper;
using QuabeTro.Models;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public partial class ParameterTabViewModel : BaseViewModel
    {

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source of the device, its live access level, parameter reads and polling control; the
        /// constructor dereferences it, so despite the null default a service must be passed.
        /// </summary>
        private QuabeTro.Services.IDeviceService _deviceService;


        /// <summary>
        /// Turns a menu or parameter Name into display text; the same converted text is used as the
        /// tab label and later to find a tab's menu again by comparing labels.
        /// </summary>
        private GuidToStringConverter _guidConverter = new GuidToStringConverter();

        private int _accessLevel;

        /// <summary>
        /// Backing list of tab items; setupSegmentedStack clears and refills this same instance
        /// rather than replacing it.
        /// </summary>
        ObservableCollection<SegementedStackItem> _segmentedStackChildren = new ObservableCollection<SegementedStackItem>();

        /// <summary>
        /// Root device menu whose Menus become the tabs; re-read from CurrentDevice.DeviceMenu
        /// whenever the list is rebuilt.
        /// </summary>
        private DeviceMenuMainItem _menuMainItem;

        /// <summary>
        /// Last value handled by the SelectedParameterOrSubmenu subscription, used to ignore a
        /// repeated notification for the same row.
        /// </summary>
        private ParameterAndSubmenuViewModel _selectedParameterOrSubmenu;

        [Reactive]
        public partial bool ParameterAndSubMenusListIsRefreshing { get; set; } = false;
        [Reactive]
        public partial IBelteMex CurrentDevice { get; private set; }


        /// <summary>
        /// Menu path from the tab's top menu (index 0) down to the menu currently listed;
        /// generateBreadcrumb, BackNavigation_Clicked and createParameterListAsync all decide by
        /// its Count.
        /// </summary>
        [Reactive] public partial ObservableCollection<DeviceMenuItem> NavigationDeviceMenus { get; set; }
        [Reactive] public partial ObservableCollection<ParameterAndSubmenuViewModel> ParameterAndSubmenus { get; set; }
        public int AccessLevel { get; private set; }
        [Reactive] public partial int SegmentedControlWidth { get; set; } = 0;
        /// <summary>
        /// Despite the name this counts the tabs added in the current build and serves as the
        /// divisor for each tab's width.
        /// </summary>
        int _frameWidth;
        /// <summary>
        /// Index of the highlighted tab, mirrored into App.currentParameterSegment and used to
        /// index SegmentedStackChildren on back navigation.
        /// </summary>
        int selectedSegment;
        [Reactive]
        public partial bool BackNavigationButton { get; set; }
        [Reactive] public partial string Breadcrumb { get; set; }
        /// <summary>
        /// Exposes the app's screen height unchanged for binding.
        /// </summary>
        public int HeightList
        {
            get
            {
                return App.ScreenHeight;
            }
        }

        public ObservableCollection<SegementedStackItem> SegmentedStackChildren
        {
            get => _segmentedStackChildren;
            set
            {
                this.RaiseAndSetIfChanged(ref _segmentedStackChildren, value);
            }
        }
        int _selectedSegment;
        public int SelectedSegment
        {
            get => _selectedSegment;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedSegment, value);
            }
        }

        public IList<View> SegmentedStackChildrenViews { get; set; } = new List<View>();

        public ReactiveCommand<Unit, Unit> ParameterVisibilitySettings_ClickedCommand { get; }

        public ReactiveCommand<Unit, Unit> PINentry_ClickedCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveParameter_ClickedCommand { get; }
        public ReactiveCommand<Unit, Unit> LoadParameter_ClickedCommand { get; }

        // ICommand
        public ICommand BackNavigationClickedCommand { get => new Command(() => BackNavigation_Clicked()); }

        /// <summary>
        /// Each read builds a new Command; its parameter is the tapped tab Frame, handled by
        /// segmentTapped.
        /// </summary>
        public Command SegmentTappedCommand { get => new Command(segmentTapped); }

        /// <summary>
        /// The current selected Submenu or Parameter
        /// </summary>
        [Reactive]
        public partial ParameterAndSubmenuViewModel SelectedParameterOrSubmenu { get; set; }


        /// <summary>
        /// tabbed page content
        /// </summary>
        public ParameterTabViewModel(
                    QuabeTro.Services.IDeviceService deviceService = null,
                    IScheduler mainThreadScheduler = null,
                    IScheduler taskPoolScheduler = null,
                    IScreen hostScreen = null)
            : base("ParameterTab", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {

            // The two synchronous commands wrap async void handlers, so the command completes
            // before the navigation it starts.
            ParameterVisibilitySettings_ClickedCommand = ReactiveCommand.Create(() =>
            {
                ParameterVisibilitySettings_Clicked();
            });
            PINentry_ClickedCommand = ReactiveCommand.Create(() =>
            {
                PINentry_Clicked();
            });
            // Save and load are awaited inside the command, so each command stays busy until its
            // dialog or navigation finishes.
            SaveParameter_ClickedCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await SaveParameter_ClickedAsync();
            });
            LoadParameter_ClickedCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await LoadParameter_ClickedAsync();
            });

            NavigationDeviceMenus = new ObservableCollection<DeviceMenuItem>();
            // From here the view model works on the App-wide collection itself, so every push or
            // pop below also changes what the next activation restores.
            NavigationDeviceMenus = App.currentParameterTabNavigationDeviceMenus;
            ParameterAndSubmenus = new ObservableCollection<ParameterAndSubmenuViewModel>();
            BackNavigationButton = false;

            _deviceService = deviceService;

            // Device, root menu and access level are captured once here; later checks of
            // visibility use _deviceService.GetDevice() again for the live access level.
            CurrentDevice = deviceService.GetDevice();
            _menuMainItem = CurrentDevice.DeviceMenu;
            AccessLevel = CurrentDevice.AccessLevel;
            selectedSegment = App.currentParameterSegment;
            // Builds the tabs and fills the list for the stored segment before any activation
            // happens.
            setupSegmentedStack();

            //Updates the current showing Submenu or parameter
            this.WhenAnyValue(x => x.SelectedParameterOrSubmenu).Subscribe(paramOrSubMenu =>
            {
                // When ParameterItem_Selected resets the selection to null, this check lets the
                // null through, so the field is cleared and the same parameter row can be chosen
                // again.
                if (paramOrSubMenu == _selectedParameterOrSubmenu)
                    return;
                _selectedParameterOrSubmenu = paramOrSubMenu;
                if (_selectedParameterOrSubmenu != null)
                {
                    //Clicked on a submenu
                    if (!_selectedParameterOrSubmenu.IsParameter)
                    {
                        Submenu_Selected(_selectedParameterOrSubmenu.Submenu);
                    }
                    //Clicked on a Parameter
                    else if (_selectedParameterOrSubmenu.IsParameter)
                    {
                        ParameterItem_Selected(_selectedParameterOrSubmenu.Parameter);
                    }
                }
            });

            // On every activation the tab index and path are taken back from App, so a page
            // recreated after navigating away reopens at the same tab and submenu depth.
            this.WhenActivated(async (CompositeDisposable disposables) =>
            {
                selectedSegment = App.currentParameterSegment;
                NavigationDeviceMenus = App.currentParameterTabNavigationDeviceMenus;
                // Cleared here because setUpParamterList regenerates the breadcrumb only when the
                // restored path is deeper than the top menu.
                Breadcrumb = null;
                setupSegmentedStack();

                //Get the accesslevel of the device
                _accessLevel = await _deviceService.GetAccessLevelAsync();
            });
        }


        /// <summary>
        /// Creats and adds tab
        /// </summary>
        public void setupSegmentedStack()
        {
            // Clearing the same instance lets the bound view see the rebuild through collection
            // change events.
            _segmentedStackChildren.Clear();

            OSAppTheme theme = GlobalSettings.Instance.CurrentTheme;

            // Light theme: white tab background with a ZAblue border; the dark branch swaps to a
            // ZAgrayDark background with a white border.
            Color frameBackgorundColor = Color.White;
            Color frameBorderColor = (Color)Application.Current.Resources["ZAblue"];

            if (theme == OSAppTheme.Dark)
            {
                frameBackgorundColor = (Color)Application.Current.Resources["ZAgrayDark"];
                frameBorderColor = Color.White;
            }

            _frameWidth = 0;
            // A menu becomes a tab only if parameterAndSubMenusEmpty finds a visible row for it
            // and no tab with the same converted label exists yet, so two menus whose names
            // convert to the same text yield one tab.
            foreach (DeviceMenuItem menu in _menuMainItem.Menus)
            {
                string menuNametext = (string)_guidConverter.Convert(menu.Name, typeof(Guid), null, null);
                if (!parameterAndSubMenusEmpty(menu, _deviceService.GetDevice().AccessLevel)
                   && _segmentedStackChildren.FirstOrDefault(seg => seg.LabelText == menuNametext) == null)
                {
                    // _frameWidth counts the tabs added in this build. Once all tabs are added,
                    // each one gets an equal share of the screen width.
                    _frameWidth++;
                    QuabeTro.Models.SegementedStackItem stackItem = new QuabeTro.Models.SegementedStackItem()
                    {
                        IsActive = false,
                        LabelText = menuNametext,
                        LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                        FrameBackgroundColor = frameBackgorundColor,
                        FrameBorderColor = frameBorderColor,
                        //-20 for padding
                        FrameWidth = (App.ScreenWidth - (20)) / _frameWidth
                    };
                    _segmentedStackChildren.Add(stackItem);
                }
            }

            // With no tab added _frameWidth stays 0, but this loop then has no items, so the
            // division never runs.
            foreach (SegementedStackItem item in _segmentedStackChildren)
                item.FrameWidth = (App.ScreenWidth - (20)) / _frameWidth;

            selectedSegment = App.currentParameterSegment;

            // A stored segment index beyond the tab count falls back to the first tab. When no tab
            // is visible at all, no tab is selected.
            if (selectedSegment < _segmentedStackChildren.Count)
            {
                // The chosen tab is highlighted with a ZAblue background and white label, and its
                // menu is listed; the other tabs keep the blue text set at creation.
                _segmentedStackChildren[selectedSegment].FrameBackgroundColor = 
                     (Color)Application.Current.Resources["ZAblue"];
                _segmentedStackChildren[selectedSegment].LabelTextColor = Color.White;
                setUpParamterList(_segmentedStackChildren[selectedSegment].LabelText);
            }
            else if (_segmentedStackChildren.Count > 0)
            {
                _segmentedStackChildren[0].FrameBackgroundColor = 
                     (Color)Application.Current.Resources["ZAblue"];
                _segmentedStackChildren[0].LabelTextColor = Color.White;
                setUpParamterList(_segmentedStackChildren[0].LabelText);
            }

            // Refreshes the exposed access level from the cached device after the rebuild.
            AccessLevel = CurrentDevice.AccessLevel;
        }

        private void segmentTapped(object obj)
        {
            // Expects the tapped Frame to sit in a CustomSegmentedStack whose children are all
            // Frames with a Label as Content; the casts below depend on that.
            var segTapped = (obj as Frame);
            CustomSegmentedStack parent = segTapped.Parent as CustomSegmentedStack;
            string menuNametext = string.Empty;

            OSAppTheme theme = GlobalSettings.Instance.CurrentTheme;

            Color frameBackgroundColor = Color.White;

            if (theme == OSAppTheme.Dark)
            {
                frameBackgroundColor = (Color)Application.Current.Resources["ZAgrayDark"];
            }

            //Change the style of the frame
            foreach (Frame frame in parent.Children)
            {
                if (frame == segTapped)
                {
                    // Switching to another tab empties the path so setUpParamterList starts at
                    // that tab's top menu; tapping the current tab keeps the path and reloads the
                    // same depth.
                    if (selectedSegment != parent.Children.IndexOf(frame))
                    {
                        NavigationDeviceMenus.Clear();
                    }
                    // The tapped Frame's position among the view's children becomes the segment
                    // index, so the view's child order has to match SegmentedStackChildren.
                    selectedSegment = parent.Children.IndexOf(frame);
                    frame.BackgroundColor = (Color)Application.Current.Resources["ZAblue"];
                    Label segLabelItem = frame.Content as Label;
                    segLabelItem.TextColor = Color.White;


                    // The back button and breadcrumb reset is posted to the main thread rather
                    // than applied inline.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BackNavigationButton = false;
                        Breadcrumb = null;
                    });

                    //get the Label text
                    menuNametext = segLabelItem.Text;
                }
                else
                {
                    //reset the frame style
                    frame.BackgroundColor = frameBackgroundColor;
                    Label segLabelItem = frame.Content as Label;
                    segLabelItem.TextColor = (Color)Application.Current.Resources["ZAblue"];
                }
            }

            // Stored in App so the next activation reopens this tab and path.
            App.currentParameterSegment = selectedSegment;
            App.currentParameterTabNavigationDeviceMenus = NavigationDeviceMenus;

            setUpParamterList(menuNametext);
        }
        /// <summary>
        /// Lists the menu that belongs to the named tab: with an empty path the tab's top menu is
        /// listed and becomes the path root, otherwise the deepest menu on the existing path is
        /// listed again.
        /// </summary>
        public void setUpParamterList(string selctedSegmentName)
        {
            _menuMainItem = CurrentDevice.DeviceMenu;
            // add the regular categories and Submenus to the ListView
            for (int i = 0; i < _menuMainItem.Menus.Count; i++)
            {
                // The loop does not stop at a match; with two menus of the same converted name the
                // first becomes the root and the second match only reloads that same last menu.
                if ((String)_guidConverter.Convert(_menuMainItem.Menus[i].Name, typeof(Guid), null, null)
                        == selctedSegmentName)
                {
                    if (NavigationDeviceMenus.Count == 0)
                    {
                        // The list is built before the menu is pushed, so createParameterListAsync
                        // sees an empty path and leaves BackNavigationButton unchanged.
                        createParameterListAsync(_menuMainItem.Menus[i]);
                        NavigationDeviceMenus.Add(_menuMainItem.Menus[i]);
                    }
                    else
                    {
                        // A restored path deeper than its root also needs its breadcrumb text
                        // rebuilt.
                        if (NavigationDeviceMenus.Count > 1)
                            generateBreadcrumb();
                        createParameterListAsync(NavigationDeviceMenus.Last());
                    }
                }
            }
            _menuMainItem = CurrentDevice.DeviceMenu;
            App.currentParameterTabNavigationDeviceMenus = NavigationDeviceMenus;
        }



        /// <summary>
        /// Writes the device's holding-register values to a CSV file after permission, a
        /// confirmation, a file name prompt and, for an existing file, an overwrite confirmation;
        /// declining any step returns without writing.
        /// </summary>
        private async Task SaveParameter_ClickedAsync()
        {
            bool permission = await PermissionHelper.getStorageWritePermissionAsync();
            if (!permission)
                return;

            bool confirm = await UserDialogs.Instance.ConfirmAsync(
                            LanguageResources.AppResources.SaveCurrentParametersQuestion
                            , null
                            , LanguageResources.AppResources.OK
                            , LanguageResources.AppResources.Cancel);
            if (!confirm)
                return;

            try
            {
                // Default file name is the serial number with '/' replaced by '_' so it cannot act
                // as a path separator, e.g. "AB/12" becomes "AB_12"; without a serial number the
                // device title is used.
                string title = !string.IsNullOrWhiteSpace(CurrentDevice.SerialNumber) ?
                                            CurrentDevice.SerialNumber.Replace('/', '_')
                                            : CurrentDevice.Title;
                // While typing, each invalid file name character is replaced by '_' (e.g. "x/y"
                // becomes "x/y" with '_' in place of '/') and empty text is marked invalid;
                // MaxLength 27 plus ".csv" caps the name at 31 characters.
                PromptResult result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    InputType = InputType.Name,
                    Text = title,
                    Title = LanguageResources.AppResources.Filename,
                    OkText = LanguageResources.AppResources.OK,
                    CancelText = LanguageResources.AppResources.Cancel,
                    Placeholder = LanguageResources.AppResources.Filename,
                    MaxLength = 27,
                    OnTextChanged = (args) =>
                    {
                        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                        {
                            if (args.Value.Contains(c))
                            {
                                args.Value = args.Value.Replace(c, '_');
                            }
                        }
                        if (args.Value.Count() == 0)
                        {
                            args.IsValid = false;
                        }
                    }
                });
                if (!result.Ok)
                    return;

                string fileName = result.Text + ".csv";

                IDirectory fileManager = DependencyService.Get<IDirectory>();
                string paramsDir = fileManager.GetParamsDir();
                // An existing file of that name needs a second confirmation; Cancel aborts the
                // whole save.
                if (File.Exists(Path.Combine(paramsDir, fileName)))
                {
                    if (!await UserDialogs.Instance.ConfirmAsync(LanguageResources.AppResources.FileExists
                            , LanguageResources.AppResources.Attention
                            , LanguageResources.AppResources.Overwrite
                            , LanguageResources.AppResources.Cancel))
                        return;
                }

                string filePath = fileManager.CreatePathToFile(paramsDir, fileName);

                // Maps register address to value; Dictionary.Add throws on an address already
                // present, so function ranges must not overlap or the catch below logs the
                // exception and no file is written.
                Dictionary<ushort, ushort> parametersToSaveDict = new Dictionary<ushort, ushort>();

                List<ModbusFunction> functions = CurrentDevice.DeviceMenu.UserDataSet;
                foreach (ModbusFunction function in functions)
                {
                    switch (function.FunctionCode)
                    {
                        // Covers addresses StartAddress to StartAddress + RegisterCount - 1; e.g.
                        // StartAddress 100 and RegisterCount 4 give 100 to 103.
                        case 3: // read holding registers
                            // load from datastore
                            int collected = 0;
                            // Cached values are used first; if 100 to 103 are all in the data
                            // store collected reaches 4 and the device is not asked.
                            for (int addr = function.StartAddress; addr < function.StartAddress + function.RegisterCount; addr++)
                            {
                                if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey((ushort)addr))
                                {
                                    parametersToSaveDict.Add((ushort)addr, (ushort)CurrentDevice.DataStore.HoldingRegisters[(ushort)addr]);
                                    collected++;
                                }
                                else
                                {
                                    // A single address missing from the data store discards
                                    // the entries collected for this function, so the whole
                                    // function is read again from the device below.
                                    for (int a = function.StartAddress; a < addr; a++)
                                        parametersToSaveDict.Remove((ushort)a);
                                    collected = 0;
                                    break;
                                }
                            }
                            // device has not saved its data yet. get the parameters from the device.
                            if (collected == 0 || collected < function.RegisterCount)
                            {
                                List<ushort> paramList = await _deviceService.GetDeviceParameter(function);
                                // The device reply must have exactly RegisterCount values; a null
                                // or short reply shows the error alert and ends the save with no
                                // file written.
                                if (paramList != null && paramList.Count == function.RegisterCount)
                                {
                                    int i = 0;
                                    // The reply is indexed from 0 while the address starts at
                                    // StartAddress.
                                    for (int addr = function.StartAddress; addr < function.StartAddress + function.RegisterCount; addr++)
                                    {
                                        parametersToSaveDict.Add((ushort)addr, paramList[i]);
                                        i++;
                                    }
                                }
                                else
                                {
                                    //in keinem fall daten vorhanden
                                    await UserDialogs.Instance.AlertAsync(LanguageResources.AppResources.CouldntSaveParameters);
                                    return;
                                }
                            }
                            break;
                        case 4: // read input registers
                            break;
                        default:
                            break;
                    }
                    // Only a holding-register function cancels the save when the dictionary holds
                    // fewer entries than its RegisterCount. Input-register and unknown codes add no
                    // entries and are skipped.
                    if (function.FunctionCode == 3 && (parametersToSaveDict.Count == 0 || parametersToSaveDict.Count < function.RegisterCount))
                    {
                        //in keinem fall daten vorhanden
                        await UserDialogs.Instance.AlertAsync(LanguageResources.AppResources.CouldntSaveParameters);
                        return;
                    }
                }

                //Format: ParameterAddress;Value\r\n
                string fileContent = "";
                // Each entry becomes "address;value" in decimal followed by Environment.NewLine,
                // e.g. address 100 with value 5 gives the line "100;5".
                foreach (KeyValuePair<ushort, ushort> param in parametersToSaveDict)
                {
                    fileContent = fileContent
                        + param.Key.ToString() + ";"
                        + param.Value.ToString() + Environment.NewLine;
                }

                // WriteAllText replaces an existing file, matching the overwrite confirmation
                // above.
                File.WriteAllText(filePath, fileContent);

                // The toast names a different target folder on Android than on the other
                // platforms.
                if (Device.RuntimePlatform == Device.Android)
                    UserDialogs.Instance.Toast(LanguageResources.AppResources.ParametersSavedUnder + " Documntes/params");
                else
                    UserDialogs.Instance.Toast(LanguageResources.AppResources.ParametersSavedUnder + " QuabeTro/Parameter");

                LogHost.Log(this).Debug("File with FileName: " + fileName + "saved");
            }
            catch (Exception e)
            {
                // Any failure in the prompt, the device read or the file write is logged at Debug
                // level and swallowed; the user gets no message.
                LogHost.Log(this).Debug("Exception choosing file: " + e.ToString());
            }
        }
        private async Task LoadParameter_ClickedAsync()
        {
            // Without read permission the load page is not opened.
            bool permission = await PermissionHelper.getStorageReadPermissionAsync();

            if (!permission)
                return;

            ParameterSaveAndLoadViewModel paramSaveAndLoadViewModel = new ParameterSaveAndLoadViewModel(_deviceService);
            await HostScreen.Router.Navigate.Execute(paramSaveAndLoadViewModel).ObserveOn(
                MainThreadScheduler);
        }




        /// <summary>
        /// The static DisconnectAndExitTabbedDevice flag is cleared before each navigation away
        /// from this tab, here and in the PIN and parameter change paths.
        /// </summary>
        private async void ParameterVisibilitySettings_Clicked()
        {
            TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;
            LoadedParameterMenuViewModel loadedParameterMenuViewModel = new LoadedParameterMenuViewModel(_deviceService);
            await HostScreen.Router.Navigate.Execute(loadedParameterMenuViewModel).ObserveOn(MainThreadScheduler);
        }

        /// <summary>
        /// PIN and Authentication settings button
        /// </summary>
        private async void PINentry_Clicked()
        {

            // Simulator connections only get an alert; otherwise background parameter polling is
            // stopped before the PIN page opens.
            if (_deviceService.GetDevice().ConnectionType == ConnectionTechnology.Simulator)
                await UserDialogs.Instance.AlertAsync(LanguageResources.AppResources.NotSupportedInSimulator
                    , null
                    , LanguageResources.AppResources.OK);
            else
            {
                TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;
                _deviceService.StopBackgroundParameterPolling();
                PINentryViewModel pINentryViewModel = new PINentryViewModel(_deviceService);
                await HostScreen.Router.Navigate.Execute(pINentryViewModel).ObserveOn(MainThreadScheduler);
            }
        }


        /// <summary>
        /// On Submenu click event
        /// </summary>
        public void Submenu_Selected(
                DeviceMenuItem selectedSubmenu)
        {
            if (selectedSubmenu == null)
                return;

            NavigationDeviceMenus.Add(selectedSubmenu);
            App.currentParameterTabNavigationDeviceMenus = NavigationDeviceMenus;
            generateBreadcrumb();
            createParameterListAsync(selectedSubmenu);
        }
        /// <summary>
        /// On Parameter click event
        /// </summary>
        public async void ParameterItem_Selected( DeviceParameterItem parameter)
        {
            if (parameter == null)
                return;

            // Only holding-register parameters open the change page, and only when the parameter's
            // access level does not exceed the device's current one. Tapping any other parameter
            // does nothing but clear the selection.
            if (parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HOLDING)
            {
                int showParameterOnAccessLevel = parameter.AccessLevel;
                int currentAccessLevel = await _deviceService.GetAccessLevelAsync();
                if (showParameterOnAccessLevel <= currentAccessLevel)
                {
                    //go to the change parameter page
                    ParameterChangeItem itemToChange = new ParameterChangeItem();
                    itemToChange.ViewModel = this.GetType();
                    itemToChange.Parameter = parameter;
                    itemToChange.NavigationDeviceMenus = NavigationDeviceMenus;
                    itemToChange.DeviceService = _deviceService;

                    TabbedDeviceViewModel.DisconnectAndExitTabbedDevice = false;
                    // The change item carries this view model's type, the parameter, the current
                    // path collection and the device service to the change page.
                    ParameterChangeViewModel parameterCV = new ParameterChangeViewModel(itemToChange);

                    await HostScreen.Router.Navigate.Execute(parameterCV).ObserveOn(MainThreadScheduler);
                }
                else
                {
                    // The dialog's answer is not read; both buttons just close it.
                    await UserDialogs.Instance.ConfirmAsync(
                        LanguageResources.AppResources.ChangeAccessLevelMessage
                        , LanguageResources.AppResources.MissingAuthority
                        , "Ok"
                        , LanguageResources.AppResources.Cancel);
                }
            }
            // Resetting the selection fires the subscription with null, which clears the stored
            // row so the same row can be tapped again.
            SelectedParameterOrSubmenu = null;
        }
        /// <summary>
        /// redirect to back navigation page or manage internal navigation
        /// </summary>
        public void BackNavigation_Clicked()
        {
            if (NavigationDeviceMenus.Count > 0)
            {

                NavigationDeviceMenus.RemoveAt(NavigationDeviceMenus.Count - 1);


                if (NavigationDeviceMenus.Count == 1)
                {
                    Breadcrumb = null;
                    _menuMainItem = _deviceService.GetDevice().DeviceMenu;
                    // selectedSegment must index a tab in SegmentedStackChildren here; the label
                    // is matched against the converted menu names just as in setUpParamterList.
                    string selctedSegmentName = SegmentedStackChildren[selectedSegment].LabelText;
                    for (int i = 0; i < _menuMainItem.Menus.Count; i++)
                    {
                        if ((String)_guidConverter.Convert(_menuMainItem.Menus[i].Name, typeof(Guid), null, null) == selctedSegmentName)
                        {
                            createParameterListAsync(_menuMainItem.Menus[i]);
                            break;
                        }
                    }
                }
                else if (NavigationDeviceMenus.Count > 1)
                {
                    // Example: path [Root, A, B, C] popped to [Root, A, B] shows B with breadcrumb
                    // ".. / B".
                    generateBreadcrumb();
                    createParameterListAsync(NavigationDeviceMenus[NavigationDeviceMenus.Count - 1]);
                }
            }
            App.currentParameterTabNavigationDeviceMenus = NavigationDeviceMenus;

        }

        /// <summary>
        /// Produces "..", then " / name" for each path entry from the third onward; e.g. [Root, A,
        /// B, C] gives ".. / B / C", while a two-entry path gives just "..".
        /// </summary>
        public void generateBreadcrumb()
        {
            Breadcrumb = "..";
            foreach (DeviceMenuItem menu in NavigationDeviceMenus.Skip(2))
            {
                Breadcrumb = Breadcrumb + " / " + (string)_guidConverter.Convert(menu.Name, typeof(Guid), null, null);
            }
        }

        /// <summary>
        /// Adds all <b> received </b> <seealso cref="DeviceParameterItem"/> and <seealso cref="DeviceMenuItem"/>
        /// to the GUI
        /// </summary>
        /// <param name="menu"></param>
        public void createParameterListAsync(DeviceMenuItem menu)
        {
            // To indicate the User that a new List loads
            ParameterAndSubMenusListIsRefreshing = true;

            //Toggle the backNavigationButton
            if (NavigationDeviceMenus.Count == 1)
            {
                // Depth 1 (top menu) hides the back button and deeper paths show it; an empty path
                // leaves the button as it was.
                BackNavigationButton = false;
            }
            else if (NavigationDeviceMenus.Count > 1)
            {
                BackNavigationButton = true;
            }

            ParameterAndSubmenus.Clear();

            // isParam stays false, so submenu rows get IsParameter false and parameter rows get
            // !isParam, i.e. true.
            bool isParam = false;
            int currentDeviceAccesLevel = _deviceService.GetDevice().AccessLevel;
            // Adds Submenus
            foreach (DeviceMenuItem subMenu in menu.SubMenus)
            {
                // Submenus are listed first and only if some parameter below them is visible;
                // parameters follow, each carrying its PositionIndex.
                if (!SubMenuIsEmpty(subMenu, currentDeviceAccesLevel))
                {
                    ParameterAndSubmenus.Add(new ParameterAndSubmenuViewModel
                    {
                        Name = (String)_guidConverter.Convert(subMenu.Name, typeof(Guid), null, null),
                        Type = subMenu.GetType(),
                        Submenu = subMenu,
                        PositionIndex = subMenu.PositionIndex,
                        IsParameter = isParam,
                        ListItemTemplate = "SubmenuNavigation"
                    });
                }
            }


            // adds all Parameters
            foreach (DeviceParameterItem param in menu.Parameters)
            {
                if (param.ShowOnParameterTabPage)
                {
                    // Example: at device level 2 a parameter with AccessLevel 3 is hidden unless
                    // ShowOnLowerAccessLevel is set, in which case it is listed with NoData as its
                    // initial value.
                    if (param.ShowOnLowerAccessLevel || param.AccessLevel <= currentDeviceAccesLevel)
                    {
                        ParameterAndSubmenus.Add(new ParameterAndSubmenuViewModel
                        {
                            Name = (String)_guidConverter.Convert(param.Name, typeof(Guid), null, null),
                            Type = param.GetType(),
                            Submenu = null,
                            PositionIndex = param.PositionIndex,
                            Parameter = param,
                            ListItemTemplate = "Parameter",
                            RegisterItemValue = LanguageResources.AppResources.NoData,
                            RegisterItemValueIsVisible = true,
                            IsParameter = !isParam,
                            DeviceService = _deviceService,
                            CurrentAccessLevel = currentDeviceAccesLevel,
                        });
                    }
                }
            }
            ParameterAndSubMenusListIsRefreshing = false;
        }

        /// <summary>
        /// Recursiv method that checks if a submenu contains a parameter
        /// which is visvible on this TabbedPage and currentAccessLevel
        /// </summary>
        /// <param name="submenu">the sumbenu to check</param>
        /// <param name="accessLevel"></param>
        /// <returns></returns>
        public bool SubMenuIsEmpty(DeviceMenuItem submenu, int accessLevel)
        {
            if (submenu.Parameters.Count != 0)
            {
                foreach (DeviceParameterItem param in submenu.Parameters)
                {
                    if (param.ShowOnParameterTabPage)
                    {
                        if (param.ShowOnLowerAccessLevel || param.AccessLevel <= accessLevel)
                        {
                            return false;
                        }
                    }
                }
            }

            foreach (DeviceMenuItem submenu2 in submenu.SubMenus)
            {
                if (!SubMenuIsEmpty(submenu2, accessLevel))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Method that checks if a menu Item (e.g. Parawin item1) contain at least one parameter
        /// </summary>
        /// <param name="menu">the menu to check</param>
        /// <param name="accessLevel"></param>
        /// <returns></returns>
        public bool parameterAndSubMenusEmpty(DeviceMenuItem menu, int accessLevel)
        {
            var paramList = new ObservableCollection<ParameterAndSubmenuViewModel>();

            // Adds Submenus
            foreach (DeviceMenuItem subMenu in menu.SubMenus)
            {
                if (!SubMenuIsEmpty(subMenu, accessLevel))
                {
                    paramList.Add(new ParameterAndSubmenuViewModel
                    {
                        Name = (String)_guidConverter.Convert(subMenu.Name, typeof(Guid), null, null),
                        Type = subMenu.GetType(),
                        Submenu = subMenu,
                        IsParameter = false,
                        ListItemTemplate = "SubmenuNavigation"
                    });
                }
            }

            // adds all Parameters
            foreach (DeviceParameterItem param in menu.Parameters)
            {
                if (param.ShowOnParameterTabPage)
                {
                    if (param.ShowOnLowerAccessLevel || param.AccessLevel <= accessLevel)
                    {
                        paramList.Add(new ParameterAndSubmenuViewModel
                        {
                            Name = (String)_guidConverter.Convert(param.Name, typeof(Guid), null, null),
                            Type = param.GetType(),
                            Submenu = null,
                            Parameter = param,
                            ListItemTemplate = "Parameter",
                            RegisterItemValue = LanguageResources.AppResources.NoData,
                            RegisterItemValueIsVisible = true,
                            IsParameter = true,
                            DeviceService = _deviceService,
                            CurrentAccessLevel = accessLevel
                        });
                    }
                }
            }

            return paramList.Count == 0;
        }


        /// <summary>
        /// Only the back button is hidden when the page disappears; the path in App is kept for the
        /// next activation.
        /// </summary>
        internal void onDisappearing()
        {
            BackNavigationButton = false;
        }
    }
}
