using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using DranoDor.BluetoothLE;
using DranoDor.Communication;
using DranoDor.ModBusBLE;
using DranoDor.ModbusBase;
using DranoDor.Exceptions;
using Plugin.BluetoothLE;
using QuabeTro.Services.Database;
using QuabeTro.Models;
using Splat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace QuabeTro.Services
{
    /// <summary>
    /// Device service for one CyleRo. It pairs a Modbus master over BLE with a COM server that
    /// reads through that master.
    /// </summary>
    public class BluetoothDeviceService : DeviceService
    {
        /// <summary>
        /// the shared modbus master object to connect with the OBREVAN device
        /// </summary>
        private ModbusMasterBLE _modbusMaster;

        /// <summary>
        /// The Bluetooth Low Energy manager.
        /// </summary>
        private BluetoothLEManager _bleManager = BluetoothLEManager.Instance;

        /// <summary>
        /// Logger
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Device Service BLE Constructor.
        /// </summary>
        /// <param name="currentDevice"></param>
        public BluetoothDeviceService(CyleRo currentDevice)
        {
            CurrentDevice = currentDevice;
            // Without a native handle, the master is built from the device ID. Otherwise it reuses
            // the native device that is already known.
            if (currentDevice.NativeDevice == null)
            {
                _modbusMaster = new ModbusMasterBLE(currentDevice.ID, currentDevice.Encryption);
            }
            else
            {
                _modbusMaster = new ModbusMasterBLE(currentDevice.NativeDevice, currentDevice.Encryption);
            }

            // Callers get a read-only view of the master's disconnect subject and cannot push
            // events into it.
            DisconnectObservable = _modbusMaster.DisconnectSubject.AsObservable();
            _cts = new CancellationTokenSource();
            // The COM server receives this token source, so it shares cancellation with this
            // service.
            _COMServer = new COMServer(_modbusMaster, _cts);
            // Results reach callers straight from the COM server's stream, so this service keeps
            // no copy of them.
            ResultsDataChanged = _COMServer.ResultsDataChanged;

        }

        public async override Task<bool> IsConnected()
        {

             return ((CyleRo)CurrentDevice).NativeDevice.IsConnected();

        }
        /// <summary>
        /// Connect with the OBREVAN Device by saving connection information.
        /// </summary>
        /// <returns></returns>
        public async override Task<bool> ConnectAsync()
        {
            try
            {
                if (await ((CyleRo)CurrentDevice).ConnectAsync())
                {
                    Request request = new Request(CurrentDevice.ModbusAddress, Request.RequestType.ReadRegister);
                    // Characteristics are awaited before RegisterAndNotify runs, so registration
                    // starts only after the fetch completes.
                    _modbusMaster.connect();
                    await _modbusMaster.GetCharacteristics();
                    _modbusMaster.RegisterAndNotify();
                    // Only devices with list status "added" are written for the signed-in user.
                    // Upsert updates an existing record instead of adding a duplicate.
                    if (CurrentDevice.ListStatus == "added")
                    {
                        ((UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>()).upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);
                    }
                    (await _modbusMaster.GetStatusChangedAsync()).Subscribe((connectionStatus) =>
                    {
                        //On disconnected, mark the master as not connected and tell its subscribers once
                        if (connectionStatus == ConnectionStatus.Disconnected || connectionStatus == ConnectionStatus.Disconnecting)
                        {
                            // Disconnecting counts as down too, so the master is flagged as soon
                            // as teardown begins.
                            if (_modbusMaster.Connected)
                            {
                                _modbusMaster.OnDisconnected(EventArgs.Empty);
                            }
                        }
                    });
                    // True needs both a successful device connect and a setup that did not throw.
                    // Any exception is logged and gives false.
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                logger.Error(e, "Could not connect");
                return false;
            }
        }

        internal async Task<IEnumerable<IDevice>> GetConnectedDevicesAsync()
        {
            return await _bleManager.GetConnectedDevicesAsync();
        }

        /// <summary>
        /// Disconnect from the device
        /// </summary>
        /// <returns>True if disconnecting.</returns>
        public async override Task<bool> DisconnectDeviceAsync()
        {
            try
            {
                // The server is stopped first and stays stopped even if the device disconnect
                // fails.
                _COMServer.Stop();
                if (await ((CyleRo)CurrentDevice).disconnect())
                {
                    // The master disconnects only after the device reports a successful
                    // disconnect.
                    _modbusMaster.disconnect();
                    if (CurrentDevice.ListStatus == "added")
                    {
                        ((UserLiteDBService)Locator.Current.GetService<LiteDBService<User>>()).upsert(GlobalSettings.Instance.CurrentUser.Id, CurrentDevice);
                    }
                    return true;
                }
                else { return false; };
            }
            catch (Exception)
            {
                this.Log().Debug("Exception Disconnecting Device");
                return false;
            }
        }
        /// <summary>
        /// Stops the Bluetooth device scanner.
        /// </summary>
        public void StopBleScanAsync()
        {
            // This stops scanning on the whole adapter, not only for this device.
            CrossBleAdapter.Current.StopScan();
        }

        /// <summary>
        /// Releases all resource used by the <see cref="T:QuabeTro.DeviceService"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose()"/> when you are finished using the <see cref="T:QuabeTro.DeviceService"/>.
        /// The <see cref="Dispose()"/> method leaves the <see cref="T:QuabeTro.DeviceService"/> in an unusable state. After
        /// calling <see cref="Dispose()"/>, you must release all references to the <see cref="T:QuabeTro.DeviceService"/> so
        /// the garbage collector can reclaim the memory that the <see cref="T:QuabeTro.DeviceService"/> was occupying.</remarks>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        public override void Dispose(bool disposing)
        {
            // Only references are dropped here. The master and token source stay assigned, and
            // nothing is stopped or disconnected.
            if (disposing)
            {
                _bleManager = null;
                ResultsDataChanged = null;
                _COMServer = null;
                CurrentDevice = null;
            }
        }
    }
}
