/*
 * Connects to the Bluetooth device passed in as navigation data and authenticates it with the PIN
 * kept in secure storage under the device ID, trying a second time if the first attempt fails.
 * Once authenticated, it starts background parameter polling. A command toggles a timer; on each
 * tick, six input-register values are read from the device's data store, converted through the
 * device menu's parameter items, serialised to JSON and sent to an IoT hub. constructIoTMessage
 * reloads _parameterItems before convertRegisterItem looks anything up, so the converter depends
 * on that order. Each sensor in a message carries the same device ID, taken from input registers 3
 * to 8.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.Azure.Devices.Client;
using Newtonsoft.Json;
using NLog;
using Plugin.Connectivity;
using Plugin.SecureStorage;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using DranoDor.IoT.ModelHandlers.DeviceMessages;
using DranoDor.IoT.Models.Shared;
using QuabeTro.Converters;
using QuabeTro.Extensions;
using QuabeTro.Models;
using QuabeTro.Services;

namespace QuabeTro.ViewModels
{
    public partial class IoTgatewayViewModel : BaseViewModel
    {
        #region Private variables
        /// <summary>
        /// Created in InitializeAsync from the navigation data, then used to connect, authenticate
        /// and start polling.
        /// </summary>
        private IDeviceService _deviceService;
        /// <summary>
        /// Supplies the device menu and data store that each telemetry message reads. Set by the
        /// constructor and replaced in InitializeAsync.
        /// </summary>
        private IBelteMex _currentBelteMex;

        /// <summary>
        /// Refilled from the device menu on every message build; convertRegisterItem searches it,
        /// so it is only current after constructIoTMessage has refreshed it.
        /// </summary>
        private List<DeviceParameterItem> _parameterItems;
        /// <summary>
        /// Timer subscription that produces the periodic sends; disposing it stops them.
        /// </summary>
        private IDisposable _sendTelemetryDataSub;
        /// <summary>
        /// Decides whether the next call to startSendTelemetryData starts sending or stops it.
        /// </summary>
        private bool _isSending;
        private int _pointCount = 3;

        new static Logger logger = LogManager.GetCurrentClassLogger();
        static Acr.UserDialogs.IUserDialogs _userDialogs = UserDialogs.Instance;
        #endregion Private variables

        #region Commands
        /// <summary>
        /// The expression-bodied getter builds a new Command on every read. Each execution toggles
        /// sending, with a 10-second interval.
        /// </summary>
        public ICommand SendTelemetryDataCommand => new Command(() =>
        {
            startSendTelemetryData(10); //in seconds
        });
        #endregion Commands

        #region Properties
        [Reactive]
        public partial bool IsActivityIndicatorRunning { get; set; }
        [Reactive]
        public partial bool IsSendTelemetryDataButtonEnabled { get; set; }
        [Reactive]
        public partial string SendTelemetryDataButtonText { get; set; }

        #endregion Properties

        #region Constructor
        public IoTgatewayViewModel(
            QuabeTro.Models.BelteMex belteMex = null,
            System.Reactive.Concurrency.IScheduler mainThreadScheduler = null,
            System.Reactive.Concurrency.IScheduler taskPoolScheduler = null,
            ReactiveUI.IScreen hostScreen = null)
            : base("IoTGateway", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            SendTelemetryDataButtonText = "Start send telemetry data";
            _currentBelteMex = belteMex;
        }
        #endregion Constructor

        #region Initialize track list
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {

                //Restore device connection

                if (navigationData is IBelteMex)
                {
                    // _deviceService is only assigned here, so navigationData has to be an
                    // IBelteMex for ConnectAsync below to run. The cast also requires it to be a
                    // CyleRo, or an InvalidCastException is thrown.
                    _deviceService = new BluetoothDeviceService((CyleRo)((IBelteMex)navigationData));
                    _currentBelteMex = (IBelteMex)navigationData;

                }

                Title = "IoT Test";

                // PIN authentication and polling run only when the connection succeeds; otherwise
                // the method ends without reporting anything.
                if (await _deviceService.ConnectAsync())
                {
                    await Task.Delay(300);
                    //Restore pin
                    string savedPin = CrossSecureStorage.Current.GetValue(_currentBelteMex.ID.ToString());
                    if (await _deviceService.AuthenticateDevice(savedPin))
                    {
                        await Task.Delay(200);

                        //Start cyclic refresh
                        _deviceService.StartBackgroundParameterPolling();
                    }
                    else
                    {
                        // If the second attempt also fails, polling is not started and nothing is
                        // reported.
                        await Task.Delay(599);
                        //When Authentication fails on first attempt, try it one more time

                        if (await _deviceService.AuthenticateDevice(savedPin))
                        {
                            await Task.Delay(200);

                            //Start cyclic refresh
                            _deviceService.StartBackgroundParameterPolling();
                        }
                    }
                }

            }
            catch (Exception er)
            {
                // Logged and then rethrown, so the caller still sees the failure.
                logger.Debug(er, "Exception when initializing TabbedDeviceViewModel");
                throw;
            }

        }
        #endregion Initialize track list

        #region TellUs your Ideas: send device to cloud messages

        public void startSendTelemetryData(int interval)
        {
            // Calls alternate: the first starts the timer, the next stops it, and so on.
            if (_isSending == false)
            {
                logger.Debug("Start sending Telemetry Data every " + interval + " seconds... ");
                _isSending = true;
                SendTelemetryDataButtonText = "Stop sending telemetry data";
                IsActivityIndicatorRunning = true;


                // Observable.Interval first fires one full interval after subscribing, so with
                // interval 10 the first message goes out after about 10 seconds, not at once.
                _sendTelemetryDataSub = Observable
                   .Interval(TimeSpan.FromSeconds(interval))
                   .Subscribe(x =>
                   {
                       // The async void send is not awaited, so a slow send can still be running
                       // when the next tick builds another message.
                       sendDeviceToCloudMessagesAsync(constructIoTMessage());
                   });
            }
            else
            {
                _isSending = false;
                IsActivityIndicatorRunning = false;
                SendTelemetryDataButtonText = "Send telemetry data";
                // Disposing the subscription stops any further ticks.
                _sendTelemetryDataSub.Dispose();
            }

        }

        private Message constructIoTMessage()
        {
            // Collects the sensor readings below and serialises them with getJson.
            var deviceMessageHandler = new DeviceMessageMeasurementHandler(default(DEVICE_MESSAGE_TYPES));
            deviceMessageHandler.setCommunicationEndPoint(new CommunicationEndPoint("QuabeTro"));
            var deviceMenu = _currentBelteMex.DeviceMenu;
            _parameterItems = deviceMenu.getAllParameterItems();
            DateTime timeStamp = DateTime.UtcNow;
            // Computed fresh each time from the current register values.
            string deviceID = getDeviceSignature(_currentBelteMex.DataStore.InputRegisters);

            // Maps input-register addresses 14, 15, 21, 20, 22 and 23 to sensor names. An address
            // with no matching parameter item reports 0.
            deviceMessageHandler.setDeviceSensor(deviceID, new Sensor("Speed", convertRegisterItem(14), timeStamp), true);
            deviceMessageHandler.setDeviceSensor(deviceID, new Sensor("MotorCurrent", convertRegisterItem(15), timeStamp), true);
            deviceMessageHandler.setDeviceSensor(deviceID, new Sensor("DcLinkVoltage", convertRegisterItem(21), timeStamp), true);
            deviceMessageHandler.setDeviceSensor(deviceID, new Sensor("SupplyVoltage", convertRegisterItem(20), timeStamp), true);
            deviceMessageHandler.setDeviceSensor(deviceID, new Sensor("TemperatureIGBT", convertRegisterItem(22), timeStamp), true);
            deviceMessageHandler.setDeviceSensor(deviceID, new Sensor("TemperatureInside", convertRegisterItem(23), timeStamp), true);

            var jsonToSend = deviceMessageHandler.getJson();

            // The JSON is encoded as ASCII bytes to form the message body.
            return new Message(Encoding.ASCII.GetBytes(jsonToSend));
        }

        /// <summary>
        /// Concatenates registers 3 to 8 as hexadecimal text and skips missing keys. For example,
        /// {3:1, 4:255} gives "01FF", and an empty dictionary gives "". X2 pads to at least two
        /// digits, so a value above 255 adds more digits (4096 gives "1000").
        /// </summary>
        public static string getDeviceSignature(ConcurrentDictionary<int, int> InputRegister)
        {
            string deviceInputRegisterSingature = "";
            for (ushort i = 3; i <= 8; i++)
            {
                if (InputRegister.ContainsKey(i))
                {
                    deviceInputRegisterSingature = deviceInputRegisterSingature + InputRegister[i].ToString("X2");
                }
            }

            return deviceInputRegisterSingature;
        }

        /// <summary>
        /// Finds the first input-register parameter item at the address, formats the raw register
        /// value through RegisterItemConverter using the current language's culture, and parses the
        /// text back to a double.
        /// </summary>
        public double convertRegisterItem(ushort address)
        {
            RegisterItemConverter registerItemConverter = new RegisterItemConverter();
            DeviceParameterItem parameterItem = _parameterItems
                                                .Where(p => ((p.ModbusRegisterItem.RegisterType == REGISTER_TYPE.INPUT_REGISTER)
                                                            && (p.ModbusRegisterItem.RegisterAddress == address)))
                                                .FirstOrDefault();
            if (parameterItem != null)
            {
                parameterItem.Unit = Guid.Empty.ToString();
                double rundeWall;
                // The TryParse result is ignored, so text that won't parse yields 0. The
                // data-store indexer throws if the address has no stored value.
                double.TryParse(
                   (string)registerItemConverter.Convert(
                       _currentBelteMex.DataStore.InputRegisters[address],
                       null,
                       parameterItem,
                       new System.Globalization.CultureInfo(GlobalSettings.Instance.CurrentLanguage)), out rundeWall);
                return rundeWall;
            }
            else
            {
                logger.Debug("Parameter with Adress: " + address + " Does not exist");
                // A missing parameter definition is logged and reported as 0, so the message is
                // still sent.
                return 0;
            }

        }

        public async void sendDeviceToCloudMessagesAsync(Message message)
        {
            try
            {
                // Only WiFi or cellular counts as connected; any other state shows an alert
                // instead of sending.
                if (CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.WiFi) ||
                    CrossConnectivity.Current.ConnectionTypes.Contains(Plugin.Connectivity.Abstractions.ConnectionType.Cellular))
                {
                    // A new client is created for each message and disposed once the send
                    // completes.
                    using (var deviceClient = DeviceClient.CreateFromConnectionString(GlobalSettings.Instance.IoTTestDeviceConnectionString))
                    {
                        await deviceClient.SendEventAsync(message);
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("No Internet Connection");
                }
            }
            catch (Exception er)
            {
                // Exceptions are logged and swallowed here, since an exception escaping an async
                // void method cannot be caught by the timer that called it.
                logger.Debug(er, "Exception when sending Data to IoT Hub");
            }


        }


        #endregion TellUs your Ideas: send device to cloud messages
    }
}
