/*
 * Manages the devices behind one Modbus gateway connection: it scans every address, adds a device
 * by address, starts auto addressing and opens a tapped device. The shared _device from the
 * service has its ModbusAddress changed before each request, so each read through _deviceService
 * goes to the address set last. A device that answers is identified by input register 1, read as a
 * product code and formatted as four hex digits to look up its main menu. It is then wrapped in a
 * new ZAWiFiDevice that copies the gateway's IP and port.
 */
using System;
using InputType = Acr.UserDialogs.InputType;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NLog;
using NLog.Fluent;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public partial class MbMasterMgmtViewModel : BaseViewModel
    {
        private readonly IDeviceService _deviceService;
        private readonly IBelteMex _device;
        private readonly IUserDialogs _userDialogs;
        private NLog.Logger logger;

        // Constructor
        public MbMasterMgmtViewModel(IDeviceService deviceService = null, IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Modbus Master Management", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            _userDialogs = UserDialogs.Instance;

            logger = LogManager.GetCurrentClassLogger();

            DeviceList = new ObservableCollection<BelteMexCellViewModel>();

            _deviceService = deviceService;

            // deviceService must be non-null here, and the device it returns must be a
            // ZAWiFiDevice, because the IP and port are later read through casts.
            _device = deviceService.GetDevice();


            HeaderLabelText = _device.Title;

            StartAutoAddressingCommand = ReactiveCommand.CreateFromTask(
                () => StartAutoAddressingAsync());

            DeviceScanCommand = ReactiveCommand.CreateFromTask(
                () => StartDeviceScanAsync());

            ItemTappedCommand = ReactiveCommand.CreateFromTask<IBelteMex>(
                 async (device) => await GoToDevicePage(device));

            AddDeviceCommand = ReactiveCommand.CreateFromTask(
                () => AddDevice());
        }

        /// <summary>
        /// Probes a single address. A cancelled prompt or non-numeric text does nothing. The int is
        /// truncated to a byte, so 300 becomes 44. The shared device keeps the entered address
        /// afterwards.
        /// </summary>
        private async Task AddDevice()
        {

            var addressInput = await _userDialogs.PromptAsync(new PromptConfig()
            {
                InputType = InputType.Number,
                Title = "Modbus Address",
                Message = "Enter the Modbus Address",
                CancelText = AppResources.Cancel,
                OkText = AppResources.OK
            });

            if (int.TryParse(addressInput.Text, out int mbAddress))
            {
                _device.ModbusAddress = (byte)mbAddress;
                // A null result means no answer at that address and leads to the not-found alert.
                var producCode = await _deviceService.GetSingleInputRegisterAsync(1);
                if (producCode != null)
                {
                    this.Log().Debug("Device with ProductCode" + producCode + " Found!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    // The product code is converted to text and parsed again, then shown as four
                    // upper-case hex digits, e.g. 255 gives "00FF" and 4660 gives "1234". If
                    // parsing fails, nothing is added and no alert is shown.
                    if (int.TryParse(producCode.ToString(), out int productCodeInt))
                    {
                        var productCodeHex = productCodeInt.ToString("X4");

                        var manager = new BelteMexLoadMenuManager();
                        var mainMenu = manager.GetDeviceMainMenuItem(productCodeHex);

                        var cellDevice = new ZAWiFiDevice(mainMenu)
                        {
                            ModbusAddress = (byte)mbAddress,
                            ProductCode = productCodeHex,
                            Title = "Device " + mbAddress,
                            IPv4Address = ((ZAWiFiDevice)_device).IPv4Address,
                            Port = ((ZAWiFiDevice)_device).Port
                        };

                        // The list is not checked for existing entries, so adding the same address
                        // twice gives two cells.
                        DeviceList.Add(new BelteMexCellViewModel(cellDevice));
                    }
                }
                else
                {
                    await _userDialogs.AlertAsync(AppResources.DeviceNotFound);
                }
            }
        }

        /// <summary>
        /// NavigateAndReset clears the back stack, so the tabbed device page becomes the new root.
        /// Navigation is observed on the main thread.
        /// </summary>
        private async Task GoToDevicePage(IBelteMex device)
        {
            // The slave's own connection through the gateway is opened first, as for every device the tabs show.
            await device.getDeviceService().ConnectAsync();
            var tabbedDeviceViewModel = new TabbedDeviceViewModel(device.getDeviceService());
            HostScreen.Router.NavigateAndReset.Execute(tabbedDeviceViewModel).ObserveOn(MainThreadScheduler).Subscribe();
        }

        // Command for List Scan
        private async Task StartDeviceScanAsync()
        {
            IsListRefreshing = true;

            // Tries addresses 1 to 247, the Modbus unicast range, one after another. Each await
            // finishes before the next address is set, so the total time grows with each device's
            // response time. The list is not cleared first, and the shared device ends at address
            // 247.
            for (int i = 1; i <= 247; i++)
            {
                _device.ModbusAddress = (byte)i;
                this.Log().Debug("Try getting  Device with Address: " + i);
                var producCode = await _deviceService.GetSingleInputRegisterAsync(1);

                if (producCode != null)
                {
                    this.Log().Debug("Device with ProductCode" + producCode + " Found!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    if (int.TryParse(producCode.ToString(), out int productCodeInt))
                    {
                        var productCodeHex = productCodeInt.ToString("X4");

                        var manager = new BelteMexLoadMenuManager();
                        var mainMenu = manager.GetDeviceMainMenuItem(productCodeHex);

                        var cellDevice = new ZAWiFiDevice(mainMenu)
                        {
                            ModbusAddress = (byte)i,
                            ProductCode = productCodeHex,
                            Title = "Device " + i,
                            IPv4Address = ((ZAWiFiDevice)_device).IPv4Address,
                            Port = ((ZAWiFiDevice)_device).Port
                        };

                        DeviceList.Add(new BelteMexCellViewModel(cellDevice));
                    }
                }
                else
                {
                    this.Log().Debug("///////////////////////////////Device not found////////////////////////////");
                }
            }

            IsListRefreshing = false;
        }

        /// <summary>
        /// The user chooses the first address for the auto-addressing run. Anything that throws,
        /// including dialogs and bus writes, is only logged at debug level.
        /// </summary>
        private async Task StartAutoAddressingAsync()
        {
            try
            {
                var startAddrInput = await _userDialogs.PromptAsync(new PromptConfig
                {
                    InputType = InputType.Number,
                    Title = "Start Address",
                    Message = "Choose Start Address",
                    CancelText = AppResources.Cancel,
                    OkText = AppResources.OK
                });

                if (int.TryParse(startAddrInput.Text, out int startAddress))
                {
                    // Values outside 1 to 247, such as 0 or 248, only show the range message.
                    if (startAddress >= 1 && startAddress <= 247)
                    {
                        // Address 0 is the Modbus broadcast address, so the following write goes
                        // to every device on the bus at once.
                        _device.ModbusAddress = 0;
                        // Writes the value 10 to holding register 0 before the auto-addressing
                        // call with the chosen start address.
                        await _deviceService.WriteHoldingAsync(0, 10);
                        await _deviceService.StartAutoAddressing((byte)startAddress);
                    }
                    else
                    {
                        await _userDialogs.AlertAsync(AppResources.AddressRangeMsg);
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Debug(e, "Exception when AutoAddressing");
            }
        }


        // ViewModel Properties
        public string HeaderLabelText { get; internal set; }

        /// <summary>
        /// Receives a cell for each device found by a scan or added by hand, in the order they are
        /// found.
        /// </summary>
        [Reactive] public partial ObservableCollection<BelteMexCellViewModel> DeviceList { get; set; }

        public ReactiveCommand<Unit, Unit> StartAutoAddressingCommand { get; set; }

        public ReactiveCommand<Unit, Unit> DeviceScanCommand { get; set; }

        /// <summary>
        /// Takes the device of the tapped cell and passes it to GoToDevicePage.
        /// </summary>
        public ReactiveCommand<IBelteMex, Unit> ItemTappedCommand { get; set; }

        public ReactiveCommand<Unit, Unit> AddDeviceCommand { get; set; }


        /// <summary>
        /// Set to true for the duration of StartDeviceScanAsync and back to false when the loop
        /// ends.
        /// </summary>
        public bool IsListRefreshing { get; set; }

    }
}
