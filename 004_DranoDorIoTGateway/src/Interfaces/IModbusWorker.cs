using System;
using System.Threading.Tasks;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.IoT.Gateway.Interfaces
{
    /// <summary>
    /// Answer to one request; the gateway awaits its decoding of the reply.
    /// </summary>
    public delegate Task ModbusRespone(IModbusWorker sender, Guid id, Errors error, ModbusData response_data);

    public delegate void ModbusConnectionStateHandler(IModbusWorker sender, bool isConnected);

    /// <summary>
    /// The Modbus side of one port of the gateway: it runs the requests it is given and answers
    /// each through its callback. A polling request runs again and again until its sender clears it.
    /// </summary>
    public interface IModbusWorker
    {
        event ModbusConnectionStateHandler stateChanged;

        /// <summary>
        /// Queues the request; returns its id (data.ID).
        /// </summary>
        Guid execute(object sender, ModbusData data, ModbusRespone response);

        /// <summary>
        /// Stops every request of the sender.
        /// </summary>
        void clear(object sender);

        void clear(object sender, Guid id);
    }
}
