using System;
using DranoDor.ModbusBase;

namespace DranoDor.Modbus.Worker.Models
{
    /// <summary>Where setWorkerItem puts an item in the queue.</summary>
    public enum WORKER_OPTIONS
    {
        /// <summary>Behind the items already queued.</summary>
        NORMAL,
        /// <summary>Ahead of the items already queued, e.g. a user's request before polling.</summary>
        PRIORITY
    }

    /// <summary>One queued job: who queued it, its id, and what it does with the worker's master.</summary>
    public class WorkerItem
    {
        private Action<ModbusMaster> executeHandler;

        public WorkerItem(object caller)
        {
            Caller = caller;
        }

        /// <summary>Fixed at construction, so the caller knows it before the job runs.</summary>
        public Guid ID { get; } = Guid.NewGuid();

        public object Caller { get; }

        public void setExecuteHandler(Action<ModbusMaster> handler)
        {
            executeHandler = handler;
        }

        internal void execute(ModbusMaster master)
        {
            executeHandler?.Invoke(master);
        }
    }
}
