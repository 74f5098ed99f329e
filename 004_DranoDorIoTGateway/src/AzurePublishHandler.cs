/*
 * Queues device-to-cloud messages and sends them to Azure IoT Hub from one background task. The
 * publish methods build a telemetry, statistic, status or info payload with a message handler and
 * serialize it to JSON. Each payload is wrapped in a UTF-8 Message and enqueued along with the
 * device ids it covers. The queue is capped at 50 entries by dropping the oldest. startAsync sets
 * the DeviceClient and a fresh cancellation source, then runs worker_DoWorkAsync, which sends one
 * item at a time and retries it until SendEventAsync succeeds. Publishing can happen before
 * startAsync; items wait until a client is set.
 */
using Microsoft.Azure.Devices.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.ModelHandlers.DeviceMessages;
using DranoDor.IoT.Models.Settings;
using threading = System.Threading;
using collection = System.Collections.Concurrent;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Gateway
{
    public class AzurePublishHandler
    {
        private DeviceClient _AzureClient;
        /// <summary>
        /// Shared with the worker loop and replaced on each startAsync; stopAsync cancels it.
        /// </summary>
        threading.CancellationTokenSource workerCancelToken;
        private threading.Tasks.Task _workerTask;
        private static Logger _logger;
        /// <summary>
        /// 0 or 1, read and written only through Interlocked, with the same pattern as the
        /// connected flag in the C2D handler.
        /// </summary>
        private int _isRunning = 0;
        public bool IsRunning
        {
            get { return (System.Threading.Interlocked.CompareExchange(ref _isRunning, 1, 1) == 1); }
            set { if (value) System.Threading.Interlocked.CompareExchange(ref _isRunning, 1, 0); else System.Threading.Interlocked.CompareExchange(ref _isRunning, 0, 1); }
        }

        /// <summary>
        /// Upper bound on queued items, enforced in enqueueMessage and in the worker's send-failure
        /// path.
        /// </summary>
        private int maxMessageQueuesSize = 50;
        /// <summary>
        /// FIFO written by publish callers on any thread and drained only by the worker.
        /// </summary>
        private collection.ConcurrentQueue<MessageQueueItem> MessageQueues = new collection.ConcurrentQueue<MessageQueueItem>();
        /// <summary>
        /// Stamped as the communication endpoint into every message built here.
        /// </summary>
        string _EndPointName = "";

        public AzurePublishHandler(string endpointName, Logger logger)
        {
            _logger = logger;
            _EndPointName = endpointName;
            workerCancelToken = new System.Threading.CancellationTokenSource();
        }
        public async Task startAsync(DeviceClient azureClient)
        {
            // The previous worker is awaited to completion before its token source is replaced.
            if (IsRunning)
                await stopAsync().ConfigureAwait(true);

            if (workerCancelToken != null)
            {
                // The previous source is disposed and replaced, so the new worker starts with a
                // token nobody has cancelled.
                workerCancelToken.Dispose();
                workerCancelToken = null;
            }

            workerCancelToken = new threading.CancellationTokenSource();
            _AzureClient = azureClient;

            // The task is kept so stopAsync can poll it for completion.
            _workerTask = Task.Run(() => worker_DoWorkAsync(this));
        }

        private async Task worker_DoWorkAsync(object sender)
        {
            try
            {
                _logger.Info("AzurePublishHandler Worker_DoWork - start");
                // The token is captured once; later replacement of the source does not affect this
                // loop.
                var token = workerCancelToken.Token;
                // Holds an item across passes, so a failed send is retried before anything new is
                // dequeued.
                MessageQueueItem msg = null;
                
                while (!token.IsCancellationRequested)
                {
                    IsRunning = true;
                    // Polls every 10 ms while there is nothing to send or no client.
                    if (MessageQueues.Count == 0 || _AzureClient == null)
                        await Task.Delay(10).ConfigureAwait(true);
                    else
                    {
                        // Dequeues only when no retry is pending.
                        if (msg == null)
                            MessageQueues.TryDequeue(out msg);
                        
                        if (msg != null)
                        {
                            try
                            {
                                // The send is cancelled through the same token when the handler
                                // stops.
                                await _AzureClient.SendEventAsync(msg.Message, token).ConfigureAwait(true);
                                this.writeLog(msg);
                                // Clearing msg lets the next pass take a new item.
                                msg = null;
                            }
                            catch(Exception ex)
                            {
                                // If a send fails while the queue is at 50, the next oldest item
                                // is dequeued into msg. This overwrites the failed item, which is
                                // dropped, and the queue shrinks to 49. Below 50, the same item is
                                // simply retried.
                                if (MessageQueues.Count == maxMessageQueuesSize)
                                {
                                    MessageQueues.TryDequeue(out msg);
                                }
                                _logger.Warn(ex);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                IsRunning = false;
                _logger.Info("AzurePublishHandler Worker_DoWork - end");
            }
        }

        /// <summary>
        /// Puts msg at the head by draining the queue into a list after it and re-enqueuing
        /// everything. Example: queue [A, B] with msg X becomes [X, A, B].
        /// </summary>
        private void insertQueueFirst(MessageQueueItem msg)
        {
            List<MessageQueueItem> tmp = new List<MessageQueueItem>();
            tmp.Add(msg);
            while(MessageQueues.Count > 0)
            {
                MessageQueueItem tmpItem;
                if (MessageQueues.TryDequeue(out tmpItem))
                {
                    tmp.Add(tmpItem);
                }
                
            }
            foreach (MessageQueueItem tmpItem in tmp)
            {
                MessageQueues.Enqueue(tmpItem);
            }
        }

        /// <summary>
        /// Writes one log line per device id, or a single line naming only the type when Devices is
        /// null.
        /// </summary>
        private void writeLog(MessageQueueItem msg)
        {
            if(msg.Devices != null)
            {
                foreach (string device in msg.Devices)
                {
                    _logger.Info(device + " - " + msg.Type.ToString() + " - published");
                }
            }
            else
            {
                _logger.Info(msg.Type.ToString() + " - published");
            }
        }

        /// <summary>
        /// Does nothing if no worker was ever started. Otherwise it cancels the token and polls
        /// every 5 ms until the task completes; errors are logged, not thrown.
        /// </summary>
        public async Task stopAsync()
        {
            try
            {
                if (_workerTask == null)
                {
                    return;
                }
                workerCancelToken.Cancel();

                while (!_workerTask.IsCompleted)
                    await Task.Delay(5);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

        }

        public void Dispose()
        {
            stopAsync().Wait();
        }

        /// <summary>
        /// Enqueues, then trims the oldest items until at most 50 remain. Example: 50 queued plus
        /// the new one makes 51, so one item is removed and one warning is logged.
        /// </summary>
        private void enqueueMessage(Message message, DEVICE_MESSAGE_TYPES type, List<string> devices)
        {
            MessageQueues.Enqueue(new MessageQueueItem() { Devices = devices, Message = message, Type = type });
            while (MessageQueues.Count > maxMessageQueuesSize)
            {
                MessageQueueItem msg;
                MessageQueues.TryDequeue(out msg);
                _logger.Warn("To many messages in message queue. The oldest message was deleted");
            }
        }

        /// <summary>
        /// Combines every connected device with a non-empty id into one telemetry message. Items
        /// for other devices are skipped, and the ids are kept for the send log.
        /// </summary>
        public void publish(List<PublishTimerItemTelemetry> telemetries, LiveTelemetryOptions options)
        {
            DeviceMessageTelemetryHandler messgeHandler = new DeviceMessageTelemetryHandler();
            messgeHandler.setCommunicationEndPoint(new CommunicationEndPoint(_EndPointName));
            messgeHandler.setLiveTelemetryOptions(options);
            List<string> devices = new List<string>();

            foreach(PublishTimerItemTelemetry item in telemetries)
            {
                if (item.Device.DeviceId.Length > 0 && item.Device.IsConnteced)
                {
                    foreach (SettingPublishSensorGroup group in item.Setting.publishItem.SensorGroup)
                    {
                        // Groups are converted recursively from settings, and sensor values are
                        // read at this moment.
                        messgeHandler.setDeviceSensorGroup(item.Device.DeviceId, toSensorGroup(item.Device, group));
                    }
                    foreach (SettingPublishSensor sensor in item.Setting.publishItem.Sensor)
                    {
                        messgeHandler.setDeviceSensor(item.Device.DeviceId, toSensor(item.Device, sensor), true);
                    }
                    devices.Add(item.Device.DeviceId);
                }
            }

            // Nothing is enqueued when no device qualified.
            if (devices.Count == 0)
            {
                _logger.Info("No connected device for telemetry message");
                return;
            }

            Message message = getMessage(messgeHandler.getJson());
            try
            {
                this.enqueueMessage(message, DEVICE_MESSAGE_TYPES.TELEMETRY, devices);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
        }

        /// <summary>
        /// Builds one statistic message for one device. It returns without enqueueing if the id is
        /// empty or the device is disconnected.
        /// </summary>
        public void publishDeviceStatistic(HandlerStatistic statistic, HandlerDevice device)
        {
            DeviceMessageStatisticHandler messgeHandler = new DeviceMessageStatisticHandler();
            messgeHandler.setCommunicationEndPoint(new CommunicationEndPoint(_EndPointName));

            if (device.DeviceId.Length == 0)
            {
                _logger.Info("No DeviceId for Statistic message");
                return;
            }
            if (!device.IsConnteced)
            {
                _logger.Info(string.Format("Device {0} not connected, statistic message not published", device.DeviceId));
                return;
            }
            // statDevice belongs to the handler, so filling it fills the JSON that getJson
            // produces below.
            Device statDevice = messgeHandler.getDevice(device.DeviceId);

            // "file" reads from the device's file handler and "local" from its in-memory
            // StatisticValues. Any other mode fills nothing, so the empty check below returns.
            switch (statistic.statisticItem.Mode)
            {
                case "file":
                    this.publishFillStatisticFromFile(device, statDevice, statistic.statisticItem.Statistics, null);
                    break;
                case "local":
                    this.publishFillStatistic(device, statDevice, statistic.statisticItem.Statistics, null);
                    break;
            }

            // Skipped only if both the sensors list and the groups list are empty; either one
            // being non-empty is enough for the message to be sent.
            if (statDevice.Measurement.Sensors.Count == 0 && statDevice.Measurement.SensorGroups.Count == 0)
                return;

            string json = messgeHandler.getJson();
            Message message = getMessage(json);
            try
            {
                this.enqueueMessage(message, DEVICE_MESSAGE_TYPES.STATISTIC, new List<string>() { device.DeviceId });
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
        }

        public void publishDeviceStatistic(HandlerDevice device)
        {
            this.publishDeviceStatistic(new List<HandlerDevice>() { device });
        }

        /// <summary>
        /// Sends one message for each device and statistic pair, in list order.
        /// </summary>
        public void publishDeviceStatistic(List<HandlerDevice> devices)
        {
            foreach (HandlerDevice device in devices)
            {
                foreach (HandlerStatistic statistic in device.Statistic)
                {
                    this.publishDeviceStatistic(statistic, device);
                }
            }
        }

        public void publishDeviceStatus(HandlerDevice device)
        {
            this.publishDeviceStatus(new List<HandlerDevice>() { device });
        }

        /// <summary>
        /// Sends one status message covering all devices: an overall OK status, then each device's
        /// own status. An empty list sends nothing.
        /// </summary>
        public void publishDeviceStatus(List<HandlerDevice> devices)
        {
            if (devices.Count == 0)
            {
                return;
            }

            DeviceMessageStatusHandler messgeHandler = new DeviceMessageStatusHandler();
            messgeHandler.setCommunicationEndPoint(new CommunicationEndPoint(_EndPointName));
            messgeHandler.setDeviceStatus(DEVICE_STATUS.OK, new List<string>());
            List<string> _devices = new List<string>();

            foreach (HandlerDevice device in devices)
            {
                messgeHandler.setDeviceStatusDevice(device.DeviceId, device.DeviceStatus, new List<string>());
                _devices.Add(device.DeviceId);
            }
            if (_devices.Count > 0)
            {
                Message message = getMessage(messgeHandler.getJson());
                try
                {
                    this.enqueueMessage(message, DEVICE_MESSAGE_TYPES.DEVICESTATUS, _devices);
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex);
                }
            }
        }

        /// <summary>
        /// Fills only the items that have an entry in StatisticValues; other items are skipped.
        /// parent is passed through to fillMeasurement.
        /// </summary>
        public void publishFillStatistic(HandlerDevice handlerDevice, Device statDevice, List<SettingPublishStatisticItem> statistics, SensorGroup parent)
        {
            foreach (SettingPublishStatisticItem item in statistics)
            {
                if (handlerDevice.StatisticValues.ContainsKey(item))
                    handlerDevice.StatisticValues[item].fillMeasurement(statDevice, parent);
            }
        }

        /// <summary>
        /// Delegates each item to the device's file handler. A device without one contributes
        /// nothing.
        /// </summary>
        public void publishFillStatisticFromFile(HandlerDevice handlerDevice, Device statDevice, List<SettingPublishStatisticItem> statistics, SensorGroup parent)
        {
            foreach (SettingPublishStatisticItem item in statistics)
            {
                if (handlerDevice.StatisticFileHandler != null)
                    handlerDevice.StatisticFileHandler.fillMeasurement(statDevice, parent, item);
            }
        }

        /// <summary>
        /// Mirrors the settings group tree: each group becomes a SensorGroup under parent, or under
        /// the device's Measurement when parent is null, creating Measurement if missing. A null
        /// list ends the recursion.
        /// </summary>
        public void publishFillStatisticGroup(HandlerDevice handlerDevice, Device statDevice, List<SettingPublishStatisticGroup> groupList,SensorGroup parent)
        {
            if (groupList == null)
                return;
            foreach (SettingPublishStatisticGroup item in groupList)
            {
                var group = new SensorGroup() { Name = item.Name };
                if(parent != null)
                    parent.SensorGroups.Add(group);
                else
                {
                    if(statDevice.Measurement == null)
                        statDevice.Measurement = new Measurement();
                    statDevice.Measurement.SensorGroups.Add(group);
                }
                
                publishFillStatistic(handlerDevice, statDevice, item.Statistics, group);
                // Nested groups are passed the new group as parent, so they attach inside it.
                publishFillStatisticGroup(handlerDevice, statDevice, item.StatisticGroups,group);
                
            }
        }

        /// <summary>
        /// Gateway software, firmware and app fields come from the OS version and assembly
        /// attributes. Each device adds one DeviceInfo, and an empty list still enqueues a message
        /// carrying only the gateway info.
        /// </summary>
        public void publishDeviceInfoAsync(List<HandlerDevice> devices)
        {
            DeviceMessageInfoHandler messageHandler = new DeviceMessageInfoHandler();
            DllAssemblyInfo assemblyInfo = new DllAssemblyInfo();
            messageHandler.setCommunicationEndPoint(new CommunicationEndPoint(_EndPointName));
            messageHandler.setDeviceInfoGatewaySoftware(new Software()
            {
                OperatingSystemVersion = Environment.OSVersion.VersionString,
            });
            messageHandler.setDeviceInfoGatewayFirmware(new Firmware()
            {
                Version = assemblyInfo.AssemblyVersion
            });
            messageHandler.setDeviceInfoGatewayApp(new App()
            {
                Name = assemblyInfo.Title,
                Platform = assemblyInfo.Product,
                Vendor = assemblyInfo.Company,
                Version = assemblyInfo.AssemblyVersion,
            });
            List<string> _devices = new List<string>();
            foreach (var handlerDevice in devices)
            {
                messageHandler.setDeviceInfoDevice(new DeviceInfo()
                {
                    DeviceId = handlerDevice.DeviceId,
                    PartNumber = handlerDevice.ProductVariant,
                });
                _devices.Add(handlerDevice.DeviceId);
            }

            Message msg = getMessage(messageHandler.getJson());
            this.enqueueMessage(msg, DEVICE_MESSAGE_TYPES.DEVICEINFO, _devices);
        }

        #region private
        /// <summary>
        /// Builds subgroups recursively before adding this group's own sensors, reading each sensor
        /// value at build time.
        /// </summary>
        private SensorGroup toSensorGroup(HandlerDevice device, SettingPublishSensorGroup group, SensorGroup parentGroup = null)
        {
            SensorGroup item = new SensorGroup(group.Name);
            foreach (SettingPublishSensorGroup subGroup in group.SensorGroup)
            {
                item.SensorGroups.Add(toSensorGroup(device, subGroup, item));
            }
            foreach (SettingPublishSensor sensor in group.Sensor)
            {
                item.Sensors.Add(toSensor(device, sensor));
            }
            return item;
        }

        private Sensor toSensor(HandlerDevice device, SettingPublishSensor sensor)
        {
            return new Sensor()
            {
                Name = sensor.Name,
                Value = device.getSensorValue(sensor).Value,
            };
        }
        /// <summary>
        /// IoT Hub message routing can query the message body only when contentType is
        /// application/json and contentEncoding is utf-8, which matches the UTF-8 bytes written
        /// here.
        /// </summary>
        private Message getMessage(string message)
        {
            Message item = new Message(UTF8Encoding.UTF8.GetBytes(message));
            item.ContentEncoding = "utf-8";
            item.ContentType = "application/json";

            return item;
        }
        #endregion
    }
}
