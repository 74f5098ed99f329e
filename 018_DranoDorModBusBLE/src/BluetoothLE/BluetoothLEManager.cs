using Plugin.BluetoothLE;
using System;
using NLog;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Linq;
using TaskObservableExtensions = System.Reactive.Threading.Tasks.TaskObservableExtensions;

namespace DranoDor.BluetoothLE
{
    /// <summary>
    /// High level manager for handling Communication and Communication with BLE characteristics. It hides some technical details.
    /// </summary>
    public sealed class BluetoothLEManager
    {
        /// <summary>
        /// BLEManager SINGLETON instance
        /// </summary>
        private static readonly BluetoothLEManager instance = new BluetoothLEManager();

        /// <summary>
        /// BLE service 
        /// </summary>
        private IGattService service = null;

        /// <summary>
        /// Logger
        /// </summary>
        static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// List of BLE characteristics
        /// </summary>
        private IList<IGattCharacteristic> _characteristics;

        /// <summary>
        /// BLE Adapter
        /// </summary>
        IAdapter bleAdapter = CrossBleAdapter.Current;

        /// <summary>
        /// Private constructor for simple singleton pattern.
        /// </summary>
        private BluetoothLEManager() { }

        /// <summary>
        /// Gets instance of BluetoothLEManager
        /// </summary>
        public static BluetoothLEManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Get all characteristics for the service.
        /// </summary>
        /// <param name="serviceId">Desired serviceId</param>
        /// <param name="device">Desired BLE device</param>
        /// <param name="timeout">How long would you wait for service</param>
        public async Task<IList<IGattCharacteristic>> GetCharacteristics(Guid serviceId, IDevice device, TimeSpan? timeout = null)
        {
            var to = timeout ?? TimeSpan.FromSeconds(10);

            // The service is cached and reused only for the same device and serviceId.
            if (service == null || service.Device != device || service.Uuid != serviceId)
                try
                {
                    // Take(1) turns the first matching service into one task result; no match
                    // within the timeout throws TimeoutException.
                    service = await TaskObservableExtensions.ToTask(device.GetKnownService(serviceId).Timeout(to).Take(1));

                }
                catch (Exception)
                {
                    throw;
                }

            // RX,TX GattCharacteristic

            _characteristics = await TaskObservableExtensions.ToTask(service.DiscoverCharacteristics().Take(3).Timeout(to).ToList());

            return _characteristics;
        }

        public async Task<IDevice> GetDevice(Guid uuid)
        {

            try
            {
                // Reuses an already connected device so that no scan is needed.
                var device = (await GetConnectedDevicesAsync()).FirstOrDefault(connected => connected.Uuid == uuid);
                if (device != null)
                {
                    return device;
                }

                // Scan is filtered on a fixed service UUID, not on the caller's serviceId.
                var scanner = CrossBleAdapter.Current.Scan(new ScanConfig() { ScanType = BleScanType.Balanced, ServiceUuids = new List<Guid>() { new Guid("0783b03e-8535-b5a0-7140-a304d2495cb7") } });
                // Gives up after 15 seconds; the timeout exception is caught below and null is
                // returned.
                var res = await TaskObservableExtensions.ToTask(scanner.Select(x => x.Device).Where(x => x.Uuid == uuid).Take(1).Timeout(TimeSpan.FromSeconds(15)));
                return res;
            }
            catch (Exception e)
            {

                logger.Debug(e, "Could not Get Device from uuid!!!");
            }
            return null;
        }

        /// <summary>
        /// Start BLE scanning
        /// </summary>
        public IObservable<IScanResult> StartBleScanAsync(Guid serviceId, string platform)
        {

            try
            {
                // The platform string must match exactly; anything else uses the generic scan.
                if (platform == "iOS")
                {
                    return ScaniOS(serviceId);
                }

                return Scan(serviceId);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error BLE SCAN");
                // Callers must handle null, since a failure is only logged.
                return null;
            }

        }
        public void StopScan()
        {
            CrossBleAdapter.Current.StopScan();
        }

        public IObservable<IScanResult> Scan(Guid serviceId)
        {
            List<Guid> serviceUuids = new List<Guid>
            {
                serviceId
            };

            // Throttle is applied per device and drops results arriving within 100 ms of each
            // other, so each device's bursts yield only its last one.
            return CrossBleAdapter.Current
               .Scan(new ScanConfig { ServiceUuids = serviceUuids })
               .GroupBy(x => x.Device.Uuid)
               .SelectMany(g => g.Throttle(TimeSpan.FromMilliseconds(100)));
        }

        public IObservable<IScanResult> ScaniOS(Guid serviceId)
        {
            List<Guid> serviceUuids = new List<Guid>
            {
                serviceId
            };
            // Stops a running scan first so that ScanExtra can start a new one.
            if (CrossBleAdapter.Current.IsScanning)
            {
                CrossBleAdapter.Current.StopScan();
            }

            return CrossBleAdapter.Current
               .ScanExtra(new ScanConfig { ServiceUuids = serviceUuids }, false)
               .GroupBy(x => x.Device.Uuid)
               .SelectMany(g => g.Throttle(TimeSpan.FromMilliseconds(100)))
               .Finally(() =>
               {
                   logger.Debug("Stop Scan");
                   bleAdapter.StopScan();
               });

        }


        /// <summary>
        /// Monitor changes in BLE device status such as off / on
        /// </summary>
        public IObservable<AdapterStatus> WhenAdapterStatusChanged()
        {
            return bleAdapter.WhenStatusChanged();
        }

        /// <summary>
        /// Asks current adapter
        /// </summary>
        /// <returns>current status</returns>
        public bool AdapterEnabled()
        {
            // Compares the enum by its name, so PoweredOn is the only status counted as enabled.
            if (bleAdapter.Status.ToString() == "PoweredOn")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the connected devices only
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<IDevice>> GetConnectedDevicesAsync() => await bleAdapter.GetConnectedDevices();

        /// <summary>
        /// Cancel connections of all known BLE devices
        /// </summary>
        /// <returns></returns>
        public async Task DisconnectAllAsync() { foreach (var connected in await GetConnectedDevicesAsync()) { connected.CancelConnection(); } }


    }
}
