using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoDor.Communication;
using DranoDor.DeviceMenu.Models;
using DranoDor.LorneNix.Standard.FileData;
using DranoDor.ModbusBase;
using QuabeTro.Models;

namespace QuabeTro.Services
{
    /// <summary>
    /// One connected device, as DeviceService and its BLE, WiFi and simulator forms serve it.
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// Emits a string each time the connection to the device drops.
        /// </summary>
        IObservable<string> DisconnectObservable { get; }
        Task<bool> IsConnected();
        Task<bool> ConnectAsync();
        Task<bool> DisconnectDeviceAsync();
        /// <summary>
        /// AuthenticateDevice takes the PIN as text; the PIN page stores it only after this returns
        /// true.
        /// </summary>
        Task<bool> AuthenticateDevice(string pin);
        IBelteMex GetDevice();
        /// <summary>
        /// The first Modbus address handed out by auto addressing.
        /// </summary>
        Task<ushort> StartAutoAddressing(byte startAddress);
        Task<ushort> GetAccessLevelAsync();
        Task<bool> PINcodeInput(ushort pinCode);
        Task<int?> getValueAsync(DeviceModbusRegisterItem registerItem);
        /// <summary>
        /// Start and Stop switch the background polling; IsBackgroundPollingEnabled reports which
        /// state is in force.
        /// </summary>
        void StartBackgroundParameterPolling();
        void StopBackgroundParameterPolling();
        bool IsBackgroundPollingEnabled();
        Task GetDeviceParameter();
        /// <summary>
        /// Overload that returns the read register values for the given function.
        /// </summary>
        Task<List<ushort>> GetDeviceParameter(ModbusFunction modbusFunction);
        Task<Array> GetPDUAsync(byte address, byte[] data);
        /// <summary>
        /// The result is nullable: null means no register value came back.
        /// </summary>
        Task<ushort?> GetSingleInputRegisterAsync(byte address);
        Task<ushort?> GetSingleHoldingRegisterAsync(byte address);
        Task<bool> UpdateFirmware(string fileName, byte[] dataArray);
        Task<byte[]> GetStatisticDataFile();
        Task<byte[]> GetProdDataFile();
        Task<byte[]> GetProtocolFile();
        Task<clsFileProductionData> getProductionData();
        Task<bool> WriteMultipleHoldingAsync(byte startAddress, ushort[] values);
        Task<bool> WriteHoldingAsync(byte address, ushort value);
        Task<ushort?> sendBootloaderCommandAsync(ushort commandId);
        Task<bool> executeBootloaderFile(string fileName);
        Task<List<BelteMexError>> GetDeviceErrorsAsync();
        Task<Dictionary<byte, string>> ReadDeviceIdentificationAsync(ReadDeviceIdCode deviceIdCode, byte objectId);
        Task startBrateVikGatewayAsync();
        Task stopBrateVikGatewayAsync();
        /// <summary>The raw request, which the gateway's Modbus worker sends through.</summary>
        Task<Result?> modbusRequestAsync(Request request);
    }
}
