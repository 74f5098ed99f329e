/*
 * Talks to one current device through a shared COMServer queue. Each operation builds a Request,
 * queues it with a priority through AddRequestToCOMServer, then waits on the request's
 * ModbusResponse for a single Result within its own timeout. Reads fill, or fall back on, the
 * device's DataStore, whose HoldingRegisters and InputRegisters dictionaries are also written by
 * the background polling loop; most failures are logged and turned into null, false, zero or the
 * last known value. Polling runs GetDeviceParameter over and over until _pollingEnabled is cleared
 * or a cancellation fires, and a disconnect seen while reading raises DeviceDisconnected and
 * cancels _cts. Event-log readout, serial-number fallback and cloud gateway setup are built on
 * these request helpers, and _COMServer and CurrentDevice must be assigned before requests are
 * made.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Plugin.SecureStorage;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using DranoDor.Communication;
using DranoDor.DeviceMenu.Models;
using DranoDor.Exceptions;
using DranoDor.IoT.Gateway;
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.IoT.Gateway.Models;
using DranoDor.IoT.Models.Settings;
using DranoDor.IoT.Models.Shared;
using DranoDor.IoT.Models.Gateway;
using DranoDor.ModbusBase;
using DranoDor.LorneNix.Standard.FileData;
using QuabeTro.LanguageResources;
using QuabeTro.Models;
using QuabeTro.BrateVik;

namespace QuabeTro.Services
{
    /// <summary>
    /// Subclasses supply connection handling through IsConnected, ConnectAsync and
    /// DisconnectDeviceAsync; everything else here is shared request logic that only needs
    /// _COMServer and CurrentDevice.
    /// </summary>
    public abstract class DeviceService : IDeviceService, IDisposable, IEnableLogger
    {
        /// <summary>
        /// Queue that every request from this class is handed to; Dispose sets it to null, so
        /// requests after disposal fail inside the callers' try blocks.
        /// </summary>
        public COMServer _COMServer;
        /// <summary>
        /// Checked by the polling loop and cancelled by GetDeviceParameter(ModbusFunction) when the
        /// device is reported as not connected; it must be assigned before polling starts, because
        /// the loop reads IsCancellationRequested on every pass.
        /// </summary>
        public CancellationTokenSource _cts;
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public IObservable<string> DisconnectObservable { get; set; }
        public IObservable<Result> ResultsDataChanged { get; set; }
        /// <summary>
        /// Backing field for CurrentDevice; request methods read its ModbusAddress, DeviceMenu and
        /// DataStore.
        /// </summary>
        private IBelteMex currentDevice;
        /// <summary>
        /// Set to true only by the polling loop itself and cleared by
        /// StopBackgroundParameterPolling or by a cancellation exception in the loop.
        /// </summary>
        private bool _pollingEnabled;
        /// <summary>
        /// Created by startBrateVikGatewayAsync and cleared by stopBrateVikGatewayAsync; it is null
        /// whenever no gateway is running.
        /// </summary>
        private BrateVikGateway _brateVikGateway;

        public abstract Task<bool> IsConnected();
        public abstract Task<bool> ConnectAsync();

        public abstract Task<bool> DisconnectDeviceAsync();

        public int CurrentAccessLevel { get; set; }

        public IBelteMex CurrentDevice 
        {
            get
            {
                return currentDevice;
            }
            set
            {
                currentDevice = value;
            }
        }

        /// <summary>
        /// Sends a caller-built request at priority 1 and waits up to 3 seconds for one Result. Any
        /// failure returns null, whether a timeout, a sequence ending with no element or more than
        /// one, or an exception while queuing.
        /// </summary>
        public async Task<Result?> modbusRequestAsync(Request request)
        {
            try
            {
                AddRequestToCOMServer(1, request);
                Result res = await request.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(3));
                return res;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception Authenticating Device, Error Message: \n" + e + "\n");
                return null;
            }
        }

        /// <summary>
        /// Parses the PIN as an unsigned 16-bit number, so text that is not numeric or is above
        /// 65535 throws inside the try and yields false. On success the device is marked
        /// authenticated and listed as "added". The 20-second wait is longer than the ordinary
        /// reads.
        /// </summary>
        public async Task<bool> AuthenticateDevice(string pin)
        {
            try
            {
                var pinToWrite = ushort.Parse(pin);
                String serialNumber = null;
                // Only these product codes send the serial number with the add-device request;
                // every other device sends null in its place.
                if(CurrentDevice.ProductCode == "0101"
                  || CurrentDevice.ProductCode == "0204"
                  || CurrentDevice.ProductCode == "0205"
                    || CurrentDevice.ProductCode == "0303")
                {
                    serialNumber = CurrentDevice.SerialNumber;
                }

                Request authenticateDeviceRequest = new Request(CurrentDevice.ModbusAddress,
                    Request.RequestType.AddDevice, pinToWrite, serialNumber);
                AddRequestToCOMServer(1, authenticateDeviceRequest);
                Result res = await authenticateDeviceRequest.ModbusResponse.SingleAsync()
                    .Timeout(TimeSpan.FromSeconds(20));
                // A failed result clears Authenticated; a timeout or exception leaves the flag as
                // it was and only returns false.
                if (res.Success)
                {
                    CurrentDevice.Authenticated = true;
                    CurrentDevice.ListStatus = "added";
                    return true;
                }

                CurrentDevice.Authenticated = false;
                return false;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception Authenticating Device, Error Message: \n" + e + "\n");
            }

            return false;
        }


        public event EventHandler DeviceDisconnected;

        /// <summary>
        /// Forwards a disconnect from any source to current subscribers with the same sender and
        /// arguments; nothing is raised when there are no subscribers.
        /// </summary>
        public void OnDisconnected(object sender, EventArgs args)
        {
            DeviceDisconnected?.Invoke(sender, args);
        }

        public IBelteMex GetDevice()
        {
            return CurrentDevice;
        }

        /// <summary>
        /// Asks the device to start auto addressing over the IR connection technology, beginning at
        /// startAddress, and returns the Result's Value. A failure or a timeout after 5 seconds
        /// returns 0, so callers cannot tell a failure apart from a real 0.
        /// </summary>
        public async Task<ushort> StartAutoAddressing(byte startAddress)
        {
            try
            {
                Request getIdentReq = new Request(CurrentDevice.ModbusAddress, Request.RequestType.StartAutoAddressing,
                    COMServer.ConnectionTechnology.IR, startAddress);
                AddRequestToCOMServer(1, getIdentReq);
                Result res = await getIdentReq.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));
                return res.Value;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception has been thrown when getting Device Identification: " +
                                              e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Reads Modbus device identification objects for the given code and object id and returns
        /// the Result's DataDict, keyed by object id. Any failure, including the 5-second timeout,
        /// returns null.
        /// </summary>
        public async Task<Dictionary<byte, string>> ReadDeviceIdentificationAsync(
            ReadDeviceIdCode deviceIdCode,
            byte objectId)
        {
            try
            {
                Request getIdentReq = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ReadDeviceIdentification,
                    Request.FunctionType.Modbus, deviceIdCode, objectId);

                AddRequestToCOMServer(1, getIdentReq);
                Result res = await getIdentReq.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));
                return res.DataDict;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception has been thrown when getting Device Identification: " +
                                              e.Message);
            }

            return null;
        }

        /// <summary>
        /// Reads the access-level register described by the device menu and caches the first word
        /// in CurrentDevice.AccessLevel. On an empty result, an unsuccessful result or an
        /// exception, the last cached level is returned, so the caller always gets a number. This
        /// request goes to the queue with priority 0, unlike the other reads here.
        /// </summary>
        public async Task<ushort> GetAccessLevelAsync()
        {
            try
            {
                DeviceModbusRegisterItem accessLevelLocation = CurrentDevice.DeviceMenu.LocationAccessLevel;

                Request getAccessLevelReq = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ModbusRead,
                    (Request.FunctionType)accessLevelLocation.RegisterType, (ushort)accessLevelLocation.RegisterAddress,
                    (ushort)accessLevelLocation.RegisterLength);
                AddRequestToCOMServer(0, getAccessLevelReq);
                Result res = await getAccessLevelReq.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(3));
                if (res.Success)
                {
                    if (res.Data != null && res.Data.Count >= 1)
                    {
                        CurrentDevice.AccessLevel = res.Data.First();
                        return res.Data.First();
                    }
                    Splat.LogHost.Log(this).Debug(
                        "Could not get AccessLevel from Device, return last known AccessLevel");
                }
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception has been thrown when getting accesslevel: " + e.Message);
                return (ushort) CurrentDevice.AccessLevel;
            }

            return (ushort) CurrentDevice.AccessLevel;
        }

        /// <summary>
        /// Writes the PIN to the device menu's PIN-input register. The byte cast keeps only the low
        /// 8 bits of the address (300 would become 44), so that register has to sit below 256.
        /// </summary>
        public async Task<bool> PINcodeInput(ushort pinCode)
        {
            var pinCodeLocation = CurrentDevice.DeviceMenu.LocationPinInput;
            return await WriteHoldingAsync((byte)pinCodeLocation.RegisterAddress, pinCode);
        }

        /// <summary>
        /// Every request from this class passes through here, so each one gets the progress
        /// callback before it is queued. The bool from AddRequest is passed on, but the callers
        /// here go straight to waiting on ModbusResponse.
        /// </summary>
        public bool AddRequestToCOMServer(int priority, Request request)
        {
            // A file transfer's progress goes to the screens that show it.
            request.Progress = (text, value) => MessagingCenter.Send(new Messages.FtpTransferProgressMessage
                { ProgressText = text, ProgressValue = value }, MessageKeys.FtpTransferProgressMessageKey);
            return _COMServer.AddRequest(priority, request);
        }

        /// <summary>
        /// Returns the cached DataStore value for the register when there is one and only goes to
        /// the device on a cache miss. A value read live is returned but not written back to the
        /// DataStore, so the next call for the same register reads the device again.
        /// </summary>
        public async Task<int?> getValueAsync(DeviceModbusRegisterItem registerItem)
        {
            try
            {
                var value = CurrentDevice.DataStore.GetValueForRegisterItem(registerItem);
                if (!value.HasValue)
                {
                    // Register types not matched below, such as coils if the enum has them, are
                    // read as input registers.
                    Request.FunctionType functionType = Request.FunctionType.ReadInputRegisters;
                    switch (registerItem.RegisterType)
                    {
                        // define the type of register to read
                        case REGISTER_TYPE.DiscreteInput:
                            functionType = Request.FunctionType.ReadDiscreteInputs;
                            break;
                        case REGISTER_TYPE.HoldingRegister:
                            functionType = Request.FunctionType.ReadHoldingRegisters;
                            break;
                        case REGISTER_TYPE.InputRegister:
                            functionType = Request.FunctionType.ReadInputRegisters;
                            break;
                    }

                    // generate a request for a single register
                    var request = new Request(CurrentDevice.ModbusAddress,
                        Request.RequestType.ModbusRead,
                        functionType,
                        (ushort) registerItem.RegisterAddress,
                        1);
                    // add the request to the COM Server
                    try
                    {
                        // Queued at priority 2 with a 3-second wait; an unsuccessful result or any
                        // exception gives null rather than a stale value.
                        AddRequestToCOMServer(2, request);
                        // and wait for response
                        var res = await request.ModbusResponse.SingleAsync()
                            .Timeout(TimeSpan.FromSeconds(3));
                        if (!res.Success)
                        {
                            logger.Error("Error Getting Input Param");
                            return null;
                        }

                        return res.Value;
                    }

                    catch (Exception e)
                    {
                       logger.Error("COuld not get Value from ModbusRegisterItem: " + e.ToString());
                       return null;
                    }
                   
                }

                return value;
            }
            catch (Exception e)
            {
                logger.Error("Could not get InputRegister from Register: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Hands this service to the platform background service only while polling is not marked
        /// active. Because _pollingEnabled is set inside the loop itself, a second call made before
        /// the loop has started also reaches Start.
        /// </summary>
        public void StartBackgroundParameterPolling()
        {
            Splat.LogHost.Log(this).Debug("Start Background Parameter Polling: ");
            if (!_pollingEnabled)
            {
                DependencyService.Get<IBackgroundService>().Start(this);
            }
        }

        /// <summary>
        /// Runs GetDeviceParameter back to back, with no delay, until polling is disabled or either
        /// _cts or the passed token is cancelled; the checks happen only between passes, so a pass
        /// already running finishes first. Because the method is async void, callers cannot await
        /// it or see its exceptions, and any exception is caught and logged here.
        /// </summary>
        public async void BackgroundParameterPollingAsync(CancellationToken token)
        {
            try
            {
                _pollingEnabled = true;
                while (_pollingEnabled)
                {
                    if (_cts.IsCancellationRequested || token.IsCancellationRequested)
                    {
                        break;
                    }

                    await GetDeviceParameter();
                }
            }
            catch (Exception e)
            {
                // Only a cancellation clears _pollingEnabled here; after any other exception the
                // loop has still ended, but IsBackgroundPollingEnabled keeps reporting true.
                if (e is OperationCanceledException)
                {
                    Splat.LogHost.Log(this).Debug("Operation Cancellation Requested");
                    _pollingEnabled = false;
                }

                logger.Error("Exception in Parameter Polling");
            }

            Splat.LogHost.Log(this).Debug("Background Parameter Polling stopped");
        }

        /// <summary>
        /// Clearing the flag first lets a running loop exit at its next check even if stopping the
        /// background service throws.
        /// </summary>
        public void StopBackgroundParameterPolling()
        {
            Splat.LogHost.Log(this).Debug("Parameter Polling Stopped");
            try
            {
                _pollingEnabled = false;
                DependencyService.Get<IBackgroundService>().Stop();
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug(e, "Exception when stopping Parameter Polling");
            }
        }

        public bool IsBackgroundPollingEnabled()
        {
            return _pollingEnabled;
        }

        /// <summary>
        /// Walks the device menu's Modbus functions in order and refreshes the DataStore for
        /// function code 3 (holding registers) and code 4 (input registers); other codes are
        /// skipped. A block is stored only when the returned count equals RegisterCount; for
        /// example StartAddress 10 with RegisterCount 3 fills keys 10, 11 and 12. An exception ends
        /// the rest of this pass, but the polling loop starts a new one.
        /// </summary>
        public async Task GetDeviceParameter()
        {
            var modbusFunctions = CurrentDevice.DeviceMenu.ModbusFunctions;

            try
            {
                foreach (var modbusFunction in modbusFunctions)
                {
                    if (modbusFunction.FunctionCode == 3)
                    {
                        var test = new Request(Convert.ToByte(CurrentDevice.ModbusAddress), modbusFunction);
                        var value = await GetDeviceParameter(modbusFunction);
                        // Check if list is valid
                        if (value != null)
                        {
                            // Check its size must be == registerCount
                            if (value.Count == modbusFunction.RegisterCount)
                            {
                                // Save values in DataStore
                                for (var i = 0; i < value.Count; i++)
                                {
                                    CurrentDevice.DataStore.HoldingRegisters[
                                        (ushort) (modbusFunction.StartAddress + i)] = value[i];
                                }

                                // Raised once per block after all of its registers are written, so
                                // observers see a complete block rather than each register on its
                                // own.
                                CurrentDevice.DataStore.OnPropertyChanged("HoldingRegisters");
                            }
                        }
                        else
                        {
                            Splat.LogHost.Log(this).Debug("Could not get HoldingRegister Parameter");
                        }
                    }
                    else if (modbusFunction.FunctionCode == 4)
                    {
                        var test = new Request(Convert.ToByte(CurrentDevice.ModbusAddress), modbusFunction);
                        var value = await GetDeviceParameter(modbusFunction);

                        if (value != null)
                        {
                            if (value.Count == modbusFunction.RegisterCount)
                            {
                                for (var i = 0; i < value.Count; i++)
                                {
                                    CurrentDevice.DataStore.InputRegisters[
                                        (ushort) (modbusFunction.StartAddress + i)] = value[i];
                                }

                                // Same notification as for holding registers, raised once after
                                // the whole input block is stored.
                                CurrentDevice.DataStore.OnPropertyChanged("InputRegisters");
                            }
                        }
                        else
                        {
                            Splat.LogHost.Log(this).Debug("Could not get InputRegister Parameter");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Could not get InputRegister Parameter");
                Splat.LogHost.Log(this).Debug(e.ToString());
            }
        }

        /// <summary>
        /// Sends the raw bytes as a PDU to the current device's Modbus address and returns the
        /// Result's DataArray when it holds at least one element. An unsuccessful result is only
        /// logged, so its data is still returned if present; an empty array or any exception gives
        /// null.
        /// </summary>
        public async Task<Array> GetPDUAsync(byte address, byte[] data)
        {
            try
            {
                // generate request
                var req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress), Request.RequestType.ReadPDU, data);
                AddRequestToCOMServer(2, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(3));
                if (!res.Success)
                {
                    logger.Error("Error Getting Input Param");
                }

                // data should now contain response value

                if (res.DataArray.Length >= 1)
                {
                    return res.DataArray;
                }
            }
            catch (Exception e)
            {
                logger.Error("COuld not get Single INput Register");
            }

            return null;
        }

        /// <summary>
        /// Reads one input register. The cast to byte limits the register address to 0–255. A
        /// failed result is only logged, and if it still carries data the first word is returned; a
        /// null Data list ends in the catch and gives null. Nothing is written to the DataStore.
        /// </summary>
        public async Task<ushort?> GetSingleInputRegisterAsync(byte address)
        {
            try
            {
                // generate request
                var req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ModbusRead,
                    Request.FunctionType.ReadInputRegisters,
                    address,
                    1);

                AddRequestToCOMServer(2, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(3));
                if (!res.Success)
                {
                    logger.Error("Error Getting Input Param");
                }

                // data should now contain response value

                if (res.Data.Count >= 1)
                {
                    return res.Data.First();
                }
            }
            catch (Exception e)
            {
                logger.Error("COuld not get Single INput Register");
            }

            return null;
        }

        /// <summary>
        /// Reads one menu-defined block with an 8-second timeout and returns the words only when
        /// their count matches RegisterCount. Every other outcome returns null, and some of them
        /// also act on the connection as handled below.
        /// </summary>
        public async Task<List<ushort>> GetDeviceParameter(ModbusFunction modbusFunction)
        {
            try
            {
                var req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress), modbusFunction);
                AddRequestToCOMServer(2, req);
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(8));
                if (res.Success)
                {
                    var result = res.Data;
                    if (result != null && result.Count == modbusFunction.RegisterCount)
                    {
                        return result;
                    }

                    return null;
                }

                // The type checks are exact, so a subclass of either exception type does not
                // match. A gateway-path error re-authenticates with the PIN kept in secure storage
                // under the device ID. When no PIN is stored, parsing fails inside
                // AuthenticateDevice and the re-authentication simply returns false.
                if (res.Exception != null && res.Exception.GetType() ==
                    typeof(GatewayPathUnavailableException))
                {
                    await AuthenticateDevice(
                        CrossSecureStorage.Current.GetValue(
                            CurrentDevice.ID.ToString(), null));
                }
                else
                {
                    if (res.Exception != null)
                    {
                        Splat.LogHost.Log(this).Debug("Error GetDeviceParameter: " + res.Error);
                        Splat.LogHost.Log(this).Debug("Exception GetDeviceParameter: " + res.Exception);
                        if (res.Exception.GetType() == typeof(DeviceNotConnectedException))
                        {
                            // The event is raised once and then every subscriber is dropped, so
                            // later disconnect reports from the same session reach nobody.
                            // Cancelling _cts makes the polling loop exit at its next check.
                            DeviceDisconnected?.Invoke(this,null);
                            DeviceDisconnected = null;
                            _cts.Cancel();
                            return null;
                        }
                        else if (res.Exception.InnerException != null
                                 && res.Exception.InnerException.GetType() == typeof(DeviceNotConnectedException))
                        {
                            DeviceDisconnected?.Invoke(this, null);
                            DeviceDisconnected = null;
                            _cts.Cancel();
                            return null;
                        }
                    }

                    Splat.LogHost.Log(this).Debug("Error GetDeviceParameter: " + res.Error);
                    Splat.LogHost.Log(this).Debug("Exception GetDeviceParameter: " + res.Exception);
                    return null;
                }
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception GetDeviceParameter: " + e);
            }

            return null;
        }

        /// <summary>
        /// Reads one holding register at priority 1 and caches it in DataStore.HoldingRegisters
        /// under the same address. Unlike the input-register reader, every exception, including the
        /// 5-second timeout, is rethrown to the caller. Only a missing or empty Data gives null.
        /// </summary>
        public async Task<ushort?> GetSingleHoldingRegisterAsync(byte address)
        {
            try
            {
                var req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ModbusRead,
                    Request.FunctionType.ReadHoldingRegisters,
                    address,
                    1);
                AddRequestToCOMServer(1, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));
                if (!res.Success)
                {
                    logger.Error("Error Getting Holding Param");
                }

                if (res.Data != null)
                {
                    if (res.Data.Count >= 1)
                    {
                        var result = res.Data.First();
                        CurrentDevice.DataStore.HoldingRegisters[address] = result;
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }

            return null;
        }

        /// <summary>
        /// Sends the file name and bytes as a Statistic-type request and waits up to 720 seconds
        /// (12 minutes) for the device to answer. The return value is the Result's Success, and any
        /// exception, including the timeout, gives false.
        /// </summary>
        public async Task<bool> UpdateFirmware(string fileName, byte[] dataArray)
        {
            try
            {
                Request updateRequest = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.Statistic, Request.FunctionType.Modbus, dataArray, fileName);

                AddRequestToCOMServer(1, updateRequest);
                Result res = await updateRequest.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(720));
                if (!res.Success)
                {
                    logger.Error("Error Getting Statistic Data");
                }

                return res.Success;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Requests the file matching this pattern and returns the Result's DataArray even when
        /// Success is false, so callers may get null or whatever data the result carries.
        /// Exceptions, including the 120-second timeout, are rethrown.
        /// </summary>
        public async Task<byte[]> GetStatisticDataFile()
        {
            try
            {
                byte[] data = null;
                Request statisticRequest = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ReadPDU,
                    Request.FunctionType.Modbus, "*.100");

                AddRequestToCOMServer(1, statisticRequest);
                Result res = await statisticRequest.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(120));
                if (!res.Success)
                {
                    logger.Error("Error Getting Statistic Data");
                }

                data = res.DataArray;
                return data;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as GetStatisticDataFile with a different file pattern and a 30-second timeout;
        /// getProductionData relies on this method rethrowing so it can return null.
        /// </summary>
        public async Task<byte[]> GetProdDataFile()
        {
            try
            {
                byte[] data = null;
                Request statisticRequest = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ReadPDU,
                    Request.FunctionType.Modbus, "*.201");

                AddRequestToCOMServer(1, statisticRequest);
                Result res = await statisticRequest.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(30));
                if (!res.Success)
                {
                    logger.Error("Error Getting Prod Data");
                }

                data = res.DataArray;
                return data;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Polling is stopped for the length of the transfer and started again on both the success
        /// and the exception path. The restart goes through because Stop has cleared
        /// _pollingEnabled. Any failure returns null instead of throwing.
        /// </summary>
        public async Task<byte[]> GetProtocolFile()
        {
            try
            {
                // Stop Background Polling
                StopBackgroundParameterPolling();
                byte[] data = null;
                Request protocolRequest = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ReadPDU,
                    Request.FunctionType.Modbus, "*.300");

                AddRequestToCOMServer(2, protocolRequest);
                Result res = await protocolRequest.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(120));
                if (!res.Success)
                {
                    logger.Error("Error Getting Protocol File");
                }

                StartBackgroundParameterPolling();
                data = res.DataArray;
                return data;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                StartBackgroundParameterPolling();
                return null;
            }
        }

        /// <summary>
        /// Parses the production-data bytes into a clsFileProductionData. Any exception from the
        /// read or from parsing is logged and gives null, which getSettingPublishPortAsync treats
        /// as no serial number being available.
        /// </summary>
        public async Task<clsFileProductionData> getProductionData()
        {
            try
            {
                byte[] prodData = await this.GetProdDataFile();
                var fileProductionData = new clsFileProductionData();
                fileProductionData.setDataFromBytes(prodData);
                return fileProductionData;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug(e.ToString());
                Splat.LogHost.Log(this).Debug("Could not get ProdData File");
                return null;
            }
        }

        /// <summary>
        /// Writes the array as consecutive holding registers starting at startAddress, whose byte
        /// type limits it to 0–255. Returns the Result's Success, and false after any exception or
        /// after 5 seconds with no answer.
        /// </summary>
        public async Task<bool> WriteMultipleHoldingAsync(byte startAddress, ushort[] values)
        {
            try
            {
                // generate request
                var req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ModbusWrite,
                    Request.FunctionType.WriteMultipleRegisters,
                    startAddress,
                    values);

                // add the request to the COM Server
                AddRequestToCOMServer(1, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));

                return res.Success;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug(e, "Could not write: ");
                logger.Error("Could not write Holding Register!!! e" + e.StackTrace +
                             e.Message + e.TargetSite);
            }

            return false;
        }

        /// <summary>
        /// Uses the multiple-registers write function for a single value too, so devices only have
        /// to support that function for these writes. Same priority, timeout and failure handling
        /// as WriteMultipleHoldingAsync.
        /// </summary>
        public async Task<bool> WriteHoldingAsync(byte address, ushort value)
        {
            try
            {
                // generate request
                var req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.ModbusWrite,
                    Request.FunctionType.WriteMultipleRegisters,
                    address,
                    value);

                // add the request to the COM Server
                AddRequestToCOMServer(1, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));

                return res.Success;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug(e, "Could not write: ");
                logger.Error("Could not write Holding Register!!! e" + e.StackTrace +
                             e.Message + e.TargetSite);
            }

            return false;
        }

        /// <summary>
        /// Sends a bootloader reset-type command carrying commandId and returns the Result's Value;
        /// a timeout after 5 seconds or any exception returns null.
        /// </summary>
        public async Task<ushort?> sendBootloaderCommandAsync(ushort commandId)
        {
            try
            {
                Request req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.BootloaderCommand,
                    Request.FunctionType.BootloaderCommandReset,
                    commandId
                );

                AddRequestToCOMServer(1, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));

                return res.Value;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug(e, "Could not write: ");
                logger.Error("Could not write Holding Register!!! e" + e.StackTrace +
                             e.Message + e.TargetSite);
            }

            return null;
        }

        /// <summary>
        /// Sends a bootloader command that names a file for the device to load and returns the
        /// Result's Success; any failure returns false.
        /// </summary>
        public async Task<bool> executeBootloaderFile(string fileName)
        {
            try
            {
                Request req = new Request(Convert.ToByte(CurrentDevice.ModbusAddress),
                    Request.RequestType.BootloaderCommand,
                    Request.FunctionType.BootloaderCommandLoadHoldingRegisterbject,
                    fileName
                );

                AddRequestToCOMServer(1, req);
                // await response
                var res = await req.ModbusResponse.SingleAsync().Timeout(TimeSpan.FromSeconds(5));

                return res.Success;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug(e, "Could not write: ");
                logger.Error("Could not write Holding Register!!! e" + e.StackTrace +
                             e.Message + e.TargetSite);
            }

            return false;
        }

        /// <summary>
        /// Reads up to 10 event-log entries (i runs 0 to 9) by writing 7500 + i to holding register
        /// 0, waiting 300 ms, then reading the event number and its error bits. Each new entry is
        /// titled by position, so i = 2 gives "3.)". The list built so far is returned when the
        /// loop breaks, and null only comes back after an exception.
        /// </summary>
        public async Task<List<BelteMexError>> GetDeviceErrorsAsync()
        {
            try
            {
                int eventRequest = 7500;
                int i = 0;

                string errorNumber = "";

                List<BelteMexError> deviceErrors = new List<BelteMexError>(10);

                var retryCount = 0;

                while (i <= 9)
                {
                    int request = eventRequest + i;

                    if (await this.WriteHoldingAsync(0x00, (ushort)request))
                    {
                        Splat.LogHost.Log(this).Debug("Write EventRequest with ID ___SUCCESS___ \n Getting Text from InputRegister... for case:" + i);
                        await Task.Delay(300);
                        var deviceError = new BelteMexError();
                        // On the first pass errorNumber is the empty string, so any number read
                        // here, or null, counts as a new entry and goes to the else branch.
                        var errorCheckNumber = await this.GetEventLogNumberAsync();
                        // The same event number as the previous entry means the device has not
                        // switched entries yet, so the same index is retried. The fourth identical
                        // read in a row ends the readout. A failed write also repeats the same
                        // index and counts toward retryCount.
                        if (errorNumber.Equals(errorCheckNumber))
                        {
                            // same error as previous one - get again
                            if (retryCount >= 3)
                            {
                                // too many fails - break
                                break;
                            }
                            retryCount++;
                        }
                        else
                        {
                            // A new entry resets the retry count and reads the event number again.
                            // The number stored is that second read, which is also what later
                            // passes are compared against.
                            retryCount = 0;
                            errorNumber = await this.GetEventLogNumberAsync();
                            deviceError.Number = errorNumber;
                            deviceError.CreationDate = DateTime.Now;
                            deviceError.Title = (i + 1) + ".)";
                            var errorText = await this.GetEventlogTextAsync();
                            // An entry with no set error bits, or whose bit register cannot be
                            // read, ends the whole readout, and that entry is not added.
                            if (string.IsNullOrWhiteSpace(errorText))
                            {
                                // no error description available - thus break the loop!
                                break;
                            }
                            else
                            {
                                deviceError.Info = errorText;
                                Splat.LogHost.Log(this).Debug("Add Device to ErrorList");
                                deviceErrors.Add(deviceError);
                                i++;
                            }
                        }
                    }
                    else
                    {
                        if (retryCount >= 3)
                        {
                            break;
                        }
                        retryCount++;
                    }
                }

                return deviceErrors;
            }
            catch (Exception e)
            {
                Splat.LogHost.Log(this).Debug("Exception when getting Device Errors");
            }

            return null;
        }

        /// <summary>
        /// Turns the bits of one input register into localized error texts, one per set bit. When
        /// the live read fails, the cached InputRegisters value is used, and when that is also
        /// missing the result is null.
        /// </summary>
        private async Task<List<string>> ErrorCodeAsync(ushort registerAddress)
        {
            var InputRegister = CurrentDevice.DataStore.InputRegisters;
            var register = await this.GetSingleInputRegisterAsync((byte)registerAddress);
            if (register == null)
            {
                if (InputRegister.ContainsKey(registerAddress))
                {
                    register = (ushort)InputRegister[registerAddress];
                }
                else
                {
                    return null;
                }
            }

            List<string> errorList = new List<string>();

            // GetBytes on a ushort gives two bytes, so the BitArray holds 16 bits. On a
            // little-endian platform index 0 is the lowest bit; a register value of 5 sets bits 0
            // and 2 and looks up ERROR_BIT_0 and ERROR_BIT_2.
            var registerBitArray = new BitArray(BitConverter.GetBytes(register.Value));
            for (int i = 0; i < registerBitArray.Length; i++)
            {
                if (registerBitArray[i])
                {
                    Splat.LogHost.Log(this).Debug("Bit " + i + " : " + registerBitArray[i]);
                    // ResourceManager.GetString returns null for a key with no resource, and that
                    // null is added to the list as it is.
                    string str = AppResources.ResourceManager.GetString("ERROR_BIT_" + i,
                        new System.Globalization.CultureInfo(GlobalSettings.Instance.CurrentLanguage));

                    errorList.Add(str);
                    Splat.LogHost.Log(this).Debug(str);
                }
            }

            return errorList;
        }

        /// <summary>
        /// Reads the event number from input register 31, falling back on the cached value, and
        /// formats it as "(#" plus three zero-padded digits; 42 becomes "(#042)" and 1234 becomes
        /// "(#1234)". Returns null when neither a live nor a cached value exists.
        /// </summary>
        private async Task<string> GetEventLogNumberAsync()
        {
            var InputRegister = CurrentDevice.DataStore.InputRegisters;
            var registerNumber = await this.GetSingleInputRegisterAsync(31);
            if (registerNumber == null)
            {
                if (InputRegister.ContainsKey(31))
                {
                    registerNumber = (ushort)InputRegister[31];
                }
                else
                {
                    return null;
                }
            }

            return registerNumber.Value.ToString("(\\#000)");
        }

        /// <summary>
        /// Joins the error texts from input register 30 with newlines. Returns null when the
        /// register is unavailable or no bit is set, and GetDeviceErrorsAsync ends the readout on
        /// that null.
        /// </summary>
        private async Task<string> GetEventlogTextAsync()
        {
            try
            {
                List<string> errors = await ErrorCodeAsync(30);
                if (errors != null && errors.Count > 0)
                {
                    return string.Join("\n", errors);
                }
            }
            catch (Exception e)
            {
                throw;
            }


            return null;
        }

        /// <summary>
        /// Builds the gateway settings for CurrentDevice, creates one Modbus worker keyed by the
        /// first port's identifier, then calls init before startAsync. The publish interval is
        /// taken from the first port's first device's first publish entry, so an empty list at any
        /// of those levels throws. getGtwBaseSettingAzure throws when the user has no mobile
        /// gateway, which happens before init is reached.
        /// </summary>
        public async Task startBrateVikGatewayAsync()
        {
            _brateVikGateway = new BrateVikGateway(FileSystem.AppDataDirectory, logger);
            var settings = await getSettingPublishAsync(CurrentDevice);
            var baseSettings = getGtwBaseSettingAzure();
            var publishInterval = settings.Ports.First().Devices.First().Publish.First().PublishInterval;

            var modbusWorkers = new Dictionary<string, IModbusWorker>()
            {
                {settings.Ports[0].Identifier, getModbusWorker(publishInterval, CurrentDevice)}
            };

            _brateVikGateway.init(settings, baseSettings, modbusWorkers);

            await _brateVikGateway.startAsync();
        }

        private IModbusWorker getModbusWorker(int publishInterval, IBelteMex device)
        {
            return new ModbusWorkerImpl(publishInterval, device);
        }

        /// <summary>
        /// Uses user authentication against the configured device-management URL, with the device
        /// ID and password of the current user's mobile gateway; a missing gateway throws instead
        /// of returning partial settings.
        /// </summary>
        private GtwBaseSettingAzure getGtwBaseSettingAzure()
        {
            var gtwBaseSettingAzure = new GtwBaseSettingAzure()
            {
                AuthMode = GtwBaseSettingAzure.AUTH_MODE.USER,
                AuthUrl = GlobalSettings.Instance.DeviceManagementURL
            };
            if (GlobalSettings.Instance.CurrentUser.MobileGateway == null)
            {
                throw new Exception("Gateway not found");
            }

            gtwBaseSettingAzure.DeviceId = GlobalSettings.Instance.CurrentUser.MobileGateway.DeviceId;
            gtwBaseSettingAzure.Password = GlobalSettings.Instance.CurrentUser.MobileGateway.GatewayPassword;

            return gtwBaseSettingAzure;
        }

        /// <summary>
        /// Devices with the listed product codes get the second-generation template and all others
        /// the first. The template supplies the single publish item and single statistic entry, and
        /// one port is built for the device.
        /// </summary>
        private async Task<SettingPublish> getSettingPublishAsync(IBelteMex device)
        {
            DeviceTemplate templateDevice;
            if (device.ProductCode == "0101" || device.ProductCode == "0204" || device.ProductCode == "0205" ||
                device.ProductCode == "0302")
            {
                templateDevice = new DeviceTemplateEcblue2nd();
            }
            else
            {
                templateDevice = new DeviceTemplateEcblue1st();
            }

            var settingPublish = new SettingPublish
            {
                Ports = new List<SettingPublishPort>()
                {
                    await getSettingPublishPortAsync(device)
                }, PublishList = new List<SettingPublishItem>()
                {
                    templateDevice.PublishSetting()
                },
                StatisticList = new List<SettingPublishStatistic>()
                {
                    templateDevice.StatisticSetting()
                }
            };
            return settingPublish;
        }

        /// <summary>
        /// A port defaults to Modbus over BLE. A CyleRo uses its ID as both Bluetooth address and
        /// alias, a ZAWiFiDevice switches to TCP/IP with its IPv4 address and port, and any other
        /// device type keeps BLE with no address set.
        /// </summary>
        private async Task<SettingPublishPort> getSettingPublishPortAsync(IBelteMex device)
        {
            var settingPublishPort = new SettingPublishPort
            {
                Protocol = SettingPort.PROTOCOL.MODBUS,
                TransportMode = SettingPort.TRANSPORT_MODE.BLE,
            };
            if(device is CyleRo)
            {
                settingPublishPort.BluetoothAddress = device.ID.ToString();
                settingPublishPort.Alias = device.ID.ToString();    
            }
            else if(device is ZAWiFiDevice)
            {
                settingPublishPort.TransportMode = SettingPort.TRANSPORT_MODE.TCP_IP;
                settingPublishPort.Alias = device.ID.ToString();
                settingPublishPort.Host = (device as ZAWiFiDevice).IPv4Address;
                settingPublishPort.Port = (device as ZAWiFiDevice).Port;
            }

            

            // The product code is parsed as hex, so "0204" is 516 and qualifies for the
            // production-data lookup, while "0100" is exactly 256 and does not. A code that is not
            // hex throws out to startBrateVikGatewayAsync. The signature fallback only applies
            // when SerialNumber is still null, not when it is an empty string.
            if(string.IsNullOrEmpty(device.SerialNumber))
            {
                // Try to get Serial Number from Production Data
                if (int.Parse(device.ProductCode, System.Globalization.NumberStyles.HexNumber) > 0x100)
                {
                    var prodData = await device.getDeviceService().getProductionData();
                    if (prodData != null)
                    {
                        device.SerialNumber = prodData.SerialNumber;
                    }
                }

                if (device.SerialNumber == null)
                {
                    device.SerialNumber = getDeviceSignature(device.DataStore.InputRegisters);
                }
            }

            settingPublishPort.AuthSerialNumber = device.SerialNumber;

            // TryParse leaves pin at 0 when no PIN is stored or the stored text is not a valid
            // ushort, so the port then carries 0 as its PIN.
            ushort.TryParse(CrossSecureStorage.Current.GetValue(device.ID.ToString(), null), out var pin);
            settingPublishPort.AuthPin = pin;

            // The device entry always comes from the second-generation template and takes its
            // Modbus address from CurrentDevice, whichever template getSettingPublishAsync chose.
            var templateDevice = new DeviceTemplateEcblue2nd();
            var deviceName = device.ID.ToString();

            settingPublishPort.Devices = new List<SettingPublishDevice>()
            {
                templateDevice.DeviceSetting(CurrentDevice.ModbusAddress, deviceName)
            };

            return settingPublishPort;
        }

        /// <summary>
        /// Concatenates input registers 3 through 8 as hex, skipping registers that are missing. X2
        /// pads to at least two digits, so 0x1A gives "1A" and 5 gives "05", but 300 gives "12C";
        /// with none of the registers present the result is an empty string.
        /// </summary>
        public static string getDeviceSignature(ConcurrentDictionary<int, int> InputRegister)
        {
            var deviceSignature = "";
            for (var i = 3; i <= 8; i++)
            {
                if (InputRegister.ContainsKey(i))
                {
                    deviceSignature += InputRegister[i].ToString("X2");
                }
            }

            return deviceSignature;
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references to the results stream, the COM queue and the device; the queue and
        /// the gateway are not stopped here.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ResultsDataChanged = null;
                _COMServer = null;
                CurrentDevice = null;
            }
        }

        /// <summary>
        /// Does nothing when no gateway is running. Because of ConfigureAwait(false), the field may
        /// be cleared on a thread-pool thread after the gateway has stopped.
        /// </summary>
        public async Task stopBrateVikGatewayAsync()
        {
            if (_brateVikGateway != null)
            {
                await _brateVikGateway.stopAsync().ConfigureAwait(false);
                _brateVikGateway = null;
            }
        }
    }
}
