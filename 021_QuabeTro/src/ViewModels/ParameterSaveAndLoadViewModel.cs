/*
 * Lets the user save the connected device's user-editable holding registers to CSV files in the
 * app's params directory, list and delete those files, import a picked file into that directory,
 * and write a file's values back to the device. Saving walks the device menu's user data set,
 * takes each register range from the device's cached DataStore or reads it fresh through the
 * device service, and writes one "address;value" line per register. Loading parses those lines
 * into a dictionary and sends them either as one multi-register write or register by register.
 * ParameterFiles is rebuilt from disk on each activation, after a delete, after a save that runs
 * to its end and after an iOS import.
 */
using System;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.FilePicker;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using QuabeTro.Services;
using NLog;
using Xamarin.Forms;
using QuabeTro.Models;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using QuabeTro.Helper;
using QuabeTro.LanguageResources;
using System.Linq;
using Splat;
using System.Threading.Tasks;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro.ViewModels
{
    public class ParameterSaveAndLoadViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed to the prompt as MaxLength, so a saved name has at most 27 typed characters
        /// before ".csv" is appended.
        /// </summary>
        private const int MAX_FILENAME_LENGTH = 27;

        private ObservableCollection<ParameterFile> _parameterFiles;
        private IBelteMex _currentDevice;
        /// <summary>
        /// Static logger used only when a file line's value fails to parse during a load.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private IDeviceService _deviceService;

        private IUserDialogs _dialogs;
        /// <summary>
        /// Set by the file import to the copied file's path and read by askForUpdateFileList when
        /// the user chooses to load it at once.
        /// </summary>
        public string filePath;
        /// <summary>
        /// Raised just before the iOS load prompt and cleared again by askForUpdateFileList.
        /// </summary>
        public bool tryingToLoadFile = false;

        #region Properties

        public ObservableCollection<ParameterFile> ParameterFiles
        {
            get => _parameterFiles;
            set => this.RaiseAndSetIfChanged(ref _parameterFiles, value);
        }

        public IBelteMex CurrentDevice
        {
            get => _currentDevice;
            set => this.RaiseAndSetIfChanged(ref _currentDevice, value);
        }

        private ParameterFile _selectedParameterFile;

        public ParameterFile SelectedParameterFile
        {
            get => _selectedParameterFile;
            set => this.RaiseAndSetIfChanged(ref _selectedParameterFile, value);
        }

        public ReactiveCommand<ParameterFile, System.Reactive.Unit> ParamFile_SelectedCommand { get; set; }

        private string _pathToParamsList;

        public string PathToParamsList
        {
            get => _pathToParamsList;
            set => this.RaiseAndSetIfChanged(ref _pathToParamsList, value);
        }

        /// <summary>
        /// Each access builds a new Command; the command parameter is expected to be the
        /// ParameterFile of the row being deleted.
        /// </summary>
        public Command OnDeleteCommand
        {
            get
            {
                return new Command((sender) =>
                {
                    OnDelete(sender);
                });
            }
        }
        
        public Command SaveButtonClickedCommand
        {
            get
            {
                return new Command((async () =>
                {
                    await SaveParameter_ClickedAsync();
                }));
            }
        }
        
        public Command LoadToolBarButton_ClickedCommand
        {
            get
            {
                return new Command((async () =>
                {
                    await LoadParameter_ClickedAsync();
                }));
            }
        }

        #endregion

        /// <summary>
        /// All services are optional; without a device service CurrentDevice stays null. Dialogs
        /// come from the UserDialogs singleton, and the list is loaded whenever the view activates,
        /// not here.
        /// </summary>
        public ParameterSaveAndLoadViewModel(IDeviceService deviceService = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base(AppResources.LoadParameter, mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            Title = AppResources.LoadParameter;
            _deviceService = deviceService;
            CurrentDevice = deviceService?.GetDevice();
            _dialogs = UserDialogs.Instance;
            ParameterFiles = new ObservableCollection<ParameterFile>();
            // Selecting a list item runs this command, which asks for confirmation and then writes
            // the file's values to the device.
            ParamFile_SelectedCommand = ReactiveCommand.CreateFromTask<ParameterFile>(OnParamFileSelectedAsync);
            this.WhenActivated(OnActivated);
        }

        public override async Task InitializeAsync(object navigationData)
        {
            await base.InitializeAsync(navigationData);
        }

        /// <summary>
        /// The loading overlay is hidden reliably because LoadParams catches its own exceptions and
        /// reports them through an alert.
        /// </summary>
        private async Task ParamFileSelectedAsync(ParameterFile sender)
        {
            var selectedFile = sender;
            if (await _dialogs.ConfirmAsync(
                LanguageResources.AppResources.TransmitParameter, null, AppResources.OK, AppResources.Cancel))
            {
                _dialogs.ShowLoading();
                await LoadParams(selectedFile.FilePath);
                _dialogs.HideLoading();
            }
        }

        /// <summary>
        /// Rebuilds ParameterFiles from the params directory; the collection is cleared first, so
        /// an empty directory leaves an empty list.
        /// </summary>
        public void UpdateFileList()
        {
            ParameterFiles.Clear();
            var fileManager = DependencyService.Get<IDirectory>();
            var paramsDir = fileManager.GetParamsDir();
             // The real directory path is replaced right away by a platform-specific label for
             // display; only paramsDir is used for the file scan.
             PathToParamsList = paramsDir;

            if (Device.RuntimePlatform == "Android")
            {
                PathToParamsList = "Documents/params";
            }
            else
            {
                PathToParamsList = "QuabeTro/Parameter";
            }
            var files = Directory.GetFiles(paramsDir);

            if (!files.Any())
            {
                return;
            }

            foreach (string f in files)
            {
                // Only non-empty .csv files are listed, and each candidate is read in full just to
                // test for emptiness.
                if (f.EndsWith(".csv") && File.ReadAllText(f) != string.Empty)
                {
                    ParameterFiles.Add(new ParameterFile
                    {
                        FileName = f.Split('/').Last(),
                        FilePath = f,
                        CreationDate = File.GetCreationTime(f)
                    });
                }
            }
        }

        private async Task OnParamFileSelectedAsync(ParameterFile listItem)
        {
            await ParamFileSelectedAsync(listItem).ConfigureAwait(false);
        }

        private void OnActivated(CompositeDisposable disposables)
        {
            UpdateFileList();
        }
        
        /// <summary>
        /// Order matters: write permission, then confirmation, then a file name, then an overwrite
        /// check, and only then are registers collected. Any early return skips the list refresh at
        /// the end.
        /// </summary>
        private async Task SaveParameter_ClickedAsync()
        {
            if (!await PermissionHelper.getStorageWritePermissionAsync())
            {
                return;
            }
            
            if (!await _dialogs.ConfirmAsync(AppResources.SaveCurrentParametersQuestion, null,
                AppResources.OK, AppResources.Cancel))
            {
                SelectedParameterFile = null;
                return;
            }

            try
            {
                // The serial number, with '/' turned into '_' so it forms one path segment, is
                // offered as the default name; for example "AB/12" becomes "AB_12". The device
                // title is used when the serial is blank.
                var name = !string.IsNullOrWhiteSpace(CurrentDevice.SerialNumber)
                    ? CurrentDevice.SerialNumber.Replace('/', '_')
                    : CurrentDevice.Title;
                PromptResult result = await _dialogs.PromptAsync(config: new PromptConfig()
                {
                    InputType = InputType.Name,
                    Text = name,
                    Title = AppResources.Filename,
                    OkText = AppResources.OK,
                    CancelText = AppResources.Cancel,
                    Placeholder = AppResources.Filename,
                    MaxLength = MAX_FILENAME_LENGTH,
                    OnTextChanged = args =>
                    {
                        // Every invalid file-name character is replaced with '_' as the user
                        // types, so the final name never needs rejecting for bad characters.
                        foreach (var c in Path.GetInvalidFileNameChars())
                        {
                            if (args.Value.Contains(c))
                            {
                                args.Value = args.Value.Replace(c, '_');
                            }
                        }

                        // An empty name disables confirmation, so result.Text is non-empty once
                        // result.Ok is true.
                        if (args.Value.Count() == 0)
                        {
                            args.IsValid = false;
                        }
                    }
                });
                if (!result.Ok)
                {
                    return;
                }

                var fileName = result.Text + ".csv";
                
                var fileManager = DependencyService.Get<IDirectory>();
                var paramsDir = fileManager.GetParamsDir();
                // An existing file with that name is overwritten only after the user confirms;
                // cancelling ends the save with nothing written.
                if (File.Exists(Path.Combine(paramsDir, fileName)))
                {
                    if (!await _dialogs.ConfirmAsync(AppResources.FileExists, AppResources.FileExists,
                        AppResources.Overwrite, AppResources.Cancel))
                    {
                        return;
                    }
                }

                var filePath = fileManager.CreatePathToFile(paramsDir, fileName);
                
                // Keys are register addresses and values are register contents across all
                // functions; adding an address twice throws, which the outer catch logs without an
                // alert.
                Dictionary<ushort, ushort> parametersToSaveDict = new Dictionary<ushort, ushort>();
                List<ModbusFunction> deviceFunctions = CurrentDevice.DeviceMenu.UserDataSet;

                foreach (var modbusFunction in deviceFunctions)
                {
                    switch (modbusFunction.FunctionCode)
                    {
                        // Function code 3 holds the holding registers the user can edit. The
                        // cached DataStore values are used when every address of the range is
                        // present. One missing address removes the values collected for this range
                        // and stops the scan, so the range is then read fresh from the device.
                        case 3:
                            var rangeCached = true;
                            for (var i = modbusFunction.StartAddress;
                                 i < modbusFunction.StartAddress + modbusFunction.RegisterCount;
                                 i++)
                            {
                                // DataStore.HoldingRegisters is indexed by the unsigned address,
                                // while the value added is cast down to ushort.
                                if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey((ushort) i))
                                {
                                    parametersToSaveDict.Add((ushort) i,
                                        (ushort) CurrentDevice.DataStore.HoldingRegisters[i]);
                                }
                                else
                                {
                                    // Example: StartAddress 10, RegisterCount 3, address 12
                                    // missing. Entries 10 and 11 are removed, and all three
                                    // addresses are then filled from the device read below.
                                    for (var k = modbusFunction.StartAddress; k < i; k++)
                                    {
                                        parametersToSaveDict.Remove((ushort) k);
                                    }
                                    rangeCached = false;
                                    break;
                                }
                            }

                            if (!rangeCached)
                            {
                                var registers =
                                    await _deviceService.GetDeviceParameter(modbusFunction);
                                // The read is accepted only if it returns exactly RegisterCount
                                // values; the j-th value goes to address StartAddress + j.
                                if (registers != null && registers.Count == modbusFunction.RegisterCount)
                                {
                                    int j = 0;
                                    for (var i = modbusFunction.StartAddress;
                                         i < modbusFunction.StartAddress + modbusFunction.RegisterCount;
                                         i++)
                                    {
                                        parametersToSaveDict.Add((ushort) i, registers[j]);
                                        j++;
                                    }
                                }
                                else
                                {
                                    // A failed or short read aborts the whole save, so no file is
                                    // written.
                                    await _dialogs.AlertAsync(
                                        LanguageResources.AppResources.CouldntSaveParameters);
                                    return;
                                }
                            }

                            break;


                        // Function code 4 entries add nothing to the file.
                        case 4:
                            break;
                    }

                    // After each holding-register function, fewer collected entries than that
                    // function's RegisterCount aborts the save, so a partial file is never written.
                    if (modbusFunction.FunctionCode == 3 &&
                        (parametersToSaveDict.Count == 0 ||
                         parametersToSaveDict.Count < modbusFunction.RegisterCount))
                    {
                        await _dialogs.AlertAsync(
                            LanguageResources.AppResources.CouldntSaveParameters);
                        return;
                    }
                }

                // Each line has the form "address;value", for example "12;300", which is the
                // format LoadParams splits on ';'.
                var paramsString = "";

                foreach (var param in parametersToSaveDict)
                {
                    paramsString += param.Key.ToString() + ";" + param.Value.ToString() + Environment.NewLine;
                }

                File.WriteAllText(filePath, paramsString);

                this.Log().Debug("File with FileName: " + fileName + "saved");
            }
            catch (Exception exception)
            {
                // Failures are only logged here; the user sees no alert, and the list refresh
                // below still runs.
                this.Log().Debug("Exception choosing file: " + exception.ToString());
            }

            UpdateFileList();
        }

        /// <summary>
        /// Sends a file's values to the device. A line without ';' or a repeated address makes
        /// ToDictionary throw, which ends in the CouldntLoadParameters alert, while an empty file
        /// leads to the InvalidFile alert.
        /// </summary>
        public async Task LoadParams(string filePath)
        {
            try
            {
                var lines = File.ReadLines(filePath)
                    .Select(line => line.Split(';'))
                    .ToDictionary(line => line[0], line => line[1]);

                if (lines != null && lines.Count > 0)
                {
                    // Only files with exactly these address and line-count combinations take the
                    // single bulk write; all others are written one register at a time.
                    if ((lines.ContainsKey("0") && lines.Count == 50) ||
                        (lines.ContainsKey("1") && lines.Count == 49))
                    {
                        // ushort.Parse throws on any bad value, so one malformed line aborts the
                        // bulk write and ends in the catch.
                        var parameterValues = lines.Values.Select(ushort.Parse).ToArray();
                        // The first key is the start address of the bulk write and must fit in a
                        // byte.
                        await _deviceService.WriteMultipleHoldingAsync(byte.Parse(lines.First().Key), parameterValues);
                    }
                    else
                    {
                        foreach (var line in lines)
                        {
                            // A value that doesn't parse is logged and skipped while the remaining
                            // lines are still written; a key that isn't a byte throws and stops
                            // the loop.
                            var isParamValueValid = ushort.TryParse(line.Value, out ushort parameterValue);
                            if (isParamValueValid)
                            {
                                // A write that returns false is passed over without a log entry.
                                if (await _deviceService.WriteHoldingAsync(byte.Parse(line.Key),
                                    parameterValue))
                                {
                                    this.Log().Debug("Wrote item: " + line.Key +
                                                     " successful");
                                }
                            }
                            else
                            {
                                logger.Error("Could not write item:" + line.Key + "with Value: " +
                                             line.Value);
                            }
                        }
                    }
                    
                    // The toast appears once either branch completes, even if some single-register
                    // writes were skipped or returned false.
                    _dialogs.Toast(LanguageResources.AppResources.ParameterTransmitted);

                    // Clearing the selection lets the same file be chosen again later.
                    SelectedParameterFile = null;

                    this.Log().Debug("File with FileName: " + filePath + "picked");
                }
                else
                {
                    await _dialogs.AlertAsync(LanguageResources.AppResources.InvalidFile);
                }
                
            }
            catch (Exception ex)
            {

                await _dialogs.AlertAsync(LanguageResources.AppResources.CouldntLoadParameters);
                this.Log().Debug("Exception when loading Parameters: \n" + ex.ToString());
            }
        }

        /// <summary>
        /// The picked file is copied into the params directory under its own name. Only on iOS is
        /// the user then asked whether to load it straight away.
        /// </summary>
        private async Task LoadParameter_ClickedAsync()
        {
            if (!await PermissionHelper.getStorageReadPermissionAsync())
            {
                return;
            }

            try
            {
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    string tempFileName = file.FileName;

                    var fileManager = DependencyService.Get<IDirectory>();
                    var paramsDir = fileManager.GetParamsDir();

                    // The picked file is copied into the params directory and its path is stored
                    // here.
                    filePath = fileManager.CreatePathToFile(paramsDir, tempFileName);
                    // WriteAllBytes replaces any existing file with the same name without asking.
                    File.WriteAllBytes(filePath, file.DataArray);
                    tryingToLoadFile = true;
                    if (Device.RuntimePlatform == "iOS" && tryingToLoadFile)
                    {
                        await askForUpdateFileList();
                    }
                }
            }
            catch (Exception ex)
            {
                await _dialogs.AlertAsync(LanguageResources.AppResources.CouldntLoadParameters,
                    null, AppResources.OK);
                System.Console.WriteLine("Exception choosing file: " + ex.ToString());
            }
        }

        /// <summary>
        /// The load runs on a thread-pool task, and the list refresh is posted to the main thread
        /// because it changes the bound ParameterFiles collection.
        /// </summary>
        public async Task askForUpdateFileList()
        {
            // The flag is cleared before the prompt, whether or not the user agrees to load.
            tryingToLoadFile = false;
            if (await _dialogs.ConfirmAsync(
                AppResources.LoadFileImmediately,
                null,
                AppResources.Yes,
                AppResources.Cancel))
            {
                await Task.Run(async () => { await LoadParams(filePath); });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateFileList();
            });
        }

        /// <summary>
        /// Removes the file from disk and rebuilds the list from the directory, so the view shows
        /// what remains on disk.
        /// </summary>
        private void OnDelete(object sender)
        {
            File.Delete((sender as ParameterFile).FilePath);
            ParameterFiles.Clear();
            UpdateFileList();
        }
    }

    /// <summary>
    /// One row of the file list, built by UpdateFileList from a .csv file in the params directory.
    /// </summary>
    public class ParameterFile
    {
        /// <summary>
        /// The last '/'-separated segment of FilePath, extension included.
        /// </summary>
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Taken from the file system's creation time when the list is built.
        /// </summary>
        public DateTime CreationDate { get; set; }
    }
}
