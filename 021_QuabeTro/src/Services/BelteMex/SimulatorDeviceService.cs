/*
 * Drives a simulated device through the same DeviceService interface as real hardware.
 * ConnectAsync starts the simulator, builds a simulated Modbus master over the simulator's data
 * store, wires a COMServer to that master and exposes its result stream as ResultsDataChanged.
 * DisconnectDeviceAsync stops the simulator and the master.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using NLog;
using DranoDor.Communication;
using DranoDor.MBDeviceSimulator;
using DranoDor.ModbusBase;
using QuabeTro.Models;

namespace QuabeTro.Services.BelteMex
{
    public class SimulatorDeviceService : DeviceService
    {

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private ModbusMasterSimulator _modbusMaster;
    public SimulatorDeviceService(ZASimulatorDevice simulatorDevice) 
    {
        CurrentDevice = simulatorDevice;
    }

        public override async Task<bool> IsConnected()
    {
        // Reports false until ConnectAsync has created the master.
        return await Task.FromResult(_modbusMaster != null && _modbusMaster.Connected);
    }

    public override Task<bool> ConnectAsync()
    {
        ((ZASimulatorDevice)CurrentDevice).StartSimulating();
        // The data store is registered under the device's own Modbus address, which is the only
        // key in the map.
        this._modbusMaster = new ModbusMasterSimulator(
        new Dictionary<byte, Datastore>()
        {
            { CurrentDevice.ModbusAddress, ((ZASimulatorDevice)CurrentDevice).SimulatorDataStore }
        });

            _cts = new System.Threading.CancellationTokenSource();
            _COMServer = new COMServer(_modbusMaster, _cts);
            this.ResultsDataChanged = _COMServer.ResultsDataChanged;
            logger.Debug("Connect to SimulatorDevice" + ((ZASimulatorDevice)CurrentDevice).ModbusAddress.ToString());
            // The master is connected only after the COMServer and ResultsDataChanged have been
            // wired to it.
            this._modbusMaster.connect(); ;
            return Task.FromResult(true);
    }

    public override Task<bool> DisconnectDeviceAsync()
    {
        (CurrentDevice as ZASimulatorDevice).Stop();

        this._modbusMaster.disconnect(); ;
        return Task.FromResult(true);
    }
}
}
