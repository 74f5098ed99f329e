using System;
using System.Collections.Generic;
using System.Threading;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase;
using NLog;

namespace DranoDor.Modbus.Worker
{
    /// <summary>
    /// Runs the queued items one after the other on its own thread, each with the one master it
    /// owns, so requests of several callers never mix on the connection. The extensions in
    /// DranoDor.Modbus.Worker.* queue the requests and hand each result to a callback.
    /// </summary>
    public class ModbusMasterWorker
    {
        private readonly ModbusMaster master;
        private readonly LinkedList<WorkerItem> items = new LinkedList<WorkerItem>();

        public ModbusMasterWorker(ModbusMaster master)
        {
            this.master = master;
            new Thread(Run) { IsBackground = true, Name = nameof(ModbusMasterWorker) }.Start();
        }

        public Logger Logger { get; } = LogManager.GetCurrentClassLogger();

        /// <summary>The error of the request that just ran; read it in the item's handler, right after the request.</summary>
        public Errors getError() => master.Error;

        public void setWorkerItem(WorkerItem item, WORKER_OPTIONS option)
        {
            lock (items)
            {
                if (option == WORKER_OPTIONS.PRIORITY)
                {
                    items.AddFirst(item);
                }
                else
                {
                    items.AddLast(item);
                }
                Monitor.Pulse(items);
            }
        }

        private void Run()
        {
            while (true)
            {
                WorkerItem item;
                lock (items)
                {
                    while (items.Count == 0)
                    {
                        Monitor.Wait(items);
                    }
                    item = items.First.Value;
                    items.RemoveFirst();
                }
                try
                {
                    item.execute(master);
                }
                catch (Exception e)
                {
                    // A failed item must not stop the items behind it.
                    Logger.Warn(e);
                }
            }
        }
    }
}
