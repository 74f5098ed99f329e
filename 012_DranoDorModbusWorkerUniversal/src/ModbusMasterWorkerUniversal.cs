using System;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Universal;
using DranoDor.Modbus.Worker;
using System.Threading.Tasks;

namespace DranoDor.Modbus.Worker.Universal
{
    public static class ModbusMasterWorkerUniversal
    {
        /// <summary>
        /// Add query to worker
        /// </summary>
        /// <param name="worker">instance of worker class</param>         
        /// <param name="caller">object calling this method</param>
        /// <param name="data">query data</param>
        /// <param name="option">worker options</param>
        /// <param name="response">callback event to response receive</param>
        /// <returns>id of query</returns>
        public static Guid query(this ModbusMasterWorker worker, Object caller, ModbusData data, WORKER_OPTIONS option, QueryResponse response)
        {
            // try create work item
            WorkerItem item = new WorkerItem(caller);
            item.setExecuteHandler((ModbusMaster master) =>
            {
                // The query result replaces the captured data, so the callback receives the reply
                // rather than the request that was sent.
                data = ModbusMasterUniversal.query(master, data);
                // The error is read right after the query and captured, so later worker activity
                // cannot change what the callback reports.
                Errors err = worker.getError();
                // The callback runs on a separate task, so a slow or blocking handler never holds
                // up the worker that executes the next queued query.
                Task.Run(() =>
                {
                    // Exceptions from the callback are logged as warnings and not rethrown.
                    try
                    {
                        // on response
                        response(worker, item.ID, err, data);
                    }
                    catch (Exception exp) { worker.Logger.Warn(exp); };
                });               
            });

            // add item to worker
            worker.setWorkerItem(item, option);

            // return query id
            return item.ID;
        }
    }
    
    public delegate void QueryResponse(ModbusMasterWorker sender, Guid id, Errors error, ModbusData response);
}
