using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DranoDor.IoT.Gateway.Interfaces;
using DranoDor.Modbus.Worker;
using DranoDor.Modbus.Worker.Models;
using DranoDor.Modbus.Worker.Universal;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;

namespace QuabeTro.Tests.IoTGateway
{
    /// <summary>
    /// The test's IModbusWorker, since the app's ModbusWorkerImpl does not compile yet: each request
    /// runs on a ModbusMasterWorker through its universal query; a polling request runs again 100 ms
    /// after each answer until its sender clears it.
    /// </summary>
    internal sealed class WorkerAdapter : IModbusWorker
    {
        private readonly ModbusMasterWorker _worker;
        private readonly List<(object Sender, CancellationTokenSource Stop)> _requests = new();

        public WorkerAdapter(ModbusMaster master)
        {
            _worker = new ModbusMasterWorker(master);
        }

        public event ModbusConnectionStateHandler stateChanged;

        public Guid execute(object sender, ModbusData data, ModbusRespone response)
        {
            var stop = new CancellationTokenSource();
            lock (_requests)
            {
                _requests.Add((sender, stop));
            }
            void run() => _worker.query(sender, data, WORKER_OPTIONS.NORMAL, async (worker, id, error, reply) =>
            {
                await response(this, data.ID, error, reply);
                if (data.Polling)
                {
                    await Task.Delay(100);
                    if (!stop.IsCancellationRequested)
                    {
                        run();
                    }
                }
            });
            run();
            return data.ID;
        }

        public void clear(object sender)
        {
            lock (_requests)
            {
                _requests.Where(r => r.Sender == sender).ToList().ForEach(r => r.Stop.Cancel());
            }
        }

        public void clear(object sender, Guid id)
        {
            clear(sender);
        }
    }
}
