/*
 * Drives an error log page with three tabs: the device's error history read live, an extended
 * history parsed from a protocol file downloaded from the device, and a protocol file picked from
 * storage. The constructor creates empty collections, builds the tab items, and registers
 * loadDBerrorData to restore saved results on each activation. showErrorData and showEventLogData
 * parse protocol bytes and fill ErrorFileList when given a file path, or ExtendedErrorList when
 * not. Refresh results are stored on CurrentDevice and upserted into the user database. The
 * selected tab is kept in App.currentErrorSegment, and AvailabilityErrorHistory holds the
 * placeholder text for the visible tab.
 */
using System;
using QuabeTro.Messages;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NLog;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

using QuabeTro.Models;

using Xamarin.Forms;
using Xamarin.Essentials;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using QuabeTro.Helper;
using System.Collections.ObjectModel;
using QuabeTro.LanguageResources;

using System.Linq;
using DranoDor.LorneNix.Standard.Protocol;
using ReactiveUI.XamForms;

using C1.Xamarin.Forms.Chart;
using System.Reactive.Subjects;

namespace QuabeTro.ViewModels
{
    public partial class DeviceErrorLogViewModel : BaseViewModel
    {
        #region Services
        /// <summary>
        /// Supplies the current device, the live error list and the protocol file, and stops
        /// background polling before a download; the refresh paths call it without a null check.
        /// </summary>
        private IDeviceService _deviceService;
        /// <summary>
        /// Taken from UserDialogs.Instance in the constructor and used for alerts, prompts, toasts
        /// and the download progress dialog.
        /// </summary>
        private IUserDialogs _dialogs;
        #endregion

        /// <summary>
        /// Static NLog logger used only inside the FTP progress handler; the other log calls in
        /// this class go through this.Log().
        /// </summary>
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();
        

        // file with protocol data
        private byte[] _protocolFile;

        /// <summary>
        /// Bound to row taps in the extended history list; the constructor creates it around the
        /// wrapper below.
        /// </summary>
        public ReactiveCommand<ExtendedErrorListItem, Unit> ExtendedErrorListViewItemSelectedCommand { get; set; }
        /// <summary>
        /// Adapter that lets ReactiveCommand.CreateFromTask call the internal handler.
        /// </summary>
        private async Task EExtendedErrorListViewItem_SelectedAsync(ExtendedErrorListItem sender) => await extendedErrorListViewItem_SelectedAsync(sender);
        /// <summary>
        /// Bound to row taps in the error file list; created in the constructor the same way.
        /// </summary>
        public ReactiveCommand<ExtendedErrorListItem, Unit> ErrorFileListViewItemSelectedCommand { get; set; }
        /// <summary>
        /// Adapter for the error file row handler.
        /// </summary>
        private async Task EErrorFileListViewItem_SelectedAsync(ExtendedErrorListItem sender) => await errorFileListViewItem_SelectedAsync(sender);

        /// <summary>
        /// Each read of this property returns a new Command, whose parameter is passed on but not
        /// used by refreshErrorListAsync.
        /// </summary>
        public Xamarin.Forms.Command RefreshErrorListCommand
        {
            get => new Xamarin.Forms.Command(async (sender) => {  
                
                await refreshErrorListAsync(sender);
                });
        }
        /// <summary>
        /// Same pattern as above, for the extended history download.
        /// </summary>
        public Xamarin.Forms.Command RefreshExtendedErrorListCommand
        {
            get => new Xamarin.Forms.Command(async (sender) => {

                await refreshExtendedErrorListAsync(sender);
            });
        }
        public int segementedStackWidth { get; set; }
        /// <summary>
        /// The bool returned by saveErrorFileAsync is discarded here; all feedback reaches the user
        /// through dialogs and toasts.
        /// </summary>
        public Xamarin.Forms.Command SaveErrorFileListCommand
        {
            get => new Xamarin.Forms.Command(async () => {
                await saveErrorFileAsync();
            });
        }
        /// <summary>
        /// Opens the file picker and parses the chosen .300 or .301 file into the error file tab.
        /// </summary>
        public Xamarin.Forms.Command LoadErrorFileListCommand
        {
            get => new Xamarin.Forms.Command(async () => {
                await loadErrorFileData();
            });
        }
        /// <summary>
        /// Pull-to-refresh entry point that runs the refresh matching SelectedSegmentIndex.
        /// </summary>
        public Xamarin.Forms.Command RefreshListViewCommand
        {
            get => new Xamarin.Forms.Command(async () => {
                await refreshListViewAsync();
            });
        }

        /// <summary>
        /// Holds the three tab items in a fixed order: error history at index 0, extended history
        /// at 1, error file at 2. The extended item is added even when the extended history is
        /// hidden, with a FrameWidth of 0 in that case.
        /// </summary>
        [Reactive] public partial ObservableCollection<SegementedStackItem> SegmentedStackChildren { get; set; }
        /// <summary>
        /// Computed on each read from the selected index; returns an empty string when the
        /// collection is null or the index is past its end. Being a plain getter, it raises no
        /// change notification of its own.
        /// </summary>
        public string SelectedSegment
        {
            get
            {
                if(SegmentedStackChildren != null && SelectedSegmentIndex < SegmentedStackChildren.Count)
                    return SegmentedStackChildren[SelectedSegmentIndex].LabelText;
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// Plain property with no change notification; written by setupSegmentedControl and
        /// selectedSegment_Clicked and read by refreshListViewAsync.
        /// </summary>
        public int SelectedSegmentIndex { get; set; }
        /// <summary>
        /// Becomes true only for the product codes checked in setupSegmentedControl; it decides tab
        /// widths and the index-to-list mapping there.
        /// </summary>
        [Reactive]
        public partial bool extendedErrorHistoryIsVisible { get; set; } = false;

        /// <summary>
        /// The collection is replaced with a new instance by loadDBerrorData and
        /// updateErrorDeviceData, so bindings rely on the property's change notification rather
        /// than on collection events.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<BelteMexError> DeviceErrorList { get; set; }
        /// <summary>
        /// Filled by the parsers when they are called without a file path, that is, from the device
        /// download or from saved device data.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<ExtendedErrorListItem> ExtendedErrorList { get; set; }
        /// <summary>
        /// Filled by the parsers when a file path is given, which happens for picked files and for
        /// saved error file data.
        /// </summary>
        [Reactive]
        public partial ObservableCollection<ExtendedErrorListItem> ErrorFileList { get; set; }

        /// <summary>
        /// Set once in the constructor from the device service; most methods read its members
        /// without a null check, so a device must be returned there.
        /// </summary>
        [Reactive]
        public partial IBelteMex CurrentDevice { get; private set; }

        /// <summary>
        /// This flag and the two below pick the visible list; the tab handlers set one of them true
        /// and the others false.
        /// </summary>
        [Reactive]
        public partial bool ErrorListIsVisible { get; set; }
        [Reactive]
        public partial bool ExtendedErrorListIsVisible { get; set; }
        [Reactive]
        public partial bool ErrorFileListIsVisible { get; set; }

        /// <summary>
        /// Guards updateErrorDeviceData against starting a second read while one is running, and
        /// drives the list's refresh indicator.
        /// </summary>
        [Reactive]
        public partial bool ErrorListIsRefreshing { get; set; }
        /// <summary>
        /// Placeholder text for the visible tab, such as RefreshToLoad, NoErrorsLogged or
        /// LoadDataFromFile; it is cleared when data is shown.
        /// </summary>
        [Reactive]
        public partial string AvailabilityErrorHistory { get; set; }
        /// <summary>
        /// Shown under the error history; updateErrorDeviceData stores it already prefixed with the
        /// LastUpdated text.
        /// </summary>
        [Reactive]
        public partial string ErrorRefreshDateTime { get; set; }
        /// <summary>
        /// Set by the parsers as LastUpdated followed by the refresh date in parentheses.
        /// </summary>
        [Reactive]
        public partial string ExtendedErrorRefreshDateTime { get; set; }
        /// <summary>
        /// Set by the parsers as the file name followed by the file's last write time in
        /// parentheses.
        /// </summary>
        [Reactive]
        public partial string ErrorFileRefreshDateTime { get; set; }

        [Reactive]
        public partial bool ProgressBarIsVisible { get; internal set; }
        [Reactive]
        public partial string ProgressBarText { get; internal set; }
        [Reactive]
        public partial double CurrentProgress { get; internal set; }


        /// <summary>
        /// The command parameter must be the tapped segment's label text, because
        /// selectedSegment_Clicked finds the tab by comparing labels.
        /// </summary>
        public Xamarin.Forms.Command SegmentFrameTapCommand
        {
            get => new Xamarin.Forms.Command((sender) => {

                selectedSegment_Clicked(sender);
            });
        }
        /// <summary>
        /// Collections are created before setupSegmentedControl, because the main-thread action it
        /// posts clears SegmentedStackChildren and reads the lists when it picks placeholder text.
        /// </summary>
        public DeviceErrorLogViewModel(IDeviceService deviceService, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.Error, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Sets Title to the same resource text that is also passed to the base constructor.
            Title = AppResources.Error;
            _deviceService = deviceService;
            _dialogs = UserDialogs.Instance;
            // The null-conditional call leaves CurrentDevice null when no service is passed;
            // setupSegmentedControl and the load paths then fail on it.
            CurrentDevice = deviceService?.GetDevice();
            DeviceErrorList = new ObservableCollection<BelteMexError>();
            ExtendedErrorList = new ObservableCollection<ExtendedErrorListItem>();
            ErrorFileList = new ObservableCollection<ExtendedErrorListItem>();
            SegmentedStackChildren = new ObservableCollection<SegementedStackItem>();
            // Both row commands are built from tasks, so a tap runs asynchronously.
            ExtendedErrorListViewItemSelectedCommand = ReactiveCommand.CreateFromTask<ExtendedErrorListItem>(EExtendedErrorListViewItem_SelectedAsync);
            ErrorFileListViewItemSelectedCommand = ReactiveCommand.CreateFromTask<ExtendedErrorListItem>(EErrorFileListViewItem_SelectedAsync);
            // Builds the tab items and restores the last selected tab; the work is posted to the
            // main thread and runs after the constructor returns.
            setupSegmentedControl();
            // onViewActivated runs on every activation, so saved data is reloaded each time the
            // view appears.
            this.WhenActivated(onViewActivated);
        }

        #region COMMAND Methods

        /// <summary>
        /// Clears the placeholder first so that the old message does not stay visible while the
        /// live read runs.
        /// </summary>
        private async Task refreshErrorListAsync(object sender)
        {
            AvailabilityErrorHistory = string.Empty;
            await updateErrorDeviceData();

        }
        /// <summary>
        /// Clears the placeholder and then downloads and parses the device protocol file.
        /// </summary>
        private async Task refreshExtendedErrorListAsync(object sender)
        {
            AvailabilityErrorHistory = string.Empty;
            await refreshExtendedErrorLog();
        }

        /// <summary>
        /// Restores up to three saved data sets from CurrentDevice, each only when its data is
        /// present: the error file, the error history and the extended history.
        /// </summary>
        private async Task loadDBerrorData()
        {
            // Loads from Database
            if (CurrentDevice.ErrorFileData != null)
            {
                // Passing MetaDataErrorFile[0] as the file path routes the data into
                // ErrorFileList; the array must hold a path at index 0 and a name at index 1.
                await showErrorData(CurrentDevice.ErrorFileData, CurrentDevice.MetaDataErrorFile[0], CurrentDevice.MetaDataErrorFile[1]);
                
            }
            // The saved history is restored only when it is non-empty; an empty saved list leaves
            // the current collection as it is.
            if (CurrentDevice.ErrorLog != null && CurrentDevice.ErrorLog.Count > 0)
            {
                // MetaDataErrorLog[0] already carries the LastUpdated prefix added by
                // updateErrorDeviceData, so it is shown unchanged.
                DeviceErrorList = new ObservableCollection<BelteMexError>(CurrentDevice.ErrorLog);
                ErrorRefreshDateTime = CurrentDevice.MetaDataErrorLog[0];
            }
            // Keeping _protocolFile in step with the restored bytes lets saveErrorFileAsync write
            // them without a new download.
            if (CurrentDevice.ExtErrorDeviceData != null)
            {
                _protocolFile = CurrentDevice.ExtErrorDeviceData;
                // Called without a file path, so the entries go to ExtendedErrorList, and the
                // stored plain date is shown after the LastUpdated text.
                await showErrorData(CurrentDevice.ExtErrorDeviceData, refreshDate: CurrentDevice.MetaDataExtErrorDevice[0]);
                
            }
        }

        /// <summary>
        /// Lets the user pick a protocol file; the extension decides the parser: .301 goes to
        /// showEventLogData and .300 to showErrorData.
        /// </summary>
        private async Task loadErrorFileData()
        {

            try
            {
                var fileData = await CrossFilePicker.Current.PickFile();
                // A null result means the picker was cancelled, and the method returns without any
                // message.
                if (fileData == null)
                {
                    return;
                }

                string filename = fileData.FileName;

                // The suffix check is case-sensitive, so "log.300" is accepted while "LOG.300"
                // gets the invalid extension alert.
                if (!filename.EndsWith(".300") && !filename.EndsWith(".301"))
                {
                    await Task.Delay(50);

                    await _dialogs.AlertAsync(AppResources.InvalidProtocolFileExtensionMsg, AppResources.InvalidFileExtensionTitle);

                    return;
                }

                byte[] meterFileData = fileData.DataArray;

                // For example, "pump.301" is parsed for events and "pump.300" for error entries;
                // both calls pass a file path, so the rows land in ErrorFileList.
                if (filename.EndsWith(".301"))
                {
                    await showEventLogData(meterFileData, fileData.FilePath, fileData.FileName);
                }
                else
                {
                    await showErrorData(meterFileData, fileData.FilePath, fileData.FileName);
                }
            }
            catch (Exception ex)
            {
                // Picker failures are written to the console rather than to the logger, then
                // reported with the InvalidFile alert.
                Console.WriteLine("Exception choosing file: " + ex.ToString());
                await _dialogs.AlertAsync(AppResources.InvalidFile);
            }

        }
        #endregion

        /// <summary>
        /// Parses event-log bytes into clsProtocolData and turns each item in its Events list into
        /// a list row. The row's icon comes from the event's FaultState and its headline from its
        /// FaultType. filePath picks the target list and the timestamp text. The loading indicator
        /// is shown at the start and hidden on the normal path, on the empty-input path and in the
        /// catch.
        /// </summary>
        public async Task showEventLogData(byte[] protocolFileData = null, string filePath = null, string fileName = null, string refreshDate = null)
        {
            try
            {
                
                UserDialogs.Instance.ShowLoading();
                // Null or zero-length input goes to the else branch below, which sets
                // FileNotLoaded, alerts, hides the loading indicator and returns.
                if (protocolFileData != null && protocolFileData.Length > 0)
                {
                    DranoDor.LorneNix.Standard.Protocol.clsProtocolData protocolData = new DranoDor.LorneNix.Standard.Protocol.clsProtocolData();

                    List<string> errorMessages = new List<string>();
                    bool success = false;
                    List<string> Warnings = new List<string>();

                    if (protocolFileData != null && !success)
                    {
                        // Take data from file
                        protocolData.getDataFromBytes(protocolFileData, ref success, ref errorMessages, ref Warnings);

                        this.Log().Debug("protocolData Data has arrived");

                        // Events are checked for emptiness, since the list below is built from
                        // them.
                        if (protocolData.Events.Count == 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                AvailabilityErrorHistory = AppResources.NoErrorsLogged;
                                ErrorFileRefreshDateTime = DateTime.Now.ToString();
                            });
                        }
                    }
                    else
                    {
                        this.Log().Debug("File Data is empty");
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile);
                    }


                    // The target list is cleared before it is filled, so loading again replaces
                    // the rows instead of appending to them.
                    if (filePath != null)
                    {
                        ErrorFileList.Clear();
                    }
                    else
                    {
                        ExtendedErrorList.Clear();
                    }
                    // Put Entries into errors or warning List
                    for (int i = 0; i < protocolData.Events.Count; ++i)
                    {
                        clsProtocolDataEvent protocolDataEvent = protocolData.Events[i];
                        _ = clsProtocolFaultStateConverter.getEnumCultureString(protocolDataEvent.FaultState);
                        // The headline comes from the FaultType text, while FaultState only
                        // selects the icon below.
                        String faultState = clsProtocolFaultTypeConverter.getEnumCultureString(protocolDataEvent.FaultType);
                        String errorImage = String.Empty;
                        // SILENT and unknown states keep an empty image name, so the row
                        // shows no icon.
                        switch (protocolDataEvent.FaultState)
                        {
                            case PROTOCOL_FAULT_STATE.MCAPP_FAULT_STATE_INFO:
                                errorImage = "info.png";
                                break;
                            case PROTOCOL_FAULT_STATE.MCAPP_FAULT_STATE_WARNING:
                                errorImage = "warning.png";
                                break;
                            case PROTOCOL_FAULT_STATE.MCAPP_FAULT_STATE_ERROR:
                                errorImage = "error.png";
                                break;
                            case PROTOCOL_FAULT_STATE.MCAPP_FAULT_STATE_SILENT:
                                break;
                            default:
                                break;
                        }
                        
                        String deviceDate = String.Empty;

                        var theme = GlobalSettings.Instance.CurrentTheme;

                        // Code holds the event number as text, and no arrow image is set. Setting
                        // ProtocolDataEvent makes a tap show an alert instead of opening the
                        // detail page.
                        ExtendedErrorListItem eli = new ExtendedErrorListItem()
                        {
                            ProtocolDataEvent = protocolDataEvent,
                            ErrorImage = errorImage,
                            ErrorWarningHeadline = faultState,
                            Code = protocolDataEvent.EventNumber.ToString(),
                            OperatingSecounds = protocolDataEvent.OperatingSeconds,

                        };

                        if (filePath != null)
                        {
                            ErrorFileList.Add(eli);
                        }
                        else
                        {
                            ExtendedErrorList.Add(eli);
                        }
                        
                    }

                    this.Log().Debug("protocolData Data has arrived");


                }
                else
                {
                    // Reached for null or empty bytes; this path returns before any list is
                    // cleared or any timestamp is changed.
                    AvailabilityErrorHistory = AppResources.FileNotLoaded;
                    await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile, AppResources.OK);
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                Device.BeginInvokeOnMainThread(() => { AvailabilityErrorHistory = string.Empty; });

                // For files, the timestamp is built as "name (last write time)". The time is read
                // from the path resolved by IDirectory.GetActualPathFromFile, or from the given
                // path when that returns null. Without a path, the extended timestamp is set from
                // refreshDate instead.
                if (filePath != null)
                {
                    var filemanager = DependencyService.Get<IDirectory>();

                    var path = filemanager.GetActualPathFromFile(filePath);

                    var dateTime = new DateTime();

                    if(path != null)
                        dateTime = File.GetLastWriteTime(path);
                    else
                        dateTime = File.GetLastWriteTime(filePath);

                    string deviceDate = dateTime.ToString();

                    ErrorFileRefreshDateTime = $"{fileName} ({deviceDate})";
                }                    
                else
                    ExtendedErrorRefreshDateTime = $"{AppResources.LastUpdated} ({refreshDate})";


                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Parser, file system and list failures all end here: they are logged at Debug
                // level, the loading indicator is hidden and one alert is shown.
                this.Log().Debug(ex, "Exception Getting Operation Data from Bytes: ");

                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile);
            }
        }

        /// <summary>
        /// Parses error protocol bytes and turns each item in its Entries list into a list row. The
        /// entry type sets the headline, icon and IN/OUT arrow; ErrorCode is decoded into readable
        /// texts. Target list, timestamp handling and error handling follow the same pattern as
        /// showEventLogData.
        /// </summary>
        public async Task showErrorData(byte[] protocolFileData = null, string filePath = null, string fileName = null, string refreshDate = null)
        {
            try
            {
                
                UserDialogs.Instance.ShowLoading();
                if (protocolFileData != null && protocolFileData.Length > 0)
                {
                    DranoDor.LorneNix.Standard.Protocol.clsProtocolData protocolData = new DranoDor.LorneNix.Standard.Protocol.clsProtocolData();

                    List<string> errorMessages = new List<string>();
                    bool success = false;
                    List<string> Warnings = new List<string>();

                    if (protocolFileData != null && !success)
                    {
                        // Take data from file
                        protocolData.getDataFromBytes(protocolFileData, ref success, ref errorMessages, ref Warnings);

                        this.Log().Debug("protocolData Data has arrived");

                        // An empty Entries list posts the NoErrorsLogged placeholder and a current
                        // timestamp to the main thread.
                        if (protocolData.Entries.Count == 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                AvailabilityErrorHistory = AppResources.NoErrorsLogged;
                                ErrorFileRefreshDateTime = DateTime.Now.ToString();
                            });
                        }
                    }
                    else
                    {
                        this.Log().Debug("File Data is empty");
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile);
                    }


                    // Clearing the target list first makes repeated loads replace its rows.
                    if (filePath != null)
                    {
                        ErrorFileList.Clear();
                    }
                    else
                    {
                        ExtendedErrorList.Clear();
                    }
                    // Put Entries into errors or warning List
                    for (int i = 0; i < protocolData.Entries.Count; ++i)
                    {
                        string faultState = string.Empty;
                        string errorImage = string.Empty;
                        // ERROR_COMING and ERROR_GOING both count as errors. Every other entry type is shown
                        // as a warning.
                        if (protocolData.Entries[i].Type == PROTOCOL_ENTRY_TYPE.ERROR_COMING || protocolData.Entries[i].Type == PROTOCOL_ENTRY_TYPE.ERROR_GOING)
                        {
                            faultState = AppResources.Error;
                            errorImage = "error.png";
                        }
                        else
                        {
                            // WARNING_COMING / WARNING_GOING
                            faultState = AppResources.Warning;
                            errorImage = "warning.png";
                        }
                        String deviceDate = String.Empty;
                        
                        var inOrOut = string.Empty;
                        // In the dark theme, "_white" is appended to the arrow image name: for
                        // example, ERROR_COMING gives "IN_white.png" in the dark theme and
                        // "IN.png" otherwise.
                        var appTheme = GlobalSettings.Instance.CurrentTheme;
                        string theme = string.Empty;

                        if(appTheme == OSAppTheme.Dark)
                        {
                            theme = "_white";
                        }
                            

                        // ERROR_COMING and WARNING_COMING entries get the IN arrow. ERROR_GOING and WARNING_GOING get the
                        // OUT arrow.
                        if (protocolData.Entries[i].Type == PROTOCOL_ENTRY_TYPE.ERROR_COMING || protocolData.Entries[i].Type == PROTOCOL_ENTRY_TYPE.WARNING_COMING)
                        {
                            inOrOut = "IN" + theme + ".png";
                        }
                            
                        else
                        {
                            inOrOut = "OUT" + theme + ".png";
                        }
                            

                        // ErrorCode containts two fields (ERROR_CODE and ERROR_CODE2)
                        uint errorCode = protocolData.Entries[i].ErrorCode;
                        // Check error code
                        List<string> modbusErrorMessages = Tools.getDeviceErrorText(Tools.getBitRangeValue((int)errorCode, 0, 15));
                        // Append modbusErrorMessages
                        List<string> modbusErrorMessages2 = Tools.getDeviceError2Text(Tools.getBitRangeValue((int)errorCode, 16, 31));
                        // Bit ranges 0–15 and 16–31 of ErrorCode go to two separate text lookups,
                        // and the second list's texts are appended after the first's.
                        if (modbusErrorMessages2.Count > 0)
                        {
                            modbusErrorMessages.AddRange(modbusErrorMessages2);
                        }

                        // Joined with a bare comma, so the texts "A" and "B" give "A,B", and no
                        // texts give an empty Code.
                        String error = string.Join(",", modbusErrorMessages);


                        // Setting ProtocolDataEntry makes a tap on this row open
                        // ExtendedErrorDetailViewModel.
                        ExtendedErrorListItem eli = new ExtendedErrorListItem()
                        {
                            ProtocolDataEntry = protocolData.Entries[i],
                            ErrorImage = errorImage,
                            ErrorWarningHeadline = faultState,
                            Code = error,
                            OperatingSecounds = protocolData.Entries[i].OperatingSeconds,
                            InOrOut = inOrOut
                        };

                        if (filePath != null)
                        {
                            ErrorFileList.Add(eli);
                        }
                        else
                        {
                            ExtendedErrorList.Add(eli);
                        }
                        
                    }

                    this.Log().Debug("protocolData Data has arrived");


                }
                else
                {
                    AvailabilityErrorHistory = AppResources.FileNotLoaded;
                    await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile, AppResources.OK);
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // Assigned directly here, not posted to the main thread as in showEventLogData.
                AvailabilityErrorHistory = string.Empty;

                // Same file-or-device timestamp rule as in showEventLogData.
                if (filePath != null)
                {
                    var filemanager = DependencyService.Get<IDirectory>();

                    var path = filemanager.GetActualPathFromFile(filePath);

                    var dateTime = new DateTime();

                    if(path != null)
                        dateTime = File.GetLastWriteTime(path);
                    else
                        dateTime = File.GetLastWriteTime(filePath);

                    string deviceDate = dateTime.ToString();

                    ErrorFileRefreshDateTime = $"{fileName} ({deviceDate})";
                }                    
                else
                    ExtendedErrorRefreshDateTime = $"{AppResources.LastUpdated} ({refreshDate})";


                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // All failures are logged at Debug level, the loading indicator is hidden and the
                // ErrorLoadingProcolFile alert is shown.
                this.Log().Debug(ex, "Exception Getting Operation Data from Bytes: ");

                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile);
            }

        }
        /// <summary>
        /// Posts its work to the main thread. Devices with product code 0101, 0204, 0205 or 0303
        /// get three tabs of ScreenWidth / 3 each; other devices get two tabs of ScreenWidth / 2
        /// each, with the extended tab at width 0. With integer division, a screen width of 1000
        /// gives 333 per tab, or 500 for two tabs. It then restores the saved tab and sets the list
        /// visibility.
        /// </summary>
        public void setupSegmentedControl()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                int errorWidth = 0;
                int extendedWidth = 0;
                var theme = GlobalSettings.Instance.CurrentTheme;
                // Background of unselected tabs: white in the light theme, the ZAgrayDark resource
                // in the dark theme.
                Color blueWithSegmentSelected = Xamarin.Forms.Color.White;
                if (theme == OSAppTheme.Dark)
                {
                    blueWithSegmentSelected = (Color)Application.Current.Resources["ZAgrayDark"];
                }

                if(CurrentDevice.ProductCode == "0101" || CurrentDevice.ProductCode == "0204" || CurrentDevice.ProductCode == "0205" || CurrentDevice.ProductCode == "0303")
                {
                    extendedErrorHistoryIsVisible = true;
                    errorWidth = App.ScreenWidth / 3;
                    extendedWidth = errorWidth;
                }
                else
                {
                    extendedErrorHistoryIsVisible = false;
                    errorWidth = App.ScreenWidth / 2;
                }

                // Clearing first stops repeated calls from adding duplicate tabs.
                SegmentedStackChildren.Clear();

                // Each item's initial style is replaced by the selectedSegment_Clicked call below,
                // which restyles every tab.
                SegmentedStackChildren.Add(
                    new SegementedStackItem
                    {
                        IsActive = true,
                        LabelText = AppResources.ErrorHistory,
                        LabelTextColor = Color.White,
                        FrameBackgroundColor = (Color)Application.Current.Resources["ZAblue"],
                        FrameWidth = errorWidth
                    });
                // Screens narrower than 550 get the short extended label; selectedSegment_Clicked
                // accepts either label.
                if(App.ScreenWidth < 550)
                {
                    SegmentedStackChildren.Add(
                        new SegementedStackItem
                        {
                            IsActive = true,
                            LabelText = AppResources.ExtentedErrorHistoryShort,
                            LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                            FrameBackgroundColor = blueWithSegmentSelected,
                            FrameWidth = extendedWidth
                        });
                }
                else
                {
                    SegmentedStackChildren.Add(
                        new SegementedStackItem
                        {
                            IsActive = true,
                            LabelText = AppResources.ExtentedErrorHistory,
                            LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                            FrameBackgroundColor = blueWithSegmentSelected,
                            FrameWidth = extendedWidth
                        });
                }
                

                SegmentedStackChildren.Add(
                    new SegementedStackItem
                    {
                        IsActive = true,
                        LabelText = AppResources.ErrorFile,
                        LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                        FrameBackgroundColor = blueWithSegmentSelected,
                        FrameWidth = errorWidth
                    });

                // The saved index is used to index the collection directly, so
                // App.currentErrorSegment must be between 0 and 2.
                SelectedSegmentIndex = App.currentErrorSegment;
                // Selecting by label applies the tab styling, stores the index and sets the
                // placeholder text.
                selectedSegment_Clicked(SegmentedStackChildren[SelectedSegmentIndex].LabelText);

                // These flags are set after selectedSegment_Clicked and win over the ones it set.
                // When the extended history is hidden, index 1 shows the error file list.
                if(extendedErrorHistoryIsVisible)
                {
                    if (SelectedSegmentIndex == 0)
                    {
                        ErrorListIsVisible = true;
                        ExtendedErrorListIsVisible = false;
                        ErrorFileListIsVisible = false;
                    }
                    else if (SelectedSegmentIndex == 1)
                    {
                        ErrorListIsVisible = false;
                        ExtendedErrorListIsVisible = true;
                        ErrorFileListIsVisible = false;
                    }
                    else if (SelectedSegmentIndex == 2)
                    {
                        ErrorListIsVisible = false;
                        ExtendedErrorListIsVisible = false;
                        ErrorFileListIsVisible = true;
                    }
                }
                else
                {
                    if (SelectedSegmentIndex == 0)
                    {
                        ErrorListIsVisible = true;
                        ExtendedErrorListIsVisible = false;
                        ErrorFileListIsVisible = false;
                    }
                    else if (SelectedSegmentIndex == 1)
                    {
                        ErrorListIsVisible = false;
                        ExtendedErrorListIsVisible = false;
                        ErrorFileListIsVisible = true;
                    }
                }
                
            });
        }
        /// <summary>
        /// The argument must be a non-null string label, because cotentText is called directly in
        /// the label checks after the loop. Every tab is restyled: the matching one gets the active
        /// blue style and the rest get the inactive style. The index is stored, then the label
        /// picks the visible list and the placeholder. If no label matches, SelectedSegmentIndex
        /// keeps its old value.
        /// </summary>
        private void selectedSegment_Clicked(object text)
        {
            var cotentText = text as string; ;

            var theme = GlobalSettings.Instance.CurrentTheme;
            Color blueWithSegmentSelected = Xamarin.Forms.Color.White;
            if (theme == OSAppTheme.Dark)
            {
                blueWithSegmentSelected = (Color)Application.Current.Resources["ZAgrayDark"];
            }
            // Writing each item back through the indexer raises a Replace change on the
            // collection, so bound tab views redraw even though the item itself was changed in
            // place.
            for (int i = 0; i < SegmentedStackChildren.Count; i++)
            {
                if (SegmentedStackChildren[i].LabelText.Equals(cotentText))
                {
                    var segment = SegmentedStackChildren[i];
                    segment.IsActive = true;
                    segment.LabelTextColor = Color.White;
                    segment.FrameBackgroundColor = (Color)Application.Current.Resources["ZAblue"];
                    SegmentedStackChildren[i] = segment;
                    SelectedSegmentIndex = i;

                }
                else
                {
                    var segment = SegmentedStackChildren[i];
                    segment.IsActive = false;
                    segment.LabelTextColor = (Color)Application.Current.Resources["ZAblue"];
                    segment.FrameBackgroundColor = blueWithSegmentSelected; ;

                    SegmentedStackChildren[i] = segment;
                }
            }

            // Stored app-wide so that the next setupSegmentedControl call reopens the same tab.
            App.currentErrorSegment = SelectedSegmentIndex;

            // On the error history tab, an empty list shows RefreshToLoad, because this data comes
            // only from a manual refresh or saved data.
            if (cotentText.Equals(AppResources.ErrorHistory))
            {
                ErrorListIsVisible = true;
                ExtendedErrorListIsVisible = false;
                ErrorFileListIsVisible = false;

                if (DeviceErrorList.Count == 0)
                    AvailabilityErrorHistory = AppResources.RefreshToLoad;
                else
                    AvailabilityErrorHistory = string.Empty;
                return;
            }
            // Either label form selects the extended tab; an empty list shows NoErrorsLogged.
            if (cotentText.Equals(AppResources.ExtentedErrorHistory) || cotentText.Equals(AppResources.ExtentedErrorHistoryShort))
            {
                ErrorListIsVisible = false;
                ExtendedErrorListIsVisible = true;
                ErrorFileListIsVisible = false;

                if (ExtendedErrorList.Count == 0)
                    AvailabilityErrorHistory = AppResources.NoErrorsLogged;
                else if (String.IsNullOrEmpty(ExtendedErrorRefreshDateTime) && ExtendedErrorList.Count == 0)
                    AvailabilityErrorHistory = AppResources.RefreshToLoad;
                else
                    AvailabilityErrorHistory = string.Empty;
                return;
            }
            // On the error file tab, an empty list asks the user to load data from a file.
            if (cotentText.Equals(AppResources.ErrorFile))
            {
                ErrorListIsVisible = false;
                ExtendedErrorListIsVisible = false;
                ErrorFileListIsVisible = true;

                if (ErrorFileList.Count == 0)
                {
                    AvailabilityErrorHistory = AppResources.LoadDataFromFile;
                }
                else
                    AvailabilityErrorHistory = string.Empty;

                return;
            }
        }

        /// <summary>
        /// Index 0 reads the live error list, index 1 downloads the protocol file and index 2 opens
        /// the file picker.
        /// </summary>
        public async Task refreshListViewAsync()
        {
            if (SelectedSegmentIndex == 0)
            {
                await updateErrorDeviceData();
            }
            else if (SelectedSegmentIndex == 1)
            {
                await refreshExtendedErrorLog();
            }
            else if (SelectedSegmentIndex == 2)
            {
                await loadErrorFileData();
            }
        }
        // DeviceErrorHistory
        public async Task updateErrorDeviceData()
        {
            // Reads the live error list from the device, shows it, stamps the refresh time and
            // saves both on CurrentDevice and in the database. The refresh flag is set through a
            // posted main-thread action, so it turns true when that action runs, not at this
            // point.
            try
            {
                // Check for ErrorRefresh status -> Do nothing is ErrorListIsRefreshing
                if (ErrorListIsRefreshing)
                {
                    return;
                }

                // use UI objects to update data -> since this is an background thread. Use BeginInvokeOnMainThread()
                Device.BeginInvokeOnMainThread(() =>
                {
                    ErrorListIsRefreshing = true;
                });

                // The old rows are removed right away, so stale errors are not shown while the
                // read is running.
                DeviceErrorList.Clear();
                AvailabilityErrorHistory = string.Empty;

                // Update BelteMex DeviceErrorLog
                List<BelteMexError> deviceErrorList = new List<BelteMexError>();

                // try to get device errors; null means the read failed, which the catch below shows
                deviceErrorList = await _deviceService.GetDeviceErrorsAsync().ConfigureAwait(true) ?? throw new InvalidOperationException("Reading the device errors failed");


                // A null result was already turned into an exception above, so here only the empty
                // case goes to the else branch.
                if (deviceErrorList != null && deviceErrorList.Count > 0)
                {
                    // Add label to show that there is an error
                    ObservableCollection<BelteMexError> oc = new ObservableCollection<BelteMexError>(deviceErrorList);

                    if (oc != null && oc.Count > 0)
                    {
                        // Update List
                        DeviceErrorList.Clear();
                        // A new collection instance is assigned, and the property's change
                        // notification updates the binding.
                        DeviceErrorList = oc;
                    }
                }
                else
                {
                    // An empty read still reaches the timestamp and save steps below, so an empty
                    // history is stored as well.
                    AvailabilityErrorHistory = AppResources.NoErrorsLogged;

                }

                // Safe last refresh timestamp
                string RefreshErrorLogDate = DateTime.Now.ToString();
                // The stored text already includes the LastUpdated prefix, for example
                // "LastUpdated 10:05", and loadDBerrorData shows it unchanged.
                ErrorRefreshDateTime = $"{AppResources.LastUpdated}" +  " " + RefreshErrorLogDate;


                // Update and Safe Databse
                CurrentDevice.ErrorLog = deviceErrorList;
                // A one-element array, which loadDBerrorData reads at index 0.
                CurrentDevice.MetaDataErrorLog = new string[1] { ErrorRefreshDateTime };

                // Update database
                UserLiteDBService _dbService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
                // The cast needs the registered LiteDBService<User> to be a UserLiteDBService; a
                // failed cast or a null service throws, and the catch below handles it.
                _dbService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);
            }
            catch (Exception ex)
            {
                // Any failure, including a null device result, ends here with an alert titled with
                // the ErrorHistory text.
                UserDialogs.Instance.HideLoading();

                this.Log().Debug($"Error when loading error data: " + ex.ToString());
                await UserDialogs.Instance.AlertAsync(AppResources.Error, AppResources.ErrorHistory);
            }

            // Runs after success and after a caught failure, but not after the early return above,
            // which leaves the flag as it is.
            Device.BeginInvokeOnMainThread(() =>
            {
                ErrorListIsRefreshing = false;
            });
        }
        
        // ExtendedDeviceErrorHistoryCommand
        // Uses Protocol file to get ProtocolData
        private async Task refreshExtendedErrorLog()
        {
            // Stops background polling, subscribes to FTP progress messages to drive the progress
            // dialog, and downloads the protocol file. It then saves the bytes on CurrentDevice
            // and in the database, and parses them into ExtendedErrorList.
            try
            {
                byte[] data;

                // Get File AsyncOperation ()
                using (var progressDialog = _dialogs.Progress(AppResources.LoadErrorFile))
                {
                    // Polling is stopped before the transfer, and this method does not restart it.
                    _deviceService.StopBackgroundParameterPolling();

                    await Task.Delay(500);

                    // setup progress bar
                    MessagingCenter.Subscribe<FtpTransferProgressMessage>(this, "FtpTransferProgressMessage", (message) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Progress at or above 100 is ignored. ProgressValue is a fraction
                            // scaled to percent, so 0.456 becomes 45.6 and rounds to 46.
                            if (progressDialog.PercentComplete < 100)
                            {
                                logger.Debug("Progress Dialog Message: " + message.ProgressText + " Value: " + message.ProgressValue );
                                progressDialog.Title = message.ProgressText;
                                progressDialog.PercentComplete = (int)(Math.Round(message.ProgressValue * 100d));
                            }
                            
                        });
                    });

                    // get Data
                    data = await _deviceService.GetProtocolFile().ConfigureAwait(true);
                }

                // Kept so saveErrorFileAsync can write the downloaded bytes; the device copy lets
                // loadDBerrorData restore them later.
                _protocolFile = data;
                CurrentDevice.ExtErrorDeviceData = data;
                // Stored as a plain date string; showErrorData adds the LastUpdated prefix when it
                // is displayed.
                CurrentDevice.MetaDataExtErrorDevice = new string[1] { $"{DateTime.Now.ToString()}" };

                // Update database
                UserLiteDBService _dbService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
                _dbService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);

                // fill data
                await showErrorData(data, null, null, DateTime.Now.ToString());

                // The data was parsed with no file path, so it went into ExtendedErrorList and set
                // ExtendedErrorRefreshDateTime.
                UserDialogs.Instance.HideLoading();

                // Stops forwarding transfer progress once the file has been parsed.
                MessagingCenter.Unsubscribe<FtpTransferProgressMessage>(this, "FtpTransferProgressMessage");
                

            }

            catch (Exception ex)
            {
                // Download, save or parse failures hide the loading indicator and show the
                // ErrorLoadingProcolFile alert before being logged.
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.ErrorLoadingProcolFile, AppResources.OK);
                this.Log().Debug($"Error when loading error data: " + ex.ToString());
            }

        }

        #region COMMAND Methods

        /// <summary>
        /// Writes the last downloaded or restored protocol bytes to a .300 file in the protocol
        /// directory. Picked files never set _protocolFile. Returns true only after a write; an
        /// empty buffer, a denied permission, a cancel at any dialog or an exception returns false.
        /// </summary>
        public async Task<bool> saveErrorFileAsync()
        {
            if (_protocolFile == null || _protocolFile.Length == 0)
            {
                // aktuell keine Datei vorhanden
                await _dialogs.AlertAsync(AppResources.FileIsEmpty);
                return false;
            }
            else if (!await PermissionHelper.getStorageWritePermissionAsync())
            {
                // Without storage write permission, the user is told why and nothing is written.
                await _dialogs.AlertAsync(AppResources.StoragePermissionNeededMessage);
                return false;
            }

            // old parameter file will be overwritten
            bool yes = await UserDialogs.Instance.ConfirmAsync(AppResources.SaveCurrentErrorLogQuestion, null, AppResources.OK, AppResources.Cancel);

            if (!yes)
                return false;

            try
            {
                // Filename
                var filename = !String.IsNullOrWhiteSpace(CurrentDevice.SerialNumber)
                    ? CurrentDevice.SerialNumber.Replace('/', '_')
                    : CurrentDevice.Title;

                // The default name is the serial number with '/' replaced by '_', so "12/345"
                // becomes "12_345"; without a serial number the device title is used. Characters
                // invalid in file names are replaced as the user types, and an empty name is
                // marked invalid.
                var config = new PromptConfig
                {
                    InputType = InputType.Name,
                    Text = filename,
                    Title = AppResources.Filename,
                    OkText = AppResources.OK,
                    CancelText = AppResources.Cancel,
                    Placeholder = AppResources.Filename,
                    MaxLength = 27, // 27 chars + 3 chars(.300) = max. 30 chars
                    OnTextChanged = (args) =>
                    {
                        // only allow valid file characters (remove disallowed characters)
                        foreach (char invalidChar in Path.GetInvalidFileNameChars())
                        {
                            // For example, "a/b" becomes "a_b", because '/' is among the invalid
                            // file name characters.
                            if (args.Value.Contains(invalidChar))
                                args.Value = args.Value.Replace(invalidChar, '_');
                        }
                        if (args.Value.Count() == 0)
                            args.IsValid = false;
                    }
                };

                var result = await _dialogs.PromptAsync(config);
                // Cancelling the name prompt ends the save without writing.
                if (!result.Ok)
                    return false;

                // get dependencies
                var fileManager = DependencyService.Get<IDirectory>();

                var paramsDir = fileManager.getProtocolDir();
                // The .300 extension lets loadErrorFileData route the saved file back to
                // showErrorData.
                var fileName = result.Text + ".300";

                // overwrite old file if necessary
                if (File.Exists(Path.Combine(paramsDir, fileName)))
                {
                    // An existing file is replaced only after the user confirms; declining returns
                    // false.
                    var overwriteConfirm = await _dialogs.ConfirmAsync(AppResources.FileExists, AppResources.Attention, AppResources.Overwrite, AppResources.Cancel);

                    if (!overwriteConfirm)
                        return false;

                    // overwrite old file
                    File.WriteAllBytes(Path.Combine(paramsDir, fileName), _protocolFile);

                }

                // create new file
                var filePath = fileManager.CreatePathToFile(paramsDir, fileName);
                // The bytes are written to the path built by CreatePathToFile, which covers both
                // new files and confirmed overwrites.
                File.WriteAllBytes(filePath, _protocolFile);

                // Show Toast according to the device
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    // The toast names a different folder on Android than on other platforms.
                    _dialogs.Toast(AppResources.ErrorLogSaved + " Documents/protocol");
                }
                else
                {
                    _dialogs.Toast(AppResources.ErrorLogSaved + "QuabeTro/Protocol");
                }
                

                return true;


            }
            catch (Exception ex)
            {
                // Write failures are logged, shown as a toast, and reported to the caller as
                // false.
                this.Log().Debug(ex,"Exception when saving Error Data");
                _dialogs.Toast(AppResources.SaveErrorHistoryFileFailed);

                return false;
            }
        }

        /// <summary>
        /// Rows that have a protocol entry open the detail page. Rows that have an event show an
        /// alert built from the fault type's source and detail texts, titled with the fault type
        /// text. Rows with neither do nothing.
        /// </summary>
        internal async Task extendedErrorListViewItem_SelectedAsync(ExtendedErrorListItem extendedError)
        {
            if (extendedError.ProtocolDataEntry != null)
            {
                ExtendedErrorDetailViewModel extendedErrorDetailVM = new ExtendedErrorDetailViewModel(extendedError.ProtocolDataEntry);
                // Awaiting the command's observable waits for the navigation to finish, and
                // ObserveOn brings the continuation back to the main scheduler.
                await HostScreen.Router.Navigate.Execute(extendedErrorDetailVM).ObserveOn(MainThreadScheduler);
            }
            else if (extendedError.ProtocolDataEvent != null)
            {
                clsProtocolDataEvent protocolEntry = extendedError.ProtocolDataEvent;
                string source = clsProtocolFaultTypeConverter.getEnumCultureStringSource(protocolEntry.FaultType);
                string detail = clsProtocolFaultTypeConverter.getEnumCultureStringDetail(protocolEntry.FaultType);
                string faultState = clsProtocolFaultTypeConverter.getEnumCultureString(protocolEntry.FaultType);

                StringBuilder errorDetails = new StringBuilder();

                // The alert body reads "source: X", then a blank line, then "Detail: Y".
                errorDetails.Append($"source: {source}");
                errorDetails.AppendLine();
                errorDetails.AppendLine();
                errorDetails.Append($"Detail: {detail}");

                await _dialogs.AlertAsync(errorDetails.ToString(), faultState, AppResources.OK);
            }

        }

        /// <summary>
        /// Same branching as the extended list handler, but with localized labels and the detail
        /// text on its own line.
        /// </summary>
        internal async Task errorFileListViewItem_SelectedAsync(ExtendedErrorListItem extendedError)
        {
            if (extendedError.ProtocolDataEntry != null)
            {
                ExtendedErrorDetailViewModel extendedErrorDetailVM = new ExtendedErrorDetailViewModel(extendedError.ProtocolDataEntry);
                await HostScreen.Router.Navigate.Execute(extendedErrorDetailVM).ObserveOn(MainThreadScheduler);
            }
            else if (extendedError.ProtocolDataEvent != null)
            {
                clsProtocolDataEvent protocolEntry = extendedError.ProtocolDataEvent;
                string source = clsProtocolFaultTypeConverter.getEnumCultureStringSource(protocolEntry.FaultType);
                string detail = clsProtocolFaultTypeConverter.getEnumCultureStringDetail(protocolEntry.FaultType);
                string faultState = clsProtocolFaultTypeConverter.getEnumCultureString(protocolEntry.FaultType);
            
                StringBuilder errorDetails = new StringBuilder();

                // The alert body reads the Source label and its text, a blank line, the Detail
                // label, then the detail text on the next line.
                errorDetails.Append($"{AppResources.Source}: {source}");
                errorDetails.AppendLine();
                errorDetails.AppendLine();
                errorDetails.Append($"{AppResources.Detail}: ");
                errorDetails.AppendLine();
                errorDetails.Append($"{detail}");

                await _dialogs.AlertAsync(errorDetails.ToString(), faultState, AppResources.OK);
            }

        }


        internal void onDisappearing()
        {
            
        }
        #endregion

        /// <summary>
        /// Called on each activation and reloads the saved data from CurrentDevice into the lists
        /// and timestamps.
        /// </summary>
        private async void onViewActivated(CompositeDisposable disposables)
        {
            await loadDBerrorData();
        }
    }
}
