/*
 * Talks to a device over WiFi through a COMServer that owns a WiFi Modbus master built from the
 * device's IPv4 address, port and encryption flag. Connecting and disconnecting are not direct
 * calls on the master. Each one queues a request on the COMServer, waits for that request's
 * response stream and turns the outcome into a bool.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DranoDor.Communication;
using DranoDor.ModBusBLE;
using DranoDor.ModbusWiFi;
using DranoDor.ModbusBase;
using QuabeTro.Models;
using NLog;
using Splat;
using System.Reactive.Subjects;

namespace QuabeTro.Services
{
    public class WiFiDeviceService : DeviceService
    {

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private ModbusMasterWiFi _modbusMaster;

        public WiFiDeviceService(ZAWiFiDevice currentDevice)
        {
            CurrentDevice = currentDevice;
            _modbusMaster = new ModbusMasterWiFi(currentDevice.IPv4Address, currentDevice.Port, currentDevice.IsEncrypted);
            // The COMServer and its cancellation source are created up front, so
            // ResultsDataChanged is available before connecting.
            _cts = new System.Threading.CancellationTokenSource();
            _COMServer = new COMServer(_modbusMaster, _cts);
            this.ResultsDataChanged = _COMServer.ResultsDataChanged;

        }


        public override async Task<bool> IsConnected()
        {
            // Reads the master's flag directly, without going through the COMServer queue.
            return await Task.FromResult(_modbusMaster.Connected);
        }


        public override async Task<bool> ConnectAsync()
        {
            bool result = false;
            this.Log().Debug("Try to connect");
            Request request = new Request(CurrentDevice.ModbusAddress, Request.RequestType.TryConnect, COMServer.ConnectionTechnology.CableCommunication);
            try
            {
                AddRequestToCOMServer(1, request);
                // SingleAsync yields only when ModbusResponse completes after exactly one Result;
                // if it does not complete within 5 seconds, a TimeoutException is raised.
                IObservable<Result> listenRequestAnswerTask = Observable.SingleAsync(request.ModbusResponse).Timeout(TimeSpan.FromSeconds(5)); // wait a maximum of 5 seconds for the connect task
                Result connectionResult = await listenRequestAnswerTask;
                result = connectionResult.Success;

            }
            catch (Exception ex)
            {
                // A timeout, a second response or any error from queuing ends up here and leaves
                // result false.
                logger.Error(ex, "Could not connect");
            }

            return result;
        }

        public override async Task<bool> DisconnectDeviceAsync()
        {
            bool result = false;
            Request request = new Request(CurrentDevice.ModbusAddress, Request.RequestType.TryDisconnect, COMServer.ConnectionTechnology.CableCommunication);
            try
            {
                // Uses the same queue-and-wait steps as ConnectAsync, but with a TryDisconnect
                // request; a failure or timeout returns false.
                AddRequestToCOMServer(1, request);
                IObservable<Result> listenRequestAnswerTask = Observable.SingleAsync(request.ModbusResponse).Timeout(TimeSpan.FromSeconds(5)); // wait a maximum of 5 seconds for the connect task
                Result connectionResult = await listenRequestAnswerTask;
                result = connectionResult.Success;
                return result;


            }
            catch (Exception ex)
            {

                logger.Error(ex, "Could not disconnect");
            }

            return result;
        }

    }
}
