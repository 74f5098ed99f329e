/*
 * Lets a user either toggle where one device parameter or submenu appears (dashboard, analysis and
 * parameter tabs) or change a parameter's value on the connected device. On activation the passed
 * ParameterChangeItem picks the mode from the type of the view model that opened the page, fills
 * device, menu and parameter fields, and works out the allowed range from literals, register
 * references or other parameters. Numeric input runs through ValidParameter, then
 * parameterValueEntry_Completed, then ChangeParameterTo. Enum input runs through
 * EnumListViewItem_Selected into the same ChangeParameterTo, which merges bit fields, writes the
 * holding register, reads it back and navigates back on success. Visibility toggles edit the
 * device's ParameterVisbilitySettings and upsert the device for the current user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmHelpers;
using NLog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Converters;
using QuabeTro.Extensions;
using QuabeTro.Helper;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Services.Database;

namespace QuabeTro.ViewModels
{
    /// <summary>
    /// Parameter Anzeige für Dashboard, Analyse und Parameter Tabs hinzufügen wird verwendet
    /// für das InputKit, Umkehrung hochzählen, Prozess ID ändern, Converter. 
    /// </summary>
    public partial class ParameterChangeViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from the ParameterChangeItem on activation; it stays null until then, so every
        /// method that uses it assumes activation ran with a non-null item.
        /// </summary>
        private IDeviceService _deviceService;
        private ParameterChangeItem _parameterVisibilityItem;
        /// <summary>
        /// Resolved through the Splat locator and cast to UserLiteDBService; the cast throws
        /// InvalidCastException if the registered instance is of another type.
        /// ListViewItem_Selected uses it to persist visibility changes.
        /// </summary>
        private readonly UserLiteDBService _userDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>(); // Hack 

        /// <summary>
        /// Holds the register value read before a write, but only for full 16-bit parameters; it is
        /// never reset. While it is null, the read-back check in ChangeParameterTo counts any
        /// returned value as a change.
        /// </summary>
        private ushort? _parameterBeforeChange;
        /// <summary>
        /// The device's menu tree; the ID_RangeMin and ID_RangeMax lookups search it for the
        /// parameter whose live value gives a bound.
        /// </summary>
        private DeviceMenuMainItem _deviceMainMenuData;
        /// <summary>
        /// The submenu and the parameter being edited. ListViewItem_Selected acts on the parameter
        /// when it is non-null and otherwise on the submenu.
        /// </summary>
        private DeviceMenuItem _submenuToChange;
        private DeviceParameterItem _parameterToChange;
        private ListView _parameterEnumListView; // This view is also in relation to the parameter enum

        /// <summary>
        /// Built on activation from the entry text; until then ValidParameter returns false.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _validParameter;

        /// <summary>
        /// The chain of menu IDs from the root down to the edited parameter; lookForSubmenu walks
        /// it by index.
        /// </summary>
        [Reactive] public partial ObservableCollection<DeviceMenuItem> NavigationDeviceMenus { get; set; }

        /// <summary>
        /// Filled from the device service on activation; its DataStore supplies the cached register
        /// values used for ranges, enum preselection and bit merging.
        /// </summary>
        [Reactive] public partial IBelteMex CurrentDevice { get; private set; }

        /// <summary>
        /// Set to true on the main thread when the numeric entry is shown, so the view can focus
        /// it.
        /// </summary>
        [Reactive] public partial bool EntryFocused { get; set; } = false;

        // ParameterChangeItem controller
        [Reactive] public partial string MinValue { get; set; }
        /// <summary>
        /// Like MinValue above, this is a string that isValidParameter parses with the invariant
        /// culture, so decimal bounds must use '.' as the separator.
        /// </summary>
        [Reactive] public partial string MaxValue { get; set; }
        /// <summary>
        /// Written by several range branches in order; the max branch runs after the min branch, so
        /// its unit wins when both set one.
        /// </summary>
        [Reactive] public partial string Unit { get; set; }

        /// <summary>
        /// Gets a value indicating whether valid parameter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [valid parameter]; otherwise, <c>false</c>.
        /// </value>
        public bool ValidParameter => _validParameter?.Value ?? false;

        /// <summary>
        /// Gets or sets the parameter value text.
        /// </summary>
        /// <value>
        /// The parameter value text.
        /// </value>
        [Reactive] public partial string ParameterValueEntryText { get; set; }
        /// <summary>
        /// These three flags choose which input area the view shows: the visibility list, the enum
        /// list or the numeric entry. Activation sets them per mode.
        /// </summary>
        [Reactive] public partial bool ParameterVisibilityListIsVisible { get; set; } = false;
        [Reactive] public partial bool ParameterEnumListIsVisible { get; set; } = false;
        [Reactive] public partial bool ParameterValueEntryIsVisible { get; set; } = false;
        /// <summary>
        /// The parameter's current cached value, formatted by RegisterItemConverter for display
        /// next to the numeric entry.
        /// </summary>
        [Reactive] public partial string FormattedRegisterValue { get; set; }
        /// <summary>
        /// Rebuilt by ListViewItem_Selected after each toggle so the rows show the new flags.
        /// </summary>
        [Reactive] public partial ObservableCollection<ParameterChangeItem> ParameterVisibilityList { get; set; }
        [Reactive] public partial ObservableCollection<ParameterEnum> ParameterEnumList { get; set; }
        [Reactive] public partial ParameterChangeItem ParameterVisibilityItem { get; set; }



        [Reactive] public partial string ExplSubmenuToSpecialTile { get; set; }

        /// <summary>
        /// True only when a submenu, rather than a parameter, is being edited in visibility mode.
        /// </summary>
        [Reactive] public partial bool ExplSubmenuToSpecialTileIsVisible { get; set; }
        /// <summary>
        /// Activation sets this to the option whose Value matches the device's cached register
        /// value. The first selection event that arrives as SelectedItemChangedEventArgs is then
        /// dropped through currentlySetValue.
        /// </summary>
        [Reactive] public partial ParameterEnum SelectedParameterEnumItem { get; set; }

        /// <summary>
        /// Each read of this property builds a new Command that forwards the sender, either a
        /// ParameterChangeItem or the event args, to ListViewItem_Selected.
        /// </summary>
        public Command ListViewItemSelectedCommand => new Command((sender) => ListViewItem_Selected(sender));
        /// <summary>
        /// Each read builds a new Command forwarding to EnumListViewItem_Selected.
        /// </summary>
        public Command EnumListViewItemSelectedCommand => new Command((sender) => EnumListViewItem_Selected(sender));
        /// <summary>
        /// Created in the constructor; the EventArgs argument is ignored and
        /// parameterValueEntry_Completed runs with no input.
        /// </summary>
        public ReactiveCommand<EventArgs, Unit> parameterValueEntry_CompletedCommand { get; set; }
        public ReactiveCommand<Unit, Unit> parameterValueEntry_TextChangedCommand { get; private set; }

        /// <summary>
        /// Declared with 'new', so inside this class it hides any logger inherited from
        /// BaseViewModel.
        /// </summary>
        new static Logger logger = LogManager.GetCurrentClassLogger();

        private ObservableCollection<ParameterEnum> _parameterEnumList = new ObservableCollection<ParameterEnum>();
        /// <summary>
        /// Starts true so that one event-args selection, the one caused by preselecting
        /// SelectedParameterEnumItem, does not open a confirm dialog.
        /// </summary>
        bool currentlySetValue = true;

        /// <summary>
        /// Turns a parameter's Guid name into its display string for titles and dialogs.
        /// </summary>
        GuidToStringConverter _guidConverter = new GuidToStringConverter();


        string explSubmenuToSpecialTile = AppResources.ExplSubmenuToSpecialTile;


        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterChangeViewModel" /> class.
        /// </summary>
        /// <param name="parameterChangeItem">The parameter change item.</param>
        /// <param name="mainThreadScheduler">The main thread scheduler.</param>
        /// <param name="taskPoolScheduler">The task pool scheduler.</param>
        /// <param name="hostScreen">The host screen.</param>
        public ParameterChangeViewModel(ParameterChangeItem parameterChangeItem = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null) : base("", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Created here rather than in the activation block, so the command exists as soon as
            // the instance does.
            this.parameterValueEntry_CompletedCommand = ReactiveCommand.Create<EventArgs>((entry) => this.parameterValueEntry_Completed());

            // The lambda is async: the awaits in the ID_RangeMin and ID_RangeMax branches delay
            // the enum or entry setup below until those device reads finish.
            this.WhenActivated(async (CompositeDisposable disposable) =>
            {
                this.Log().Debug($"{nameof(ParameterChangeViewModel)} instatiatited");

                // Re-evaluates only when ParameterValueEntryText changes. It reads MinValue and
                // MaxValue at that moment, so a later bound update takes effect only on the next
                // text change.
                this._validParameter = this.WhenAnyValue(x => x.ParameterValueEntryText, parameterValue => isValidParameter(parameterValue)).ToProperty(this, v => v.ValidParameter);

                this.IsBusy = true;

                // With a null item every property keeps its default and the page shows no input
                // area.
                if (parameterChangeItem != null)
                {
                    _submenuToChange = parameterChangeItem.SubmenuItem;
                    _parameterToChange = parameterChangeItem.Parameter;
                    this.NavigationDeviceMenus = parameterChangeItem.NavigationDeviceMenus;

                    _deviceService = parameterChangeItem.DeviceService;
                    this.CurrentDevice = _deviceService.GetDevice();
                    _deviceMainMenuData = CurrentDevice.DeviceMenu;



                    // The opener's type picks the mode. LoadedParameterSettingsViewModel edits
                    // visibility, and the three tab view models edit the value. Any other type
                    // leaves only the device fields filled.
                    if (parameterChangeItem.ViewModel == typeof(LoadedParameterSettingsViewModel))
                    {
                        Title = AppResources.ChangeVisibility;
                        this.ParameterVisibilityListIsVisible = true;
                        this.ParameterEnumListIsVisible = false;
                        this.ParameterVisibilityList = getVisibilityPropertiesList();
                    }
                    else if (parameterChangeItem.ViewModel == typeof(ParameterTabViewModel) || parameterChangeItem.ViewModel == typeof(DashboardViewModel) || parameterChangeItem.ViewModel == typeof(AnalyzeTabViewModel))
                    {
                        // The title is the display text of the parameter's Guid name.
                        Title = (string)_guidConverter.Convert(_parameterToChange.Name, typeof(Guid), null, null);

                        //Min ///////////////////////////////////	
                        if (_parameterToChange.RangeMin != null)
                        {
                            string minValue = _parameterToChange.RangeMin;


                            // For register address 2, the bits 0..3 of cached holding register 4,
                            // taken through Tools.getBitRangeValue, choose the source. The value 1
                            // or 2 takes holding register 7, or "0" when it is absent. The value 3
                            // gives a fixed 0.0 %, and other values use the literal. If register 4
                            // is not cached, MinValue stays unset.
                            if(_parameterToChange.ModbusRegisterItem.RegisterAddress == 2)
                            {
                                if(CurrentDevice.DataStore.HoldingRegisters.ContainsKey(4))
                                {
                                    if (Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3) == 1)
                                    {
                                        string a = "0";
                                        if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(7))
                                            a = CurrentDevice.DataStore.HoldingRegisters[7].ToString();
                                        MinValue = a;
                                        // The unit text follows the device's product code prefix.
                                        Unit = CurrentDevice.ProductCode.StartsWith("01") ? " 1/min" : " Hz";

                                    }
                                    else if (Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3) == 2)
                                    {
                                        string a = "0";
                                        if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(7))
                                            a = CurrentDevice.DataStore.HoldingRegisters[7].ToString();
                                        MinValue = a;
                                        Unit = CurrentDevice.ProductCode.StartsWith("01") ? " 1/min" : " Hz";
                                    }
                                    else if (Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3) == 3)
                                    {
                                        MinValue = "0.0";
                                        Unit = "%";
                                    }
                                    else
                                    {
                                        // Any other selector value falls back to the literal bound
                                        // and the parameter's own unit.
                                        MinValue = minValue;
                                        Unit = _parameterToChange.Unit;
                                    }
                                }
                                
                            }
                            else
                            {
                                //Prüfen ob der string eine ID enthält
                                // ist es ein holdingregister muss er als IDD genommen werden  [ ]..
                                if (_parameterToChange.RangeMin.Length > 1 && _parameterToChange.RangeMin.Substring(1, 1).Equals("h"))
                                {
                                    var v = _parameterToChange.RangeMin.Trim(new Char[] { 'h', '[', ']' });
                                    minValue = CurrentDevice.DataStore.HoldingRegisters[ushort.Parse(v)].ToString();
                                }
                                //Ist es ein input Register muss es als IID genomen werden [ ]
                                else if (_parameterToChange.RangeMin.Length > 1 && _parameterToChange.RangeMin.Substring(1, 1).Equals("i"))
                                {
                                    var v = _parameterToChange.RangeMin.Trim(new Char[] { 'i', '[', ']' });
                                    minValue = CurrentDevice.DataStore.InputRegisters[ushort.Parse(v)].ToString();
                                }

                                MinValue = minValue == _parameterToChange.RangeMin ? minValue : minValue;
                            }
                            // A parameter that has a literal minimum is not in visibility mode, so
                            // the visibility list is hidden.
                            this.ParameterVisibilityListIsVisible = false;
                        }
                        else if (_parameterToChange.ID_RangeMin != null)
                        {

                            // Looks up the referenced parameter in the device menu and reads its
                            // current value from the device. Unit is taken from that referenced
                            // parameter.
                            var rangeMinID = _parameterToChange.ID_RangeMin.GetValueOrDefault();
                            logger.Debug("RangeMax" + _parameterToChange.ID_RangeMax);

                            DeviceParameterItem parameterItemSnaitmin = _deviceMainMenuData.getParameterItem(rangeMinID);

                            // A fresh device read rather than the cached DataStore value.
                            var valueRangeMin = await _deviceService.getValueAsync(parameterItemSnaitmin.ModbusRegisterItem);
                            MinValue = valueRangeMin.ToString();
                            Unit = parameterItemSnaitmin.Unit;

                            parameterItemSnaitmin = null;
                        }



                        //Max ///////////////////////////////////	
                        if (_parameterToChange.RangeMax != null)
                        {
                            

                            string maxValue = _parameterToChange.RangeMax;
                            // The title is set again to the same value as above.
                            this.Title = (string)_guidConverter.Convert(_parameterToChange.Name, typeof(Guid), null, null);

                            if (_parameterToChange.ModbusRegisterItem.RegisterAddress == 2)
                            {
                                if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(4))
                                {
                                    if (Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3) == 1)
                                    {
                                        string a = "32767";
                                        if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(8))
                                            a = CurrentDevice.DataStore.HoldingRegisters[8].ToString();
                                        MaxValue = a;
                                        Unit = CurrentDevice.ProductCode.StartsWith("01") ? " 1/min" : " Hz";
                                        
                                    }
                                    else if (Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3) == 2)
                                    {
                                        string a = "32737.0";
                                        if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(8))
                                            a = CurrentDevice.DataStore.HoldingRegisters[8].ToString();
                                        MaxValue = a;
                                        Unit = CurrentDevice.ProductCode.StartsWith("01") ? " 1/min" : " Hz";
                                    }
                                    else if (Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3) == 3)
                                    {
                                        MaxValue = "100.0";
                                        Unit = "%";
                                    }
                                    else
                                    {
                                        MaxValue = maxValue;
                                        Unit = _parameterToChange.Unit;
                                    }
                                }
                                
                            }
                            else
                            {
                                //Prüfen ob der string eine ID enthält
                                // ist es ein holdingregister muss er als IDD genommen werden  [ ]..
                                
                                if (_parameterToChange.RangeMax.Length > 1 && _parameterToChange.RangeMax.Substring(1, 1).Equals("h"))
                                {
                                    var v = _parameterToChange.RangeMax.Trim(new Char[] { 'h', '[', ']' });
                                    maxValue = CurrentDevice.DataStore.HoldingRegisters[ushort.Parse(v)].ToString();
                                }
                                //Ist es ein input Register muss es als IID genomen werden [ ]
                                else if (_parameterToChange.RangeMax.Length > 1 && _parameterToChange.RangeMax.Substring(1, 1).Equals("i"))
                                {
                                    var v = _parameterToChange.RangeMax.Trim(new Char[] { 'i', '[', ']' });
                                    maxValue = CurrentDevice.DataStore.InputRegisters[ushort.Parse(v)].ToString();
                                }
                                MaxValue = maxValue == _parameterToChange.RangeMax ? maxValue : maxValue;

                            }
                            this.ParameterVisibilityListIsVisible = false;
                        }
                        else if (_parameterToChange.ID_RangeMax != null)
                        {

                            // The referenced parameter supplies only the value; Unit here comes
                            // from the edited parameter. With both ID bounds in use, this unit
                            // overwrites the one set by the minimum branch.
                            var rangeMaxID = _parameterToChange.ID_RangeMax.GetValueOrDefault();

                            DeviceParameterItem parameterItemSnaitmax = _deviceMainMenuData.getParameterItem(rangeMaxID);

                            var valueRangeMax = await _deviceService.getValueAsync(parameterItemSnaitmax.ModbusRegisterItem);
                            MaxValue = valueRangeMax.ToString();
                            Unit = _parameterToChange.Unit;
                        }

                        // Enum parameters show a pick list instead of the numeric entry, with the
                        // current option preselected.
                        if (_parameterToChange.isEnum)
                        {
                            this.ParameterEnumListIsVisible = true;
                            this.ParameterValueEntryIsVisible = false;
                            this.ParameterEnumList = getEnumPropertiesList();

                            // Read from the cached DataStore, not from the device; a null result
                            // leaves nothing preselected.
                            int? currentValue = CurrentDevice.DataStore.GetValueForRegisterItem(_parameterToChange.ModbusRegisterItem);

                            IsBusy = true;
                            UserDialogs.Instance.ShowLoading();

                            // Iterates a second freshly built copy of the enum list. If several
                            // options share the value, the last match is selected.
                            foreach (var i in getEnumPropertiesList())
                            {
                                if (currentValue.HasValue && i.Value == currentValue)
                                    SelectedParameterEnumItem = i;
                            }
                            IsBusy = false;
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            // Posted to the main thread because focusing touches the view.
                            Device.BeginInvokeOnMainThread(() => EntryFocused = true);
                            this.ParameterValueEntryIsVisible = true;
                            this.ParameterEnumListIsVisible = false;


                            // The cached value is formatted with the parameter as converter
                            // argument and the culture of the app's current language, so decimals
                            // and separators follow that language.
                            RegisterItemConverter itemConverter = new RegisterItemConverter();
                            int? value = CurrentDevice.DataStore.GetValueForRegisterItem(_parameterToChange.ModbusRegisterItem);
                            string registerValueFormatted = (string)itemConverter.Convert(value, typeof(DeviceParameterItem), _parameterToChange, CultureInfo.CreateSpecificCulture(GlobalSettings.Instance.CurrentLanguage));
                            this.FormattedRegisterValue = registerValueFormatted;
                        }
                    }
                }
            });

            this.IsBusy = false;
        }

        /// <summary>
        /// Builds one row per tab, each with a title, a theme-dependent icon and the current flag.
        /// A parameter gets three rows, and a submenu gets two because it has no Parameter row.
        /// ListViewItem_Selected compares the titles literally, so renaming one needs both places
        /// changed.
        /// </summary>
        public ObservableCollection<ParameterChangeItem> getVisibilityPropertiesList()
        {
            var theme = GlobalSettings.Instance.CurrentTheme;
            string icon_pre = "_blue";
            // In the dark theme icons use the "_white" suffix, e.g. "dashboard_white.png",
            // otherwise "_blue".
            if (theme == OSAppTheme.Dark)
                icon_pre = "_white";

            // With no submenu the flags come from _parameterToChange, which must then be non-null.
            if (_submenuToChange == null)
            {
                this.ExplSubmenuToSpecialTileIsVisible = false;
                return new ObservableCollection<ParameterChangeItem>
                {
                    new ParameterChangeItem
                    {
                        Title = "Dashboard",
                        Icon = ImageSource.FromFile("dashboard" +icon_pre+ ".png"),
                        Visibility = _parameterToChange.ShowOnDashboardTabPage
                    },
                    new ParameterChangeItem
                    {
                        Title = "Analysis",
                        Icon = ImageSource.FromFile("analysis" +icon_pre+ ".png"),
                        Visibility = _parameterToChange.ShowOnAnalysisTabPage
                    },
                    new ParameterChangeItem
                    {
                        Title = "Parameter",
                        Icon = ImageSource.FromFile("parameters" +icon_pre+ ".png"),
                        Visibility = _parameterToChange.ShowOnParameterTabPage
                    },
                };
            }
            else
            {
                this.ExplSubmenuToSpecialTileIsVisible = true;
                return new ObservableCollection<ParameterChangeItem>
                {
                    new ParameterChangeItem
                    {
                        Title = "Dashboard",
                        Icon = ImageSource.FromFile("dashboard" +icon_pre+ ".png"),
                        Visibility = _submenuToChange.ShowOnDashboardTabPage
                    },
                    new ParameterChangeItem
                    {
                        Title = "Analysis",
                        Icon = ImageSource.FromFile("analysis" +icon_pre+ ".png"),
                        Visibility = _submenuToChange.ShowOnAnalysisTabPage
                    },
                };
            }

        }

        /// <summary>
        /// Copies the parameter's Enums into a new collection on every call; the local name shadows
        /// the field of the same name.
        /// </summary>
        public ObservableCollection<ParameterEnum> getEnumPropertiesList()
        {
            ObservableCollection<ParameterEnum> _parameterEnumList = new ObservableCollection<ParameterEnum>();
            foreach (var i in _parameterToChange.Enums)
            {
                _parameterEnumList.Add(i);
            }
            return _parameterEnumList;
        }


        /// <summary>
        /// Visibilities the properties list view item selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public void ListViewItem_Selected(Object sender)
        {
            var visibilityType = sender as ParameterChangeItem;
            if(visibilityType == null )
                visibilityType = (sender as SelectedItemChangedEventArgs).SelectedItem as ParameterChangeItem;

            if (_parameterToChange != null)
            {
                if (visibilityType.Title == "Dashboard")
                    _parameterToChange.ShowOnDashboardTabPage = !_parameterToChange.ShowOnDashboardTabPage;
                else if (visibilityType.Title == "Analysis")
                    _parameterToChange.ShowOnAnalysisTabPage = !_parameterToChange.ShowOnAnalysisTabPage;
                else if (visibilityType.Title == "Parameter")
                    _parameterToChange.ShowOnParameterTabPage = !_parameterToChange.ShowOnParameterTabPage;

                // Removes the first existing setting with the same Id before adding a new one, so
                // this method never leaves two entries for one Id.
                DeviceParameterOrSubmenu tmpParameterSetting = _deviceService.GetDevice().ParameterVisbilitySettings
                    .Where(setting => setting.Id == _parameterToChange.ID)
                    .FirstOrDefault();

                if (tmpParameterSetting != null)
                    _deviceService.GetDevice().ParameterVisbilitySettings.Remove(tmpParameterSetting);

                _deviceService.GetDevice().ParameterVisbilitySettings.Add(new DeviceParameterOrSubmenu { Id = _parameterToChange.ID, Parameter = _parameterToChange });
            }
            else
            {
                if (visibilityType.Title == "Dashboard")
                    _submenuToChange.ShowOnDashboardTabPage = !_submenuToChange.ShowOnDashboardTabPage;
                else if (visibilityType.Title == "Analysis")
                    _submenuToChange.ShowOnAnalysisTabPage = !_submenuToChange.ShowOnAnalysisTabPage;
                else if (visibilityType.Title == "Parameter")
                    _submenuToChange.ShowOnParameterTabPage = !_submenuToChange.ShowOnParameterTabPage;

                // Same remove-then-add for the submenu, storing it in Submenu rather than
                // Parameter.
                DeviceParameterOrSubmenu tmpSubmenuSetting = _deviceService.GetDevice().ParameterVisbilitySettings
                    .Where(setting => setting.Id == _submenuToChange.ID)
                    .FirstOrDefault();

                if (tmpSubmenuSetting != null)
                    _deviceService.GetDevice().ParameterVisbilitySettings.Remove(tmpSubmenuSetting);

                _deviceService.GetDevice().ParameterVisbilitySettings.Add(new DeviceParameterOrSubmenu { Id = _submenuToChange.ID, Submenu = _submenuToChange });
            }

            //Save to DB
            _userDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);

            // A new collection replaces the cleared one, so the bound list gets both a reset and a
            // property change.
            ParameterVisibilityList.Clear();
            ParameterVisibilityList = getVisibilityPropertiesList();
        }

        /// <summary>
        /// A call with event args is dropped once while currentlySetValue is true, which swallows
        /// the preselection from activation. A direct ParameterEnum sender is never dropped and
        /// leaves the flag alone. After the user confirms, the option's Value is written through
        /// ChangeParameterTo.
        /// </summary>
        private async void EnumListViewItem_Selected(object sender)
        {
            ParameterEnum parameterSelected = sender as ParameterEnum;
            if (parameterSelected == null)
            {
                parameterSelected = (sender as SelectedItemChangedEventArgs).SelectedItem as ParameterEnum;
                if (currentlySetValue)
                {
                    currentlySetValue = false;
                    return;
                }
            }
            if (parameterSelected != null)
            {

                GuidToStringConverter guidToStringConverter = new GuidToStringConverter();
                string title = (string)guidToStringConverter.Convert(_parameterToChange.Name, typeof(Guid), null, null);
                string subtitle = (string)guidToStringConverter.Convert(parameterSelected.Name, typeof(Guid), null, null);
                // The dialog title is the parameter's display name and the message names the
                // chosen option.
                var IsBytesAlertConfirmed = await UserDialogs.Instance.ConfirmAsync(AppResources.ChangeTo + " " + subtitle + " ?", title);

                if (IsBytesAlertConfirmed)
                    await ChangeParameterTo((ushort)parameterSelected.Value);
            }
        }
        /// <summary>
        /// An invalid entry only shows an alert. A valid entry is confirmed with its unit, parsed
        /// in the current language's culture, scaled by 10^Decimals and rounded. For example, with
        /// Decimals 1 and a comma culture, "12,5" gives 12.5, then 125, and 125 is written.
        /// </summary>
        private async void parameterValueEntry_Completed()
        {
            if (ValidParameter)
            {


                GuidToStringConverter guidToStringConverter = new GuidToStringConverter();
                string title = (string)guidToStringConverter.Convert(_parameterToChange.Name, typeof(Guid), null, null);

                string unit = _parameterToChange.Unit;

                var IsBytesAlertConfirmed = await UserDialogs.Instance.ConfirmAsync(AppResources.ChangeTo + " " + ParameterValueEntryText + " " + unit + "?", title, null, AppResources.Cancel);

                if (IsBytesAlertConfirmed)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.ChangingParameter, MaskType.Gradient);

                    double numberToConvert = 0;
                    // The TryParse result is not checked; ValidParameter already required the same
                    // parse to succeed.
                    double.TryParse(ParameterValueEntryText, NumberStyles.AllowDecimalPoint, new CultureInfo(GlobalSettings.Instance.CurrentLanguage), out numberToConvert);

                    // Wenn Decimals gesetzt sind, dann muss der String mit den Decimalangaben multipliziert werden und anschließend auf einen gerundeten integer Wert gecastest werden
                    if (_parameterToChange.Decimals > 0)
                        numberToConvert *= Math.Pow(10, _parameterToChange.Decimals);

                    // Math.Round uses banker's rounding by default: with Decimals 1, "0,25" scales
                    // to 2.5 and becomes 2, not 3.
                    double roundedNumber = System.Math.Round(numberToConvert);

                    this.Log().Debug("COnverted and rounded Value: " + roundedNumber.ToString());
                    await ChangeParameterTo((ushort)roundedNumber);
                }
            }
            else
            {
                
                //Eingabe war nicht korrekt
                await UserDialogs.Instance.AlertAsync(AppResources.InvalidParameterMessage, AppResources.InvalidParameter, "Ok");
            }
        }

        /// <summary>
        /// Returns true only when the entry and both bounds parse and min &lt;= value &lt;= max,
        /// bounds inclusive. The entry is parsed in the current language's culture, but the bounds
        /// use the invariant culture. NumberStyles.AllowDecimalPoint allows no sign and no group
        /// separators.
        /// </summary>
        public bool isValidParameter(String value)
        {
            if (value == null || _parameterToChange == null)
                return false;

            var intValue = value;

            // The bounds are read at call time, so the result depends on MinValue and MaxValue as
            // they stand when the text changes.
            string minValue = MinValue;
            string maxValue = MaxValue;

            if (!String.IsNullOrWhiteSpace(intValue) &&
                !String.IsNullOrWhiteSpace(minValue) &&
                !String.IsNullOrWhiteSpace(maxValue))
            {

                double intValueTester, minValueTester, maxValueTester;

                bool passIntValue = Double.TryParse(intValue, NumberStyles.AllowDecimalPoint, new CultureInfo(GlobalSettings.Instance.CurrentLanguage), out intValueTester);
                bool passMinValue = Double.TryParse(minValue, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out minValueTester);
                bool passMaxValue = Double.TryParse(maxValue, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out maxValueTester);

                // Example with bounds "0.0" and "100.0": the entry "50,5" in a comma-decimal
                // culture parses to 50.5 and passes, while "150" fails the upper bound.
                if (passIntValue && passMinValue && passMaxValue)
                    return (maxValueTester >= intValueTester && intValueTester >= minValueTester);
            }
            return false;
        }

        /// <summary>
        /// Writes a value into the parameter's holding register, then confirms it by reading back.
        /// On success it closes the loading dialog, shows a toast and navigates back; otherwise it
        /// shows a failure toast. Callers show the loading dialog before calling.
        /// </summary>
        public async Task ChangeParameterTo(ushort value)
        {
            if (!_parameterBeforeChange.HasValue)
            {
                // A span of less than 15 between BitStop and BitStart means the parameter covers
                // only part of the 16-bit register, so the other bits must be kept.
                if (_parameterToChange.ModbusRegisterItem.BitStop - _parameterToChange.ModbusRegisterItem.BitStart < 15)
                {

                    // The merge starts from the cached register value, not a fresh device read.
                    ushort currentParameterValue = (ushort)CurrentDevice.DataStore.HoldingRegisters[(ushort)_parameterToChange.ModbusRegisterItem.RegisterAddress];
                    int maskValue = 0;
                    // The mask keeps bits below BitStart and above BitStop. For BitStart 4 and
                    // BitStop 7 that is 15 + 65280 = 65295 (0xFF0F).
                    for (int i = 0; i < _parameterToChange.ModbusRegisterItem.BitStart; i++)
                    {
                        maskValue += (int)Math.Pow(2, i);
                    }
                    for (int i = 15; i > _parameterToChange.ModbusRegisterItem.BitStop; i--)
                    {
                        maskValue += (int)Math.Pow(2, i);
                    }

                    // Clears the field's bits. Continuing the example, 0x1234 & 0xFF0F gives
                    // 0x1204.
                    currentParameterValue = (ushort)(currentParameterValue & maskValue);

                    // Shifts the new value into place and adds it: 5 * 2^4 = 80, so 0x1204 + 0x50
                    // = 0x1254 (4692). ushort.Parse throws OverflowException if the sum exceeds
                    // 65535.
                    double intTotalValue = currentParameterValue + value * Math.Pow(2, _parameterToChange.ModbusRegisterItem.BitStart);
                    value = ushort.Parse(intTotalValue.ToString());

                }
                else
                {
                    if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey((ushort)_parameterToChange.ModbusRegisterItem.RegisterAddress))
                    {
                        // Captured only for full-width parameters, and only the first time,
                        // because this block runs only while no value is stored.
                        _parameterBeforeChange = (ushort)CurrentDevice.DataStore.HoldingRegisters[(ushort)_parameterToChange.ModbusRegisterItem.RegisterAddress];
                    }
                }
            }
            // The register address is narrowed to a byte for the write. A false result skips the
            // read-back and falls through to the failure toast.
            if (await _deviceService.WriteHoldingAsync((byte)_parameterToChange.ModbusRegisterItem.RegisterAddress, value))
            {
                //Wird der neue Wert geschrieben geht es munter weiter.
                try
                {
                    ushort? t;
                    // Counts the write as applied when the read value differs from the captured
                    // previous value. When that value is held, writing the value the register
                    // already has never counts as a change.
                    t = await _deviceService.GetSingleHoldingRegisterAsync((byte)_parameterToChange.ModbusRegisterItem.RegisterAddress);
                    if (t.HasValue && !_parameterBeforeChange.Equals(t.Value))
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Toast(AppResources.ParameterChanged);
                        // Navigation runs on the main scheduler; the return keeps the failure
                        // toast below from showing.
                        await this.HostScreen.Router.NavigateBack.Execute().ObserveOn(this.MainThreadScheduler); //Auf dem Main Thread ausführen.
                        return;
                    }
                    else
                    {
                        // A second read after 500 ms gives the device time to apply the write
                        // before the attempt counts as failed.
                        await Task.Delay(500);
                        t = await _deviceService.GetSingleHoldingRegisterAsync((byte)_parameterToChange.ModbusRegisterItem.RegisterAddress);
                        if (t.HasValue && !_parameterBeforeChange.Equals(t.Value))
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Toast(AppResources.ParameterChanged);
                            await this.HostScreen.Router.NavigateBack.Execute().ObserveOn(this.MainThreadScheduler); //Auf dem Main Thread ausführen.
                            return;
                        }
                    }

                }
                catch (Exception)
                {
                    UserDialogs.Instance.Toast(AppResources.ChangingParameterFailed);
                    UserDialogs.Instance.HideLoading();
                }
            }
            // Reached when the write returns false, when neither read shows a change, or after the
            // catch above.
            UserDialogs.Instance.Toast(AppResources.ChangingParameterFailed);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Recursively walks deviceMenuItem's submenus along NavigationDeviceMenus, starting with
        /// index i. At each level it takes the first child whose ID equals
        /// NavigationDeviceMenus[i]. At the last index it copies the three visibility flags from
        /// _parameterToChange onto the parameter with the same ID. For the path [A, B] and a call
        /// with the root and 0, it finds A, recurses into A with 1, finds B and copies there.
        /// </summary>
        public void lookForSubmenu(DeviceMenuItem deviceMenuItem, int i)
        {
            foreach (var deviceMenu in deviceMenuItem.SubMenus)
            {
                if (deviceMenu.ID == NavigationDeviceMenus[i].ID)
                {
                    // The last index is the submenu that holds the parameter; the method stops
                    // there whether or not a matching parameter is found.
                    if (NavigationDeviceMenus.Count - 1 == i)
                    {
                        foreach (var parameter in deviceMenu.Parameters)
                        {
                            if (parameter.ID == _parameterToChange.ID)
                            {

                                parameter.ShowOnAnalysisTabPage = _parameterToChange.ShowOnAnalysisTabPage;
                                parameter.ShowOnDashboardTabPage = _parameterToChange.ShowOnDashboardTabPage;
                                parameter.ShowOnParameterTabPage = _parameterToChange.ShowOnParameterTabPage;

                                return;
                            }

                        }
                        return;
                    }
                    // Moves to the next path element before going one level deeper; the return
                    // ends the search after the first matching child.
                    i++;
                    lookForSubmenu(deviceMenu, i);
                    return;
                }
            }
        }
    }
}
