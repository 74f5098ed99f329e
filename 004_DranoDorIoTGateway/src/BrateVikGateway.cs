/*
 * Bridges Modbus devices to an Azure IoT Hub device client. `init` turns the publish settings and
 * per-port Modbus workers into HandlerDevice objects and restores saved statistics from JSON
 * files. `startAsync` then connects to Azure, registers polling requests with each device's
 * worker, and groups publish and statistic settings by interval into PublishTimer instances. Poll
 * responses flow through workerItemResponse into sensor values and statistic handlers, and timer
 * ticks hand them to AzurePublishHandler unless the brake is set. Cloud-to-device commands,
 * notifications and direct methods arrive through AzureC2DHandler callbacks wired in the
 * constructor; they can add or dispose live-telemetry timers or drive the MQTT broker handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Client.Transport.Mqtt;
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.IoT.Gateway.StatistikHandler;
using NLog;
using Newtonsoft.Json;
using DranoDor.IoT.Gateway.API;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.ModelHandlers.DeviceCommands;
using DranoDor.IoT.ModelHandlers.DeviceNotifications;
using DranoDor.IoT.ModelHandlers.DirectMethods;
using DranoDor.IoT.Models.DeviceCommands;
using DranoDor.IoT.Models.DeviceNotifications;
using DranoDor.IoT.Models.DirectMethods;
using DranoDor.IoT.Models.Gateway;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.IoT.Gateway {
	public class BrateVikGateway {
		/// <summary>
		/// Stays null until connectAzure creates a client, and goes back to null in
		/// disconnectAzureAsync; timer ticks test it to skip publishing while no client exists.
		/// </summary>
		private DeviceClient AzureClient = null;
		private AzureC2DHandler C2DHandler;
		private AzurePublishHandler PublishHandler;
		/// <summary>
		/// Static, so it is shared by all instances, and each constructor call overwrites it with
		/// the logger it was given.
		/// </summary>
		private static Logger _logger = null;
		/// <summary>
		/// Holds the brake flag as 0 or 1 in an int so Interlocked can read and write it
		/// atomically.
		/// </summary>
		private int _Brake;
		private IWebProxy _Proxy;
		/// <summary>
		/// Null until init runs; startAsync and stopAsync iterate it, so init must be called before
		/// either.
		/// </summary>
		private List<HandlerDevice> Devices = null;
		private GtwBaseSettingAzure _SettingAzure;
		private HANDLER_STATE _State;
		/// <summary>
		/// Timers currently running. loadPublishTimer adds to it, the disposed handler removes from
		/// it, and stopAsync and the telemetry commands walk it.
		/// </summary>
		private List<PublishTimer> PublishTimers = new List<PublishTimer>();

        private MqttBrokerHandler mqttBroker;

		public delegate void AzurePublishChangedEventHandler(BrateVikGateway sender, AzureHandlerLogItem log);
		public delegate void AzureExceptionRaisedEventHandler(BrateVikGateway sender, Exception ex);
		public delegate void AzureStopChangedEventHandler(BrateVikGateway sender, bool isStopped);
        public delegate void GatewayRestartCommandEventHandler(BrateVikGateway sender, Command command);
        public delegate void GatewayNewConfigurationEventHandler(BrateVikGateway sender, Notification notification);

		public event AzurePublishChangedEventHandler AzurePublishChanged;
		public event AzureExceptionRaisedEventHandler AzureExceptionRaised;
		public event AzureStopChangedEventHandler AzureStoppedChanged;
        public event GatewayRestartCommandEventHandler GatewayRestartCommand;
        public event GatewayNewConfigurationEventHandler GatewayNewConfiguration;

		/// <summary>
		/// Serializes the Brake setter so that the flag change and the AzureStoppedChanged event
		/// for one call are not interleaved with another call's.
		/// </summary>
		private Mutex _mutex_Brake = new Mutex();

		private string _SavePath = "";
		/// <summary>
		/// Milliseconds between automatic statistic saves, compared in responseDataToStatistic
		/// against the time since the device's last save.
		/// </summary>
		private int _AutoSaveInterval = 60000;//=1min

		/// <summary>
		/// Creates the statistics save folder and wires the three C2D callbacks before any
		/// connection exists. Any command, notification or direct method received once C2DHandler
		/// is started is then routed to this instance.
		/// </summary>
		public BrateVikGateway(string commonAppDataPath, Logger logger) {
			_logger = logger;
			// No handler can be subscribed yet, so this only makes sure the brake flag starts
			// cleared.
			this.Brake = false;
			_SavePath = Path.Combine(commonAppDataPath, "Devices");
			// CreateDirectory does nothing when the folder already exists.
			Directory.CreateDirectory(_SavePath);
            C2DHandler = new AzureC2DHandler(_logger);
            C2DHandler.setC2DCommandRaisedHandler(new AzureC2DHandler.C2DCommandRaisedHandler(c2DHandler_C2DCommandRaised));
            C2DHandler.setC2DNotificationRaisedHandler(new AzureC2DHandler.C2DNotificationRaisedHandler(c2DHandler_C2DMessageRaised));
            C2DHandler.setC2DDirectMethodRaisedHandler(new AzureC2DHandler.C2DDirectMethodRaisedHandler(c2DHandler_C2DDirectMethodRaisedHandler));
		}
		/// <summary>
		/// The proxy is used both for the BrateVik API call and for the IoT Hub transport settings
		/// in connectAzure.
		/// </summary>
		public BrateVikGateway(string commonAppDataPath, Logger logger, IWebProxy proxy) : this(commonAppDataPath, logger) {
			_Proxy = proxy;
		}
		/// <summary>
		/// Builds one regex character class from the platform's invalid file-name and path
		/// characters, escaped, and replaces each match with an underscore. For example, on Windows
		/// "pump/1:a" becomes "pump_1_a".
		/// </summary>
		public static string removeInvalidFilePathCharacters(string filename) {
			string replaceChar = "_";
			string regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
			Regex r = new Regex(String.Format("[{0}]", Regex.Escape(regexSearch)));
			return r.Replace(filename, replaceChar);
		}

		/// <summary>
		/// Uses the same file-name rule as setStatisticSave, so a device's save file round-trips by
		/// DeviceId. Returns null when no file exists, and responseDataToStatistic treats null as
		/// having no saved state.
		/// </summary>
		private HandlerStatisticSave getStatisticSave(HandlerDevice device) {
			string path = Path.Combine(_SavePath, removeInvalidFilePathCharacters(device.DeviceId) + ".json");
			if (!File.Exists(path)) {
				return null;
			}
			return JsonConvert.DeserializeObject<HandlerStatisticSave>(File.ReadAllText(path, Encoding.UTF8));
		}

		/// <summary>
		/// Returns early for an empty DeviceId, which would otherwise produce a file named only
		/// ".json". Otherwise rebuilds the whole save tree from the device's statistic settings and
		/// overwrites the file.
		/// </summary>
		private void setStatisticSave(HandlerDevice device) {
			if (device.DeviceId.Length == 0) {
				return;
			}
			var save = new HandlerStatisticSave() {
				Name = device.DeviceId
			};
			foreach (var statistic in device.Statistic) {
				var statisticSave = new HandlerStatisticSaveItem() {
					Name = statistic.name
				};
				foreach (var statisticStatistic in statistic.statisticItem.Statistics) {
					var statisticSaveStatistic = new HandlerStatisticSaveItemStatistic() {
						Name = statisticStatistic.Name
					};
					// A statistic whose handler has not been created yet is still written, with an
					// empty Sensors list.
					if (device.StatisticValues.ContainsKey(statisticStatistic)) {
						foreach (var sensor in device.StatisticValues[statisticStatistic].Values) {
							statisticSaveStatistic.Sensors.Add(sensor.Value);
						}
					}
					statisticSave.Items.Add(statisticSaveStatistic);
				}
				save.Statistic.Add(statisticSave);
			}
			File.WriteAllText(Path.Combine(_SavePath, removeInvalidFilePathCharacters(device.DeviceId) + ".json"), JsonConvert.SerializeObject(save), Encoding.UTF8);
		}

		/// <summary>
		/// Deep-copies through a JSON round trip, so only members Json.NET serializes carry over to
		/// the copy.
		/// </summary>
		private static T Clone<T>(T source) {
		   return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
		}

		/// <summary>
		/// The setter updates LastStateChangedUtc only when the value actually changes, so
		/// assigning the same state again keeps the old timestamp.
		/// </summary>
		public HANDLER_STATE State {
			get {
				return _State;
			}
			set {
				if (_State != value) {
					LastStateChangedUtc = DateTime.UtcNow;
				}
				_State = value;
			}
		}
		public DateTime LastStateChangedUtc { get; set; }
		/// <summary>
		/// Write-only. Sets IsBrake and then raises AzureStoppedChanged with the new value, even
		/// when the value did not change. The event handlers run while the mutex is held.
		/// </summary>
		public bool Brake {
			set {
				// Lock Brake
				_mutex_Brake.WaitOne();
				IsBrake = value;
				if (IsBrake) {
					if (AzureStoppedChanged != null) {
						AzureStoppedChanged(this, true);
					}
				}
				else {
					if (AzureStoppedChanged != null) {
						AzureStoppedChanged(this, false);
					}
				}
				// Lock Brake
				_mutex_Brake.ReleaseMutex();
			}
		}
		public bool IsBrake {
			// A compare-exchange that writes 1 only when the value is already 1 never changes it,
			// so this is an atomic read of the flag.
			get { return Interlocked.CompareExchange(ref _Brake, 1, 1) == 1; }
			set {
				if (value) {
					// Writes 1 only when the flag is 0, and the else branch writes 0 only when it
					// is 1. Because the flag only ever holds 0 or 1, together they act as an
					// atomic assignment.
					Interlocked.CompareExchange(ref _Brake, 1, 0);
				}
				else {
					Interlocked.CompareExchange(ref _Brake, 0, 1);
				}
			}
		}
		/// <summary>
		/// Pushes the device's new status to the hub. Exceptions are logged here so they do not
		/// reach the code that raised the device event.
		/// </summary>
		private void device_DeviceStatusChanged(HandlerDevice sender, string deviceStatus) {
			try {
				PublishHandler.publishDeviceStatus(sender);
				_logger.Info(sender.DeviceId + " - status changed - " + deviceStatus);
			}
			catch (Exception ex) {
				_logger.Error(ex);
			}
		}
		/// <summary>
		/// Must run before startAsync. Any failure is logged and rethrown, and State stays INIT
		/// because only the last step sets DISCONNECTED.
		/// </summary>
		public void init(SettingPublish setting, GtwBaseSettingAzure azure, Dictionary<string, IModbusWorker> workers) {
			try {
				State = HANDLER_STATE.INIT;
				Devices = new List<HandlerDevice>();
				var mapper = new GatewayMapper();
				// PublishHandler is built from the DeviceId of the azure parameter, while
				// connectAzure reads the mapped copy kept in _SettingAzure.
				_SettingAzure = mapper.Map<GtwBaseSettingAzure>(azure);
				PublishHandler = new AzurePublishHandler(azure.DeviceId, _logger);
				mqttBroker = new MqttBrokerHandler(_logger, workers, setting.Ports);
				foreach (var port in setting.Ports) {
					foreach (var dev in port.Devices) {
						// Mapper HandlerDevice
						var device = mapper.Map<HandlerDevice>(dev).Clone();
						// Primary items
						device.Logger = _logger;
						// The dictionary indexer throws KeyNotFoundException when no worker is
						// registered under the port's Identifier, which aborts init.
						device.MbWorker = workers[port.Identifier];
						device.DeviceStatusChanged += device_DeviceStatusChanged;
						device.StatisticSave = getStatisticSave(device);
						// Sensor
						device.SensorValues = new Dictionary<SettingPublishSensor, HandlerSensorValue>();
						device.StatisticValues = new Dictionary<SettingPublishStatisticItem, StatisticHandlerBase>();
						// add setting valeus
						if (device.Publish != null) {
							foreach (var telemetry in device.Publish) {
								// Links a telemetry entry to the first PublishList item whose Name
								// matches exactly. When nothing matches, publishItem is left as
								// the mapper produced it.
								var setTelemetry = setting.PublishList.Where(i => i.Name.Equals(telemetry.name)).FirstOrDefault();
								if (setTelemetry != null) {
									telemetry.publishItem = mapper.Map<SettingPublishItem>(setTelemetry);
								}
							}
						}
						if (device.Statistic != null) {
							foreach (var statistic in device.Statistic) {
								var setStatisic = setting.StatisticList.Where(i => i.Name.Equals(statistic.name)).FirstOrDefault();
								if (setStatisic != null) {
									statistic.statisticItem = mapper.Map<SettingPublishStatistic>(setStatisic);
								}
							}
						}
						// add to devices
						Devices.Add(device);
					}
				}
				// DISCONNECTED is the state startAsync expects before it connects.
				State = HANDLER_STATE.DISCONNECTED;
			}
			catch (Exception ex) {
				_logger.Error(ex);
				throw;
			}
		}
		/// <summary>
		/// Returns silently while a connect or disconnect is in progress, and stops first when
		/// already CONNECTED. On failure it sets DISCONNECTED and rethrows, without removing timers
		/// or polling requests already registered.
		/// </summary>
		public async Task startAsync() {
			try {
				if ((State == HANDLER_STATE.CONNECTING) || (State == HANDLER_STATE.DISCONNECTING)) {
					return;
				}
				if (State == HANDLER_STATE.CONNECTED) {
					await stopAsync();
				}
				_logger.Info("Gateway starting ...");
				State = HANDLER_STATE.CONNECTING;
				// BrateVik
				await connectAzure();
				PublishHandler.publishDeviceInfoAsync(Devices);
				// Polling setting
				foreach (var device in Devices) {
					loadDevicePollingList(device);
				}
				// load settings
				var telemetries = new Dictionary<int, List<PublishTimerItemTelemetry>>();
				var statistics = new Dictionary<int, List<PublishTimerItemStatistic>>();
				foreach (var device in Devices) {
					// telemetry
					foreach (var setting in device.Publish.Where(i => i.doPublish)) {
						if (!telemetries.ContainsKey(setting.publishInterval)) {
							telemetries.Add(setting.publishInterval, new List<PublishTimerItemTelemetry>());
						}
						telemetries[setting.publishInterval].Add(new PublishTimerItemTelemetry() {
							Device = device,
							Setting = setting
						});
					}
					// Statistik
					foreach (var setting in device.Statistic.Where(i => i.doPublish)) {
						if (!statistics.ContainsKey(setting.publishInterval)) {
							statistics.Add(setting.publishInterval, new List<PublishTimerItemStatistic>());
						}
						statistics[setting.publishInterval].Add(new PublishTimerItemStatistic() {
							Device = device,
							Setting = setting
						});
					}
				}
				foreach (var group in telemetries) {
					// These timers are created without a command, unlike the live-telemetry timers
					// created in c2DHandler_C2DCommandRaised.
					loadPublishTimer(group.Value, null, group.Key);
				}
				foreach (var group in statistics) {
					loadPublishTimer(group.Value, null, group.Key);
				}
				_logger.Info("Gateway started");
				State = HANDLER_STATE.CONNECTED;
			}
			catch (Exception ex) {
				State = HANDLER_STATE.DISCONNECTED;
				_logger.Error(ex);
				throw;
			}
		}
		/// <summary>
		/// Creates and configures AzureClient from _SettingAzure using one of two authentication
		/// modes, then starts the publish and C2D handlers on it. It throws for an empty DeviceId,
		/// an empty key in Normal mode, or an unknown mode.
		/// </summary>
		private async Task connectAzure() {


			if (_SettingAzure.DeviceId == "") {
				throw new Exception("Unknown device id");
			}

			_logger.Info("MQTT TCP ONLY");
			// The first attempt uses MQTT over WebSockets only, with a 30 s receive timeout and a
			// 300 s keep-alive.
			MqttTransportSettings mqttTransportSettings = new MqttTransportSettings(Microsoft.Azure.Devices.Client.TransportType.Mqtt_WebSocket_Only);
			_logger.Info($"DefaultReceiveTimeout 30 sec");
			mqttTransportSettings.DefaultReceiveTimeout = new TimeSpan(0, 0, 30);
			_logger.Info("KeepAlive 300 sec");
			mqttTransportSettings.KeepAliveInSeconds = 300;
			if (_Proxy != null) {
				_logger.Info($"Use proxy");
				mqttTransportSettings.Proxy = _Proxy;
			}
			ITransportSettings[] settings = { mqttTransportSettings };
			_logger.Info($"Azure AuthMode {_SettingAzure.AuthMode}");
			switch ((AZURE_AUTH_MODE)_SettingAzure.AuthMode) {
				// Asks the BrateVik API for connection data and opens a client from its primary
				// connection string. On any failure it calls the API again and retries once over
				// AMQP/TCP. If the retry also fails, the retry's exception propagates.
				case AZURE_AUTH_MODE.BrateVik:
					try {
						_logger.Info("BrateVik connecting...");
						BrateVikAPI api = new BrateVikAPI(_SettingAzure, _Proxy);
						BrateVikConnectionData connData = await api.connectAsync();
						_logger.Info("Create Azure client");
						AzureClient = DeviceClient.CreateFromConnectionString(connData.primary, settings);
						await AzureClient.OpenAsync();
					}
					catch (Exception e) {
						try {
							_logger.Debug("Exception when trying zo connect: " + e.Message);
							_logger.Debug("Try again with Different Transportsettings");
							BrateVikAPI api = new BrateVikAPI(_SettingAzure, _Proxy);
							BrateVikConnectionData connData = await api.connectAsync();
							_logger.Info("Create Azure client");
							_logger.Info("AMQP TCP ONLY");
							AmqpTransportSettings amqpTransportSettings = new AmqpTransportSettings(Microsoft.Azure.Devices.Client.TransportType.Amqp_Tcp_Only);
							_logger.Info($"DefaultReceiveTimeout 30 sec");
							_logger.Info("KeepAlive 300 sec");
							if (_Proxy != null) {
								_logger.Info($"Use proxy");
								mqttTransportSettings.Proxy = _Proxy;
							}
							ITransportSettings[] tsettings = { amqpTransportSettings };
							AzureClient = DeviceClient.CreateFromConnectionString(connData.primary, tsettings);
							await AzureClient.OpenAsync();
						}
						catch (Exception) {
							_logger.Debug("Exception when trying zo connect: " + e.Message);
							_logger.Debug("Disconnecting...");
							throw;
						}
					}
					break;
				// Builds the client from the hub URL and a registry symmetric key. Unlike the
				// BrateVik branch, OpenAsync is not called here.
				case AZURE_AUTH_MODE.Normal:
					if (_SettingAzure.Key == "") {
						throw new Exception("No azure key found");
					}
					else {
						_logger.Info("Create Azure client");
						AzureClient = DeviceClient.Create(_SettingAzure.IotHubUrl, new DeviceAuthenticationWithRegistrySymmetricKey(_SettingAzure.DeviceId, _SettingAzure.Key), settings);
					}
					break;
				default:
					throw new Exception("Unknown connection mode");
			}
			_logger.Info("Azure client operation timeout " + _SettingAzure.TimeoutIotHub);
			// Applies to whichever client the selected branch created.
			AzureClient.OperationTimeoutInMilliseconds = _SettingAzure.TimeoutIotHub;
			// The handler is attached to each newly created client. Communication, SAS-expiry and
			// retry-expiry errors rebuild only the Azure connection, leaving timers and polling in
			// place. Disabled-device, bad-credential and no-network reasons run a full stopAsync.
			// Connection_Ok restarts the publish and C2D handlers if they are not running. Any
			// exception is logged and followed by an attempt to stop the gateway.
			AzureClient.SetConnectionStatusChangesHandler(async (ConnectionStatus status, ConnectionStatusChangeReason reason) => {
				try {
					_logger.Info("Connection status changed - " + reason.ToString());
					switch (reason) {
						case ConnectionStatusChangeReason.Communication_Error:
						case ConnectionStatusChangeReason.Expired_SAS_Token:
						case ConnectionStatusChangeReason.Retry_Expired:
							// Restart Azure handler
							State = HANDLER_STATE.DISCONNECTING;
							try {
								await disconnectAzureAsync();
								State = HANDLER_STATE.CONNECTING;
								// connectAzure replaces AzureClient and registers this handler
								// again on the new client.
								await connectAzure();
							}
							catch (Exception) {
								State = HANDLER_STATE.DISCONNECTED;
								throw;
							}
							break;
						case ConnectionStatusChangeReason.Client_Close:
							// Only the state changes here; timers and polling requests stay
							// registered.
							State = HANDLER_STATE.DISCONNECTED;
							break;
						case ConnectionStatusChangeReason.Device_Disabled:
						case ConnectionStatusChangeReason.Bad_Credential:
						case ConnectionStatusChangeReason.No_Network:
							// Stop gateway
							try {
								await stopAsync();//No connection
							}
							catch (Exception) {
								throw;
							}
							break;
						case ConnectionStatusChangeReason.Connection_Ok:
							State = HANDLER_STATE.CONNECTED;
							_logger.Info("PublishHandler IsRunning= " + PublishHandler.IsRunning.ToString());
							if (!PublishHandler.IsRunning) {
								await PublishHandler.startAsync(AzureClient);
							}
							_logger.Info("C2DHandler IsConnteced= " + C2DHandler.IsConnteced.ToString());
							if (!C2DHandler.IsConnteced) {
								await C2DHandler.startAsync(AzureClient);
								_logger.Info("C2D Handler - Start");
                            }
							// Restarts the C2D handler when it reports a disconnect while the
							// gateway still counts itself as CONNECTED.
							C2DHandler.setConnectionChangedHandler(async (AzureC2DHandler sender, bool isConnected) => {
								try {
									_logger.Info("C2DHandler ConnectionChangedHandler. Current state " + State.ToString() + " C2D Handler isConnected=" + isConnected.ToString());
									if (State == HANDLER_STATE.CONNECTED && !isConnected) {
										_logger.Info("Status of gateway and C2D Handler do not match");
										await C2DHandler.startAsync(AzureClient);
										_logger.Info("C2D Handler - Start");
									}
								}
								catch (Exception ex) {
									_logger.Error(ex);
								}
							});
							break;
					}
				}
				catch (Exception ex) {
					_logger.Error(ex);
					try {
						await stopAsync();
					}
					catch (Exception ex2) {
						_logger.Error(ex2);
					}
				}
			});
			// Starts both handlers right after the client is created. The Connection_Ok branch
			// checks IsRunning and IsConnteced before it starts them again.
			await PublishHandler.startAsync(AzureClient);
			if (!C2DHandler.IsConnteced) {
				await C2DHandler.startAsync(AzureClient);
				_logger.Info("C2D Handler - Start");
			}
		}
		/// <summary>
		/// Stops C2D first, then the publisher, and finally closes, disposes and nulls the client,
		/// so timer ticks stop publishing. The null checks let this run before init has created
		/// PublishHandler.
		/// </summary>
		private async Task disconnectAzureAsync() {
			_logger.Info("Disconnecting Azure");
			if (C2DHandler != null) {
				_logger.Info("Stop C2D handler");
				// Blocks the calling thread for at most 3 seconds and then continues whether or
				// not the stop finished. A faulted stop surfaces as an AggregateException.
				C2DHandler.stopAsync().Wait(3000);
			}
			if (PublishHandler != null) {
				_logger.Info("Stop publish handler");
				await PublishHandler.stopAsync();
			}
			if (AzureClient != null) {
				_logger.Info("Stop Azure client");
				await AzureClient.CloseAsync();
				AzureClient.Dispose();
				AzureClient = null;
			}
		}
		/// <summary>
		/// Returns early during CONNECTING or DISCONNECTING. Because that return is inside the try,
		/// the finally block still sets State to DISCONNECTED.
		/// </summary>
		public async Task stopAsync() {
			try {
				if ((State == HANDLER_STATE.CONNECTING) || (State == HANDLER_STATE.DISCONNECTING)) {
					return;
				}
				State = HANDLER_STATE.DISCONNECTING;
				_logger.Info("Gateway stopping ...");
				// Iterates backwards so indexes stay valid if disposing a timer removes it from
				// PublishTimers through the disposed handler registered in loadPublishTimer.
				for (int i = PublishTimers.Count - 1; i >= 0; i--) {
					PublishTimers[i].Dispose();
				}
				PublishTimers.Clear();
				foreach (var device in Devices) {
					// Passes this instance as the owner, matching the owner given to execute in
					// loadDevicePollingList.
					device.MbWorker.clear(this);
				}
				await disconnectAzureAsync().ConfigureAwait(false);
				_logger.Info("Gateway stopped");
			}
			catch (Exception ex) {
				_logger.Error(ex);
				throw;
			}
			finally {
				State = HANDLER_STATE.DISCONNECTED;
			}
		}
		/// <summary>
		/// Registers each configured request with the device's worker as a polling request, and
		/// adds one extra polling request for each statistic in "file" mode. A request that fails
		/// to register is logged as a warning and skipped, so the others still go out.
		/// </summary>
		private void loadDevicePollingList(HandlerDevice device) {
			// Polling List
			foreach (var request in device.Requests) {
				try {
					ModbusData req = new ModbusDataExtension(request);
					req.Polling = true;
					device.MbWorker.execute(this, req, async (IModbusWorker sender, Guid id, Errors error, ModbusData response_data) => {
						// Every callback records the error code on the device, including OK, but
						// only successful responses are processed.
						device.Error = error;
						if (error == Errors.OK) {
							await workerItemResponse(device, response_data);
						}
					});
				}
				catch (Exception ex) {
					_logger.Warn(ex);
				}
			}
			foreach (var statistic in device.Statistic) {
				if (statistic.statisticItem.Mode == "file") {
					// Every file-mode statistic creates the same request for the device's address,
					// so a device with two such statistics polls it twice.
					SettingPublishDeviceRequest settingRequest = new SettingPublishDeviceRequest() {
						FileNameFilter = "*.100",
						Address = device.Address,
						StartAddress = 0,
						Count = 0,
						FunctionCode = 5,
						SubFunctionCode = 100
					};
					ModbusData req = new ModbusDataExtension(settingRequest);
					req.Polling = true;
					device.MbWorker.execute(this, req, async (IModbusWorker sender, Guid id, Errors error, ModbusData response_data) => {
						device.Error = error;
						if ((error == Errors.OK) && (response_data != null) && (response_data.Data != null)) {
							statisticFileDataResponse(device, response_data);
						}
					});
				}
			}
		}
		/// <summary>
		/// A successful parse replaces the device's StatisticFileHandler. If the constructor
		/// throws, the exception is swallowed and the previous handler stays in place.
		/// </summary>
		private void statisticFileDataResponse(HandlerDevice device, ModbusData response_data) {
			try {
				StatisticFileHandler handler = new StatisticFileHandler(device, response_data);
				device.StatisticFileHandler = handler;
			}
			catch (Exception ex) {
			}
		}
		private void loadPublishTimer(List<PublishTimerItemTelemetry> telemetries, Command command, int interval) {
			loadPublishTimer(telemetries, command, interval, null, null);
		}
		/// <summary>
		/// Creates no timer when the list is empty; otherwise wraps the items in a PublishTimerItem
		/// and passes it to the common overload.
		/// </summary>
		private void loadPublishTimer(List<PublishTimerItemTelemetry> telemetries, Command command, int interval, int? duration, LiveTelemetryOptions options) {
			if (telemetries.Count == 0) {
				return;
			}
			var setting = new PublishTimerItem();
			setting.setTelemetries(telemetries);
			loadPublishTimer(setting, command, interval, duration, options);
		}
		private void loadPublishTimer(List<PublishTimerItemStatistic> statistics, Command command, int interval) {
			loadPublishTimer(statistics, command, interval, null);
		}
		/// <summary>
		/// The statistic overloads never attach live-telemetry options.
		/// </summary>
		private void loadPublishTimer(List<PublishTimerItemStatistic> statistics, Command command, int interval, int? duration) {
			if (statistics.Count == 0) {
				return;
			}
			var setting = new PublishTimerItem();
			setting.setStatistics(statistics);
			loadPublishTimer(setting, command, interval, duration, null);
		}
		/// <summary>
		/// Attaches the command and options, creates the timer, registers four handlers and adds
		/// the timer to PublishTimers last.
		/// </summary>
		private void loadPublishTimer(PublishTimerItem setting, Command command, int interval, int? duration, LiveTelemetryOptions options) {
			setting.Command = command;
			setting.LiveTelemetryOption = options;
			var timer = new PublishTimer(setting, interval, duration);
			timer.setTimerRaisedHandler((PublishTimer sender, PublishTimerItem value) => {
				try {
					// Thread.Priority belongs to the thread, so the lowered priority stays on
					// whichever thread ran the tick after it returns.
					Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
					// While braked or disconnected a tick publishes nothing, but submitWork still
					// runs through the finally block.
					if (IsBrake) {
						return;
					}
					if (AzureClient == null) {
						return;
					}
					// Statistics are published one device setting at a time, while telemetries go
					// out as a single batch with the timer's options.
					if (value.Statistics != null) {
						foreach (var statistic in value.Statistics) {
							PublishHandler.publishDeviceStatistic(statistic.Setting, statistic.Device);
						}
					}
					if (value.Telemetries != null) {
						PublishHandler.publish(value.Telemetries, value.LiveTelemetryOption);
					}
				}
				catch (Exception ex) {
					_logger.Error(ex);
				}
				finally {
					// Runs after early returns and exceptions alike, so the timer is released
					// after each tick.
					sender.submitWork();
				}
			});

			timer.setDisposedRaisedHandler(delegate (PublishTimer sender, PublishTimerItem set) {
				try {
					// Keeps PublishTimers limited to live timers, so stopAsync and the telemetry
					// commands do not touch disposed ones.
					if (PublishTimers.Contains(sender)) {
						PublishTimers.Remove(sender);
					}
				}
				catch (Exception ex) {
					_logger.Error(ex);
				}
			});
			// When the duration of a command-started live-telemetry timer ends, it marks the
			// options Stopped and publishes one last package so the receiver sees the stream end.
			timer.setTimerDurationRaisedHandler((PublishTimer sender, PublishTimerItem value) => {
				try {
					if (value.isRequestByCommand) {
						if (value.Telemetries != null) {
							if (value.LiveTelemetryOption != null) {
								// stop item
								value.LiveTelemetryOption.Stopped = true;
								// send stop package
								PublishHandler.publish(value.Telemetries, value.LiveTelemetryOption);
							}
						}
					}
				}
				catch (Exception ex) {
					_logger.Error(ex);
				}
			});
			// Sends the same stop package when a single telemetry item of the timer is stopped.
			timer.setTimerTelemetryItemStoppedRaisedHandler(delegate (PublishTimer ti, PublishTimerItem value, PublishTimerItemTelemetry sender) {
				try {
					// stop item
					value.LiveTelemetryOption.Stopped = true;
					// send stop package
					PublishHandler.publish(value.Telemetries, value.LiveTelemetryOption);
				}
				catch (Exception ex) {
					_logger.Error(ex);
				}
			});
			PublishTimers.Add(timer);
		}

        /// <summary>
        /// Forwards only NEW_CONFIGURATION_AVAILABLE to GatewayNewConfiguration. Any other type
        /// throws NotSupportedException, which the catch turns into a log entry.
        /// </summary>
        private void c2DHandler_C2DMessageRaised(AzureC2DHandler sender, Notification notfication) {
            try {
                DeviceNotificationHandler notficationHandler = new DeviceNotificationHandler(notfication);
                _logger.Info("C2D Handler - C2DNotificationRaised - " + notficationHandler.getNotificationType().ToString());
                switch (notficationHandler.getNotificationType()) {
                    case DEVICE_NOTIFICATION_TYPES.NEW_CONFIGURATION_AVAILABLE:
                        if (GatewayNewConfiguration != null) {
                            GatewayNewConfiguration(this, notfication);
                        }
                        break;
                    default:
                        throw new NotSupportedException("Not supported notification " + notficationHandler.getNotificationType().ToString());
                }
            }
            catch (Exception ex) {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Command types not listed in the switch are logged and otherwise ignored. Every exception
        /// is caught and logged, so no command failure reaches the C2D handler.
        /// </summary>
        private void c2DHandler_C2DCommandRaised(AzureC2DHandler sender, Command command) {
            try {
                DeviceCommandHandler commandHandler = new DeviceCommandHandler(command);
                _logger.Info("C2D Handler - C2DCommandRaised - " + commandHandler.getCommandType().ToString());
                switch (commandHandler.getCommandType()) {
                    case DEVICE_COMMAND_TYPES.DEVICE_RESTART:
                        // A restart is forwarded only when the command lists this gateway's own
                        // DeviceId.
                        if (command.DeviceCommand.DeviceIds.Contains(_SettingAzure.DeviceId)) {
                            if (GatewayRestartCommand != null) {
                                GatewayRestartCommand(this, command);
                            }
                        }
                        break;
                    case DEVICE_COMMAND_TYPES.REQUEST_STATISTIC:
                        List<HandlerDevice> devices = new List<HandlerDevice>();
                        // A device id repeated in the command adds the same device twice, and all
                        // matches are published in one call.
                        foreach (var cmdDevice in command.DeviceCommand.DeviceIds) {
                            foreach (var device in Devices.Where(i => i.DeviceId == cmdDevice)) {
                                devices.Add(device);
                            }
                        }
                        if (devices.Count > 0) {
                            PublishHandler.publishDeviceStatistic(devices);
                        }
                        break;
                    case DEVICE_COMMAND_TYPES.REQUEST_TELEMETRY:
                        // A Duration of 0 stops live telemetry for the listed devices; any other
                        // value starts it.
                        if (command.DeviceCommand.Duration == 0) {
                            // stop
                            foreach (var deviceId in command.DeviceCommand.DeviceIds) {
                                // ToList takes a snapshot, because disposing a timer can remove it
                                // from PublishTimers while this loop runs.
                                var timers = PublishTimers.Where(i => i.Setting.isRequestByCommand).ToList();
                                foreach (var timer in timers) {
                                    if (timer.Setting.Telemetries != null) {
                                        foreach (var item in timer.Setting.Telemetries.Where(i => i.Device.DeviceId == deviceId).ToList()) {
                                            item.stop();
                                        }
                                        // After its matching items are stopped and removed, a
                                        // command timer left with no items is disposed.
                                        timer.Setting.Telemetries.RemoveAll(i => i.Device.DeviceId == deviceId);
                                        if (timer.Setting.Telemetries.Count == 0) {
                                            timer.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        else {
                            // start
                            var options = new LiveTelemetryOptions();
                            // The command gives interval and duration in seconds; they are
                            // converted to milliseconds when the timer is built. For example,
                            // Interval 2 and Duration 60 give a tick every 2000 ms for 60000 ms.
                            options.Duration = command.DeviceCommand.Duration.Value;
                            options.Interval = command.DeviceCommand.Interval.Value;
                            options.Stopped = false;
                            options.StartTimestamp = DateTime.UtcNow;
                            var telemetries = new List<PublishTimerItemTelemetry>();
                            foreach (var deviceId in command.DeviceCommand.DeviceIds) {
                                foreach (var device in Devices.Where(i => i.DeviceId == deviceId)) {
                                    // Every Publish setting of the device is included, whether or
                                    // not doPublish is set.
                                    foreach (var setType in device.Publish) {
                                        telemetries.Add(new PublishTimerItemTelemetry() {
                                            Device = device,
                                            Setting = setType
                                        });
                                    }
                                }
                                // Removes the device from older command timers and disposes those
                                // left empty, so the device streams only in the timer about to be
                                // created.
                                var timers = PublishTimers.Where(i => i.Setting.isRequestByCommand).ToList();
                                foreach (var timer in timers) {
                                    timer.Setting.Telemetries.RemoveAll(i => i.Device.DeviceId == deviceId);
                                    if (timer.Setting.Telemetries.Count == 0) {
                                        timer.Dispose();
                                    }
                                }
                            }
                            if (telemetries.Count > 0) {
                                loadPublishTimer(telemetries, command, command.DeviceCommand.Interval.Value * 1000, command.DeviceCommand.Duration == null ? null : (int?)command.DeviceCommand.Duration.Value * 1000, options);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex) {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Handles three MQTT-broker methods that share one JSON response. The method return code
        /// is 200 even on failure, and failures show in the payload Status instead. Unknown method
        /// names, and a payload that cannot be parsed, end in a 500 response with no body.
        /// </summary>
        private MethodResponse c2DHandler_C2DDirectMethodRaisedHandler(AzureC2DHandler sender, MethodRequest request) {
            DirectMethodHandler directMethodHandler = new DirectMethodHandler();
            try {
                _logger.Info("C2D Handler - C2DDirectMethodRaised - " + request.Name);
                switch (directMethodHandler.getType(request.Name)) {
                    case DIRECT_METHOD_TYPES.CONNECT_MQTT_BROKER:
                    case DIRECT_METHOD_TYPES.DISCONNECT_MQTT_BROKER:
                    case DIRECT_METHOD_TYPES.GET_MQTT_BROKER_CONNECTION_STATUS:
                            int retcode = 200;
                            DirectMethodMqttBrokerResponse response = new DirectMethodMqttBrokerResponse() { Status = 200, Topic = null };
                            // The payload is parsed for all three methods, including disconnect
                            // and status queries.
                            DirectMethodMqttBrokerPayload MqttBrokerPayload = directMethodHandler.getMqttBrokerPayload(request.DataAsJson);
                            if (directMethodHandler.getType(request.Name) == DIRECT_METHOD_TYPES.CONNECT_MQTT_BROKER) {
                                // Existing broker connections are dropped before listening starts,
                                // so there is only one subscription afterwards.
                                mqttBroker.disconnectAll();
                                try {
                                    // Blocks for up to 30 s. A timeout reports 408 and leaves the
                                    // listening task running. Any other failure, including one
                                    // thrown inside the task and wrapped in AggregateException,
                                    // reports 401.
                                    if (!mqttBroker.startListeningAsync(MqttBrokerPayload).Wait(30000)) {
                                        throw new TimeoutException();
                                    }
                                    response.Topic = MqttBrokerPayload.Topic;
                                }
                                catch (TimeoutException timeEx) {
                                    _logger.Error(timeEx);
                                    response.Status = 408;
                                }
                                catch (Exception ex) {
                                    _logger.Error(ex);
                                    response.Status = 401;
                                }
                            }
                            if (directMethodHandler.getType(request.Name) == DIRECT_METHOD_TYPES.DISCONNECT_MQTT_BROKER) {
                                mqttBroker.disconnectAll();
                            }
                            if (directMethodHandler.getType(request.Name) == DIRECT_METHOD_TYPES.GET_MQTT_BROKER_CONNECTION_STATUS) {
                                // Returns only the first subscribed topic, or null when none is
                                // subscribed.
                                response.Topic = mqttBroker.SubscribedTopics.FirstOrDefault();
                            }
                            // Encoded as ASCII, so any non-ASCII character in the JSON is sent as
                            // '?'.
                            return new MethodResponse(Encoding.ASCII.GetBytes(directMethodHandler.getJsonMqttBrokerResponse(response)), retcode);
                        default:
                        throw new NotSupportedException("Not supported function " + request.Name);
                }
            }
            catch (Exception ex) {
                _logger.Error(ex);
                return new MethodResponse(500);
            }
        }

        public async Task DisposeAsync() {
			await stopAsync();
		}
		/// <summary>
		/// Runs on the thread pool and offers each poll response to every telemetry sensor and
		/// every non-file statistic of the device; SensorFunction.sensorCheck decides which ones
		/// the data belongs to. An exception while processing statistics is logged and ends the
		/// whole pass, so later statistics skip this response.
		/// </summary>
		public async Task workerItemResponse(HandlerDevice device, ModbusData data) {
			await Task.Run(() => {
				// sensorGroup
				foreach (var telemetry in device.Publish) {
					foreach (var group in telemetry.publishItem.SensorGroup) {
						responseDataToGroup(device, group, data);
					}
					foreach (var sensor in telemetry.publishItem.Sensor) {
						responseDataToSensor(device, sensor, data);
					}
				}
				// statisticGroup
				foreach (var statistic in device.Statistic) {
					if (statistic.statisticItem.Mode != "file") {
						try {
							foreach (var group in statistic.statisticItem.StatisticGroups) {
								responseDataToStatisticGroup(device, group, data);
							}
							foreach (var statisticItem in statistic.statisticItem.Statistics) {
								responseDataToStatistic(device, statisticItem, data);
							}
						}
						catch (Exception ex) {
							_logger.Error(ex);
							return;
						}
					}
				}
			});
		}
		/// <summary>
		/// Depth-first: nested groups are processed before the group's own sensors.
		/// </summary>
		private void responseDataToGroup(HandlerDevice device, SettingPublishSensorGroup group, ModbusData data) {
			foreach (var subGroup in group.SensorGroup) {
				responseDataToGroup(device, subGroup, data);
			}
			foreach (var sensor in group.Sensor) {
				responseDataToSensor(device, sensor, data);
			}
		}
		private void responseDataToStatisticGroup(HandlerDevice device, SettingPublishStatisticGroup group, ModbusData data) {
			foreach (var subGroup in group.StatisticGroups) {
				responseDataToStatisticGroup(device, subGroup, data);
			}
			foreach (var histogramItem in group.Statistics) {
				responseDataToStatistic(device, histogramItem, data);
			}
		}
		private void responseDataToSensor(HandlerDevice device, SettingPublishSensor sensor, ModbusData data) {
			// sensor pre condition
			if (!SensorFunction.sensorCheck(device, sensor, data)) {
				return;
			}
			// set sensor value
			device.setSensorValue(sensor, SensorFunction.formatSensor(data, sensor));
		}
		/// <summary>
		/// When the main sensor matches, stores its value and, on the first match, creates a
		/// statistic handler chosen by Function, seeded with saved state. The handler then
		/// processes the data. Afterwards, the reference sensor value is stored and the device's
		/// statistics file is saved once the auto-save interval has passed.
		/// </summary>
		private void responseDataToStatistic(HandlerDevice device, SettingPublishStatisticItem statisticItem, ModbusData data) {
			// set sensor value
			if (statisticItem.Sensor != null) {
				if (SensorFunction.sensorCheck(device, statisticItem.Sensor, data)) {
					device.setSensorValue(statisticItem.Sensor, SensorFunction.formatSensor(data, statisticItem.Sensor));
					if (!device.StatisticValues.ContainsKey(statisticItem)) {
						StatisticHandlerBase logger = null;
						HandlerStatisticSaveItem statisticSave = null;
						if (device.StatisticSave != null) {
							// Passes the whole saved statistic group that has an item with this
							// name, not the single item, and leaves selection to the handler.
							statisticSave = device.StatisticSave.Statistic.Where(i => i.Items.Any(x => x.Name == statisticItem.Name)).FirstOrDefault();
						}
						switch (statisticItem.Function) {
							case "timerAbsolute":
								logger = new StatisticHandlerTimerAbsolute(device, statisticItem, statisticSave);
								break;
							case "timerPercentage":
								logger = new StatisticHandlerTimerPercentage(device, statisticItem, statisticSave);
								break;
							case "refSpectrum":
								logger = new StatisticHandlerRefSpectrum(device, statisticItem, statisticSave);
								break;
							case "bitCounter":
								logger = new StatisticHandlerBitCounter(device, statisticItem, statisticSave);
								break;
							case "bitTimer":
								logger = new StatisticHandlerBitTimer(device, statisticItem, statisticSave);
								break;
							default:
								break;
						}
						// An unknown Function returns here without a handler, which also skips the
						// reference sensor and the auto-save for this call.
						if (logger == null) {
							return;
						}
						device.StatisticValues.Add(statisticItem, logger);
					}
					device.StatisticValues[statisticItem].handle(data);
				}
			}
			// set reference sensor value
			if (statisticItem.ReferenceSensor != null) {
				if (SensorFunction.sensorCheck(device, statisticItem.Sensor, data)) {
					device.setSensorValue(statisticItem.ReferenceSensor, SensorFunction.formatSensor(data, statisticItem.ReferenceSensor));
				}
			}
			// With the 60000 ms default, a response arriving 61 s after the last save writes the
			// file and resets the timestamp; one arriving 30 s after does nothing.
			if ((DateTime.UtcNow - device.LastAutoSaveStatisticUtc).TotalMilliseconds > _AutoSaveInterval) {
				setStatisticSave(device);
				device.LastAutoSaveStatisticUtc = DateTime.UtcNow;
			}
		}
	}
}
