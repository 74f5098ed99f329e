/*
 * Runs Modbus requests against one device and reports results through the response callback passed
 * to execute. A polling request starts a repeating loop keyed by its ID, and any other request
 * runs once in the background. Both paths go through getModbusDataAsync, which picks its work by
 * function code: it forwards a raw PDU to the device service, reads holding or input registers
 * from the device's data store, or downloads a statistic or protocol file. A loop keeps running
 * while its ID is in _polling, and the clear overloads remove IDs to end loops.
 */
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.ModbusBase.Universal;
using DranoDor.ModbusBase;
using Splat;
using System.Threading.Tasks;
using DranoDor.Communication;
using System;
using System.Collections.Generic;
using DranoDor.IoT.Gateway;
using System.Collections.Concurrent;
using QuabeTro.Models;

public class ModbusWorkerImpl : IModbusWorker, IEnableLogger
{

    /// <summary>
    /// Device whose service handles PDU forwarding and file downloads, and whose data store holds
    /// the register values read here.
    /// </summary>
    private IBelteMex _device;

    private int _publishInterval;
    /// <summary>
    /// IDs of the polling loops still running; clear(sender) stops all of them, clear(sender, id) one.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, bool> _polling = new ConcurrentDictionary<Guid, bool>();

    public ModbusWorkerImpl(int publishInterval, IBelteMex belteMex)
    {
        _device = belteMex;
    }

    public event ModbusConnectionStateHandler stateChanged;

    /// <summary>
    /// Empties the whole set, so every polling loop ends at its next check; a loop that is in its
    /// delay keeps waiting until then.
    /// </summary>
    public void clear(object sender)
    {
        this.Log().Debug("Clearing...");

        _polling.Clear();

    }

    public void clear(object sender, System.Guid id)
    {
        this.Log().Debug("Clearing...");

        // Removing an unknown ID does nothing; a running loop for this ID exits only after its
        // current request and delay.
        _polling.TryRemove(id, out _);
    }

    public Guid execute(object sender, ModbusData data, ModbusRespone response)
    {
        if (data.Polling)
        {
            // Added before the task starts, so an earlier clear call cannot stop this new loop.
            _polling[data.ID] = true;
            // The loop runs detached, and execute returns the ID before the first request is made.
            Task.Factory.StartNew(async () =>
            {
                /*  Poll till stop or handshake */
                while (_polling.ContainsKey(data.ID))
                {
                    // The loop responds with the request object itself, which holds the result; a
                    // tunnelled PDU with no reply is not answered, as with a single request, and a
                    // failed one is answered with an error while the loop goes on.
                    ModbusData result = null;
                    try
                    {
                        result = await getModbusDataAsync(data);
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, "Polling request failed");
                        await response(this, data.ID, (Errors)ElbeVex.ModbusConnection.Errors.EXCEPTION_GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND, data);
                    }
                    if (result != null)
                    {
                        await response(this, data.ID, Errors.OK, data);
                    }
                    // File downloads are repeated every 300000 ms, five minutes; every other
                    // function code is polled every 500 ms.
                    if (data.FunctionCode == 5)
                    {
                        await Task.Delay(300000);

                    }
                    else
                    {
                        await Task.Delay(500);
                    }
                }
            });
        }
        else
        {
            // Fire and forget: the caller only gets the ID back, and a request that fails in the
            // device service is answered with an error.
            Task.Run(async () =>
            {
                /* Response when.. */



                ModbusData modbusData;
                try
                {
                    modbusData = await getModbusDataAsync(data);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Request failed");
                    await response(this, data.ID, (Errors)ElbeVex.ModbusConnection.Errors.EXCEPTION_GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND, data);
                    return;
                }
                /* ..there is something */
                if (modbusData != null)
                {
                    await response(this, data.ID, Errors.OK, modbusData);
                }
                else
                {
                    this.Log().Debug("Modbusdata NULL, response NOT invoked");
                }

            });
        }

        // The ID is returned at once, before any request completes, so the caller can later pass
        // it to clear.
        return data.ID;
    }

    /// <summary>
    /// Fills in the request object in place and returns it, or returns null when a forwarded PDU
    /// gets no reply.
    /// </summary>
    async Task<ModbusData> getModbusDataAsync(ModbusData modbusData)
    {
        List<UInt16> values = new List<ushort>();
        ConcurrentDictionary<int, int> requestData = new ConcurrentDictionary<int, int>();

        if (modbusData.FunctionCode == -1)
        {
            // Function code -1 forwards the raw PDU and stores the reply in its place; none of the
            // branches below match -1, so the updated object is returned at the end.
            var data = await _device.getDeviceService().GetPDUAsync(_device.ModbusAddress, modbusData.PDU);
            if (data != null)
            {
                modbusData.PDU = (byte[])data;
            }
            else return null;
        }


        if (modbusData.FunctionCode == 3)
        {
            // read holding registers
            requestData = _device.DataStore.HoldingRegisters;

            // Missing registers read as 0.
            for (int i = modbusData.StartAdress; i < modbusData.StartAdress + modbusData.Count; i++)
            {
                // For example, StartAdress 10 and Count 3 read keys 10, 11 and 12; each value is
                // cast to ushort, keeping only the low 16 bits, so 70000 becomes 4464.
                requestData.TryGetValue(i, out int value);
                values.Add((ushort)value);
            }
            modbusData.Values = values.ToArray();

        }
        else if (modbusData.FunctionCode == 4)
        {
            // read inputregisters
            requestData = _device.DataStore.InputRegisters;

            // Same read as for function code 3, but from the input registers.
            for (int i = modbusData.StartAdress; i < modbusData.StartAdress + modbusData.Count; i++)
            {
                requestData.TryGetValue(i, out int value);
                values.Add((ushort)value);
            }
            modbusData.Values = values.ToArray();
        }

        else if (modbusData.FunctionCode == 5)
        {
            // download file

            // read Statistikdata file
            if (modbusData.SubFunctionCode == 100)
            {
                // Subfunction 100 fetches the statistic data file; any subfunction other than 100
                // or 201 returns the object unchanged.
                byte[] statfile = new byte[0];
                statfile = await _device.getDeviceService().GetStatisticDataFile();

                modbusData.Data = statfile;
                return modbusData;
            }
            // Read protokolldata file
            else if (modbusData.SubFunctionCode == 201)
            {
                byte[] protofile = new byte[0];
                protofile = await _device.getDeviceService().GetProtocolFile();
                modbusData.Data = protofile;

                return modbusData;
            }
        }
        return modbusData;
    }


    /// <summary>
    /// Maps the request to a device-service Request: codes 1 to 4 read, codes above 4 write, and
    /// lower codes keep the default type; a non-zero ReadDeviceIdCode switches the function to
    /// device identification.
    /// </summary>
    async Task<Result?> getModbusRequestfromModbusDataAsync(ModbusData modbusData)
    {
        Request request = new Request();

        if (modbusData.FunctionCode >= 1 && modbusData.FunctionCode <= 4)
        {
            request.Type = Request.RequestType.Read;
        }
        else if (modbusData.FunctionCode > 4)
        {
            request.Type = Request.RequestType.Write;
        }
        request.UnitId = modbusData.Address;
        request.StartOrAddress = modbusData.StartAdress;
        request.CountOrValue = modbusData.Count;
        if (modbusData.ReadDeviceIdCode != 0)
        {
            request.Function = Request.FunctionType.Read_Device_Identification;
            request.DeviceIdCode = (ReadDeviceIdCode)modbusData.ReadDeviceIdCode;
            request.ObjectId = modbusData.ObjectId;
        }

        return await _device.getDeviceService().modbusRequestAsync(request);
    }


}
