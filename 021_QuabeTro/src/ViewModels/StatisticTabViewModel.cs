/*
 * Drives the statistics tab, which shows one list of chart entries decoded from the statistic data
 * downloaded from the connected device and another decoded from a ".100" file the user picks. A
 * two-item segmented control switches between the two lists and keeps the chosen index in
 * App.currentStatisticSegment. Both sources go through showStatisticData, which decodes the bytes
 * with clsOperationData, builds a fresh ChartListItem collection and swaps it into ChartList or
 * ChartFileList. Raw bytes and metadata are cached on CurrentDevice so that each activation can
 * show them again without a new download. Device data can also be saved as a ".100" file in the
 * statistic directory.
 */
using System;
using QuabeTro.Messages;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Resources;
using System.Timers;

using Xamarin.Forms;
using Acr.UserDialogs;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services;
using QuabeTro.Services.Database;
using DranoDor.LorneNix.Standard.OperationData;
using QuabeTro.Helper;
using System.Collections.ObjectModel;


namespace QuabeTro.ViewModels
{
    public partial class StatisticTabViewModel : BaseViewModel
    {
        /// <summary>
        /// Static logger that only the FTP progress handler in loadStatisticDeviceData uses.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        IDeviceService _deviceService;
        /// <summary>
        /// Holds the device bytes from the last download, or from CurrentDevice when loaded on
        /// activation. File data never goes here, so saveStatisticFileAsync only ever writes device
        /// data.
        /// </summary>
        byte[] _statisticData;
        /// <summary>
        /// Scratch item that showStatisticData sets for each entry and resets to null after adding
        /// it.
        /// </summary>
        ChartListItem _chartListItem;
        /// <summary>
        /// Collection that showStatisticData fills and then assigns to ChartList or ChartFileList
        /// in a single step.
        /// </summary>
        ObservableCollection<ChartListItem> _chartList;
        IUserDialogs _dialogs;

        /// <summary>
        /// Device whose StatisticDeviceData, StatisticFileData and metadata arrays carry the
        /// statistic state between activations. It is null when the constructor gets no device
        /// service.
        /// </summary>
        public IBelteMex CurrentDevice { get; set; }

        /// <summary>
        /// Entries decoded from device data, shown when SelectedSegmentIndex is 0.
        /// </summary>
        [ReactiveAttribute] public partial ObservableCollection<ChartListItem> ChartList { get; set; }
        /// <summary>
        /// Entries decoded from a picked file, shown when SelectedSegmentIndex is 1.
        /// </summary>
        [ReactiveAttribute] public partial ObservableCollection<ChartListItem> ChartFileList { get; set; }
        public bool GetDataButtonIsVisible { get; set; }

        /// <summary>
        /// Each read of this and the other Command properties returns a new Command wrapping the
        /// async call.
        /// </summary>
        public Command RefreshStatisticListCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await loadStatisticDeviceData();
                });
            }
        }

        public Command SaveStatisticFileListCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await saveStatisticFileAsync();
                });
            }
        }

        public Command RefreshListViewCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await refreshListViewAsync();
                });
            }
        }

        public Command LoadStatisticFileListCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await loadStatisticFileData();
                });
            }
        }

        /// <summary>
        /// Opens the detail page for a tapped list item. It is built in the constructor from
        /// navigateToDetail.
        /// </summary>
        public ReactiveCommand<ChartListItem, System.Reactive.Unit> NavigateToDetailCommand { get; set; }

        public Command SegmentFrameTapCommand
        {
            // The command parameter must be the segment's label text, because
            // selectedSegment_ClickedAsync matches segments by LabelText.
            get { return new Command((sender) => selectedSegment_ClickedAsync(sender)); }
        }

        public int segementedStackWidth { get; set; }

        [ReactiveAttribute] public partial ObservableCollection<SegementedStackItem> SegmentedStackChildren { get; set; }

        /// <summary>
        /// Returns an empty string while the segment list is null or the index is past its end.
        /// </summary>
        public string SelectedSegment
        {
            // Return Segement LabelText
            get => SegmentedStackChildren != null && SelectedSegmentIndex < SegmentedStackChildren.Count ? SegmentedStackChildren[SelectedSegmentIndex].LabelText : string.Empty;
        }
        /// <summary>
        /// 0 selects the device list and 1 the file list. Other values hide neither list and set no
        /// hint text.
        /// </summary>
        public int SelectedSegmentIndex { get; set; }

        [ReactiveAttribute] public partial bool ChartListIsVisible { get; set; }
        [ReactiveAttribute] public partial bool ChartListFileIsVisible { get; set; }

        /// <summary>
        /// LastUpdated Datetime to show in Footer
        /// </summary>
        [ReactiveAttribute] public partial string StatisticRefreshDateTime { get; set; }
        /// <summary>
        /// Footer text for the file list: the file name, with its last write time in parentheses
        /// when one is available.
        /// </summary>
        [ReactiveAttribute] public partial string StatisticFileRefreshDateTime { get; set; }
        /// <summary>
        /// Hint text shown in place of an empty list. It is cleared once the active list has
        /// entries.
        /// </summary>
        [ReactiveAttribute] public partial string AvailabilityStatistic { get; set; }

        /// <summary>
        /// Only hidden in this class, at the end of showStatisticData. Download progress goes to
        /// the Acr progress dialog instead.
        /// </summary>
        [ReactiveAttribute] public partial bool ProgressBarIsVisible { get; set; }
        [ReactiveAttribute] public partial string ProgressBarText { get; set; }
        [ReactiveAttribute] public partial double CurrentProgress { get; set; }

        /// <summary>
        /// Order matters here: the collections must exist before setupSegmentedControl and the
        /// activation handler use them, and setupSegmentedControl itself is queued to the main
        /// thread, so it runs after the constructor returns.
        /// </summary>
        public StatisticTabViewModel(IDeviceService deviceService, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.Statistic, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = AppResources.Statistic;
            _deviceService = deviceService;
            _dialogs = UserDialogs.Instance;
            CurrentDevice = deviceService?.GetDevice();
            ChartList = new ObservableCollection<ChartListItem>();
            ChartFileList = new ObservableCollection<ChartListItem>();
            SegmentedStackChildren = new ObservableCollection<SegementedStackItem>();
            NavigateToDetailCommand = ReactiveCommand.Create<ChartListItem>(navigateToDetail);
            setupSegmentedControl();
            this.WhenActivated(loadDBstatisticDataOnActivated);
        }

        internal void navigateToChartDetailPage(ChartListItem sender)
        {
            // The detail view model gets only the selected chart entry and passes null for its
            // schedulers and screen.
            StatisticTabDetailViewModel viewModel = new StatisticTabDetailViewModel(sender.SelectedChartEntry, null, null, null);
            // Navigate.Execute returns a cold observable, so the navigation only takes place
            // because of the Subscribe call.
            HostScreen.Router.Navigate.Execute(viewModel).ObserveOn(MainThreadScheduler).Subscribe();
        }

        void navigateToDetail(ChartListItem sender)
        {
            navigateToChartDetailPage(sender);
        }

        /// <summary>
        /// async void because WhenActivated takes a callback that returns nothing. The disposables
        /// are not used, so cached data is shown again on every activation.
        /// </summary>
        async void loadDBstatisticDataOnActivated(CompositeDisposable disposables)
        {
            await loadDBstatisticData();
        }
        
        /// <summary>
        /// Builds the two segments, each half the screen width, with the device segment drawn as
        /// selected. It then restores the stored segment index and applies it through the click
        /// handler, which recolours both segments and sets the list visibility and hint.
        /// </summary>
        void setupSegmentedControl()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OSAppTheme currentTheme = GlobalSettings.Instance.CurrentTheme;
                Color _unselectedColor = Color.White;
                if (currentTheme == OSAppTheme.Dark)
                {
                    // In dark theme, unselected segments use the ZAgrayDark resource instead of
                    // white.
                    _unselectedColor = (Color)Application.Current.Resources["ZAgrayDark"];
                }

                // Clearing first stops the list from doubling if this runs again.
                SegmentedStackChildren.Clear();
                SegmentedStackChildren.Add(new SegementedStackItem()
                {
                    IsActive = true,
                    LabelText = AppResources.StatisticDevice,
                    LabelTextColor = Color.White,
                    FrameBackgroundColor = (Color)Application.Current.Resources["ZAblue"],
                    FrameWidth = App.ScreenWidth / 2,
                });

                SegmentedStackChildren.Add(new SegementedStackItem()
                {
                    IsActive = true,
                    LabelText = AppResources.StatisticFile,
                    LabelTextColor = (Color)Application.Current.Resources["ZAblue"],
                    FrameBackgroundColor = _unselectedColor,
                    FrameWidth = App.ScreenWidth / 2,
                });


                // The index comes from a static on App, so the last tab chosen survives new
                // instances of this view model. It must be 0 or 1, or the indexer on the next line
                // throws.
                SelectedSegmentIndex = App.currentStatisticSegment;
                selectedSegment_ClickedAsync(SegmentedStackChildren[SelectedSegmentIndex].LabelText);

                if (SelectedSegmentIndex == 0)
                {
                    ChartListIsVisible = true;
                    ChartListFileIsVisible = false;
                }
                else if (SelectedSegmentIndex == 1)
                {
                    ChartListIsVisible = false;
                    ChartListFileIsVisible = true;
                }
            });
        }

        /// <summary>
        /// Shows the cached file data first and then the cached device data. MetaDataStatisticFile
        /// holds [path, name] and MetaDataStatisticDevice holds [timestamp], matching the order in
        /// which loadStatisticFileData and loadStatisticDeviceData write them.
        /// </summary>
        async Task loadDBstatisticData()
        {
            if (CurrentDevice.StatisticFileData != null)
            {
                await showStatisticData(CurrentDevice.StatisticFileData, CurrentDevice.MetaDataStatisticFile[0], CurrentDevice.MetaDataStatisticFile[1]);
            }

            if (CurrentDevice.StatisticDeviceData != null)
            {
                // Only device data is copied into _statisticData, so the save command is able to
                // write it after an activation.
                _statisticData = CurrentDevice.StatisticDeviceData;
                await showStatisticData(CurrentDevice.StatisticDeviceData, null, null, CurrentDevice.MetaDataStatisticDevice[0]);
            }
        }

        /// <summary>
        /// Marks the segment whose LabelText equals the given text as active and every other
        /// segment as inactive. It then stores the index and updates list visibility and the hint.
        /// If no label matches, SelectedSegmentIndex keeps its previous value.
        /// </summary>
        void selectedSegment_ClickedAsync(object text)
        {
            var data = text as string;

            OSAppTheme currentTheme = GlobalSettings.Instance.CurrentTheme;
            Color _unselectedColor = Color.White;
            if (currentTheme == OSAppTheme.Dark)
            {
                _unselectedColor = (Color)Application.Current.Resources["ZAgrayDark"];
            }

            for (int i = 0; i < SegmentedStackChildren.Count; i++)
            {
                if (SegmentedStackChildren[i].LabelText.Equals(data))
                {
                    SegementedStackItem updatedItem = SegmentedStackChildren[i];
                    updatedItem.IsActive = true;
                    updatedItem.LabelTextColor = Color.White;
                    updatedItem.FrameBackgroundColor = (Color)Application.Current.Resources["ZAblue"];

                    // Writing the item back through the indexer raises a Replace notification on
                    // the ObservableCollection, so views bound to the collection pick up the new
                    // colours.
                    SegmentedStackChildren[i] = updatedItem;

                    SelectedSegmentIndex = i;
                }
                else
                {
                    SegementedStackItem updatedItem = SegmentedStackChildren[i];
                    updatedItem.IsActive = false;
                    updatedItem.LabelTextColor = (Color)Application.Current.Resources["ZAblue"];
                    updatedItem.FrameBackgroundColor = _unselectedColor;

                    SegmentedStackChildren[i] = updatedItem;
                }
            }

            // Stored on App so that setupSegmentedControl can restore the tab later.
            App.currentStatisticSegment = SelectedSegmentIndex;

            if (SelectedSegmentIndex == 0)
            {
                ChartListIsVisible = true;
                ChartListFileIsVisible = false;

                // An empty device list asks the user to refresh, and an empty file list asks them
                // to load a file.
                if (ChartList.Count == 0)
                {
                    AvailabilityStatistic = AppResources.RefreshToLoad;
                }
                else
                {
                    AvailabilityStatistic = string.Empty;
                }
            }
            else if (SelectedSegmentIndex == 1)
            {
                ChartListIsVisible = false;
                ChartListFileIsVisible = true;

                if (ChartFileList.Count == 0)
                {
                    AvailabilityStatistic = AppResources.LoadDataFromFile;
                }
                else
                {
                    AvailabilityStatistic = string.Empty;
                }
            }
        }

        /// <summary>
        /// Decodes statisticData and rebuilds one of the two lists. A non-null filePath selects
        /// ChartFileList and the file footer; otherwise ChartList is filled and refreshTime goes
        /// into the device footer. Errors are logged and shown as an alert instead of being thrown.
        /// </summary>
        async Task showStatisticData(byte[] statisticData = null, string filePath = null, string fileName = null, string refreshTime = null)
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                clsOperationData operationData = new clsOperationData();
                List<string> errors = new List<string>();
                bool warning = false;
                
                // Get Statistic Data 
                if (statisticData != null && !warning)
                {
                    List<string> warnings = new List<string>();
                    operationData.getDataFromBytes(statisticData, ref warning, ref errors, ref warnings);
                }
                // No Statistic Data, show Error
                else
                {
                    // Without bytes the user is alerted, but the method carries on and still
                    // clears the target list below.
                    this.Log().Debug("Statistic getDataFromBytes has Errors: " + errors.ToString());
                    this.Log().Debug("Exception Getting Operation Data from Bytes: ");
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(AppResources.ErrorGettingStatisticData);
                }

                if (filePath != null)
                {
                    ChartFileList.Clear();
                }
                else
                {
                    ChartList.Clear();
                }
                
                // Building into a new collection and then assigning it raises one property change,
                // not one change per added entry.
                _chartList = new ObservableCollection<ChartListItem>();
                _chartListItem = null;

                // Create list of graphs
                for (int i = 0; i < operationData.Entries.Count; i++)
                {
                    this.Log().Debug(operationData.Entries[i].UserDataGroupType);
                    this.Log().Debug(operationData.Entries[i].UserDataGroupType.ToString());

                    // The group enum name is used as a resource key in the current language.
                    // ResourceManager.GetString gives null for a missing key, so the label can be
                    // empty.
                    var resourceManager = new ResourceManager(typeof(AppResources));
                    var key = operationData.Entries[i].UserDataGroupType.ToString();
                    var typeOfGroup = resourceManager.GetString(key, new CultureInfo(GlobalSettings.Instance.CurrentLanguage));

                    OSAppTheme currentTheme = GlobalSettings.Instance.CurrentTheme;
                    // Icon file names are built from a kind and a theme suffix, for example
                    // "list_white.png" in dark theme or "statistic_blue.png" in light theme.
                    string _iconName = "_blue";
                    if (currentTheme == OSAppTheme.Dark)
                    {
                        _iconName = "_white";
                    }

                    // Status and error message groups get the list icon, and all other groups get
                    // the statistic icon.
                    if (operationData.Entries[i].UserDataGroupType == clsUserDataGroups.USER_DATA_GROUPS.StatusMessages ||
                        operationData.Entries[i].UserDataGroupType == clsUserDataGroups.USER_DATA_GROUPS.ErrorMessages)
                    {
                        _chartListItem = new ChartListItem
                        {
                            UserDataGroupType = typeOfGroup,
                            SelectedChartEntry = operationData.Entries[i],
                            ImageSourceStatisticIcon = "list" + _iconName + ".png"
                        };

                    }
                    else
                    {
                        _chartListItem = new ChartListItem
                        {
                            UserDataGroupType = typeOfGroup,
                            SelectedChartEntry = operationData.Entries[i],
                            ImageSourceStatisticIcon = "statistic" + _iconName + ".png"
                        };
                    }

                    _chartList.Add(_chartListItem);
                    _chartListItem = null;
                }

                if (filePath != null)
                {
                    ChartFileList = _chartList;

                    if (ChartFileList.Count > 0)
                    {
                        AvailabilityStatistic = string.Empty;

                        // The platform service may give a resolved path for the picked file. When
                        // it returns null, the raw picker path is used.
                        string path = Xamarin.Forms.DependencyService.Get<IDirectory>().GetActualPathFromFile(filePath);

                        DateTime lastModified = new DateTime();
                        if (path != null)
                        {
                            lastModified = File.GetLastWriteTime(path);
                        }
                        else
                        {
                            lastModified = File.GetLastWriteTime(filePath);
                        }
                        // File.GetLastWriteTime reports a year-1601 time for a file it cannot
                        // find, so in that case only the name is shown.
                        if (lastModified.Year == 1601)
                        {
                            StatisticFileRefreshDateTime = fileName;
                        }
                        else
                        {

                            var dateTime = lastModified.ToString();
                            StatisticFileRefreshDateTime = fileName + " (" + dateTime + ")";
                        }
                    }
                }
                else
                {
                    ChartList = _chartList;
                    // The footer only changes when entries were decoded, so an empty result leaves
                    // the previous timestamp in place.
                    if (ChartList.Count > 0)
                    {
                        AvailabilityStatistic = string.Empty;
                        StatisticRefreshDateTime = AppResources.LastUpdated + " " + refreshTime;
                    }
                }
                this.Log().Debug("Get Operation Data from Bytes completed");
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                this.Log().Debug(ex, "Exception Getting Operation Data from Bytes: ");
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.ErrorGettingStatisticData);
            }

            // Runs after both success and failure, so the progress bar is hidden and the FTP
            // progress handler is removed either way.
            Device.BeginInvokeOnMainThread(() =>
            {
                ProgressBarIsVisible = false;
            });

            MessagingCenter.Unsubscribe<FtpTransferProgressMessage>
                (this, "FtpTransferProgressMessage");
        }

        /// <summary>
        /// Downloads the statistic file from the device while showing an Acr progress dialog fed by
        /// FtpTransferProgressMessage, caches the bytes and a timestamp on CurrentDevice, and shows
        /// them in ChartList.
        /// </summary>
        async Task loadStatisticDeviceData()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                var cancelled = false;

                // Disposing the dialog at the end of the using block closes it once the download
                // returns or throws.
                using (var dialog = _dialogs.Progress(AppResources.LoadStatisticFile))
                {
                    // Background parameter polling is paused so it does not share the link with
                    // the file transfer, and the 500 ms delay lets a running poll settle before
                    // the transfer starts. Polling is resumed after the data is shown, or when
                    // the transfer fails.
                    _deviceService.StopBackgroundParameterPolling();
                    await Task.Delay(500);

                    MessagingCenter.Subscribe<FtpTransferProgressMessage>(
                        this,
                        "FtpTransferProgressMessage",
                        (message) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (!cancelled)
                                {
                                    // ProgressValue is a fraction, so 0.42 becomes 42 percent.
                                    // Updates stop once the dialog reaches 100.
                                    if (dialog.PercentComplete < 100)
                                    {
                                        // this only gets called if the user hasn't canceled
                                        // and the dialog isn't already what it considers complete
                                        logger.Debug("Progress Dialog Message: " + message.ProgressText + " Value: " + message.ProgressValue.ToString());
                                        dialog.Title = message.ProgressText;
                                        dialog.PercentComplete = (int)Math.Round(message.ProgressValue * 100);
                                    }
                                }
                            });
                        });

                    _statisticData = await _deviceService.GetStatisticDataFile();
                }

                // Caching on CurrentDevice lets loadDBstatisticData show this download again on
                // the next activation, with the timestamp string as its footer.
                CurrentDevice.StatisticDeviceData = _statisticData;
                CurrentDevice.MetaDataStatisticDevice = new string[] { DateTime.Now.ToString() };
                
                var _liteDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();

                await showStatisticData(_statisticData, null, null, DateTime.Now.ToString());

                _deviceService.StartBackgroundParameterPolling();

                UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                this.Log().Debug(ex, "Exception Getting Operation Data from Bytes: ");
                // Polling is resumed here as well, so a failed download does not leave it stopped.
                _deviceService.StartBackgroundParameterPolling();
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(AppResources.ErrorGettingStatisticData);
            }

            // Unsubscribes again after showStatisticData, which covers the path where the download
            // threw before showStatisticData ran.
            MessagingCenter.Unsubscribe<FtpTransferProgressMessage>
                (this, "FtpTransferProgressMessage");
        }

        /// <summary>
        /// Removes the FTP progress subscription without touching the dialog or polling.
        /// </summary>
        void onCancel()
        {
            MessagingCenter.Unsubscribe<FtpTransferProgressMessage>
                (this, "FtpTransferProgressMessage");
        }

        /// <summary>
        /// Lets the user pick a statistic file. A null pick with storage read permission granted
        /// counts as a cancel. Without permission, the user is asked once, and if they grant it the
        /// picker opens again.
        /// </summary>
        async Task loadStatisticFileData()
        {
            try
            {
                var myFile = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
                if(myFile == null)
                {
                    bool checkFirstPermission = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.StorageRead>() == Xamarin.Essentials.PermissionStatus.Granted;
                    if (checkFirstPermission)
                    {
                        return;
                    }
                    else
                    {
                        var permisisionResult = await PermissionHelper.getStorageReadPermissionAsync();

                        if (permisisionResult)
                        {
                            myFile = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                string fileName = myFile.FileName;
                // Only names ending in ".100" are accepted. Others produce an alert and leave both
                // the lists and the cache as they are.
                if(!fileName.EndsWith(".100"))
                {
                    await Task.Delay(50);
                    await _dialogs.AlertAsync(AppResources.InvalidStatistcFileExtensionMsg, AppResources.InvalidStatistcFileExtensionMsg);
                    return;
                }

                byte[] contents = myFile.DataArray;

                CurrentDevice.StatisticFileData = contents;
                // The order [path, name] is what loadDBstatisticData reads back as indexes 0 and
                // 1.
                CurrentDevice.MetaDataStatisticFile = new string[] { myFile.FilePath, myFile.FileName };

                var _liteDBService = (UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>();
                // Saves the device with its file data under the current user's id, so the file
                // list can be rebuilt on a later activation.
                _liteDBService.upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);

                // Passing the path sends the result to ChartFileList and the file footer.
                await showStatisticData(contents, myFile.FilePath, myFile.FileName);

                System.Console.WriteLine("File name chosen: " + fileName);
                System.Console.WriteLine("File data: " + contents?.ToString());
            }
            catch (Exception ex)
            {
                await _dialogs.AlertAsync(AppResources.CouldntLoadStatistic);
                System.Console.WriteLine("Exception choosing file: " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the cached device bytes to a ".100" file and returns true only after the write.
        /// The steps run in this order: empty-data check, write permission, save confirmation,
        /// file-name prompt, optional overwrite confirmation, write.
        /// </summary>
        public async Task<bool> saveStatisticFileAsync()
        {
            if (_statisticData == null || _statisticData.Length == 0)
            {
                await _dialogs.AlertAsync(AppResources.FileIsEmpty);
                return false;
            }

            var permisisionResult = await PermissionHelper.getStorageWritePermissionAsync();

            if (permisisionResult == false)
            {
                return false;
            }

            bool _saveFile = await UserDialogs.Instance.ConfirmAsync(AppResources.SaveCurrentStatisticQuestion, null, AppResources.OK, AppResources.Cancel);
            if (!_saveFile)
            {
                return false;
            }

            try
            {
                // Uses the serial number as the default name, with '/' replaced because it
                // separates paths, so "12/34" becomes "12_34". A blank serial number falls back to
                // the device title.
                string deviceNumber = string.IsNullOrWhiteSpace(CurrentDevice.SerialNumber) ? 
                    CurrentDevice.Title : 
                    CurrentDevice.SerialNumber.Replace('/', '_');

                // MaxLength 27 plus the ".100" suffix keeps the file name at 31 characters or
                // fewer.
                PromptResult result = await _dialogs.PromptAsync(new PromptConfig()
                {
                    InputType = InputType.Name,
                    Text = deviceNumber,
                    Title = AppResources.Filename,
                    OkText = AppResources.OK,
                    CancelText = AppResources.Cancel,
                    Placeholder = AppResources.Filename,
                    MaxLength = 27,
                    OnTextChanged = (args) =>
                    {
                        // Invalid file-name characters are replaced with '_' as the user types,
                        // and empty text marks the input invalid.
                        char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

                        foreach (char character in invalidFileNameChars)
                        {
                            if (args.Value.Contains(character))
                            {
                                args.Value = args.Value.Replace(character, '_');
                            }
                        }

                        if (args.Value.Count() == 0)
                        {
                            args.IsValid = false;
                        }
                    }
                });

                if (!result.Ok)
                {
                    // not OK
                    return false;
                }
                else
                {
                    IDirectory fileManager = Xamarin.Forms.DependencyService.Get<IDirectory>();
                    string paramsDir = fileManager.getStatisticDir();

                    string fileName = result.Text + ".100";

                    // An existing file is replaced only after the user picks Overwrite.
                    if (File.Exists(Path.Combine(paramsDir, fileName)))
                    {
                        if (!await _dialogs.ConfirmAsync(AppResources.FileExists, AppResources.Attention, AppResources.Overwrite, AppResources.Cancel))
                        {
                            return false;
                        }
                    }

                    File.WriteAllBytes(fileManager.CreatePathToFile(paramsDir, fileName), _statisticData);

                    // The toast shows a different save location on Android than on other
                    // platforms.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        _dialogs.Toast(AppResources.StatisticSavedUnder + " Documents/statistic");
                    }
                    else
                    {
                        _dialogs.Toast(AppResources.StatisticSavedUnder + "QuabeTro/Statistic");
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                this.Log().Debug(ex, "Exception when saving Statistic Data");
                return false;
            }


        }

        /// <summary>
        /// Pull-to-refresh action: downloads from the device on segment 0 and opens the file picker
        /// on segment 1.
        /// </summary>
        public async Task refreshListViewAsync()
        {
            if (SelectedSegmentIndex == 0)
            {
                await loadStatisticDeviceData();
            }
            else if (SelectedSegmentIndex == 1)
            {
                await loadStatisticFileData();
            }
        }
    }
}
