/*
 * Wraps a set of device operations on the master as work items for a ModbusMasterWorker. Each
 * extension method builds a WorkerItem tied to the caller and gives it a handler. The handler runs
 * the matching master call, reads the worker's error right after it, and hands the result and
 * error to the caller's delegate on a thread-pool task. The item is passed to the worker with the
 * chosen option. Its ID is returned so the caller can match each callback to its request.
 */
using System;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase.Extension;
using System.Threading.Tasks;
namespace DranoDor.Modbus.Worker.Extension
{
    /// <summary>
    /// Callback delegates: each receives the worker, the ID of the item that produced it, the error
    /// read after the call, and the call's result where it has one.
    /// </summary>
    public delegate void ZAAutoadressingStartResponse(ModbusMasterWorker sender, Guid id, ModbusBase.Errors error, UInt16 response);
    public delegate void ZATestcontrolResponse(ModbusMasterWorker sender, Guid id, ModbusBase.Errors error, UInt16[] response);
    public delegate void ZAAuthenticationUnlockWithNetworkKeySerialNumberResponse(ModbusMasterWorker sender, Guid id, ModbusBase.Errors error, UInt16 response);
    public delegate void ZAAuthenticationReadDeviceIdentificationResponse(ModbusMasterWorker sender, Guid id, ModbusBase.Errors error, ModbusBase.Extension.AuthenticationRdiInfo response);
    public delegate void ZAAuthenticationLockDeviceResponse(ModbusMasterWorker sender, Guid id, ModbusBase.Errors error);
    public static class ModbusMasterWorkerExtension
    {
        public static Guid zaAutoadressingStart(this ModbusMasterWorker worker, object caller, WORKER_OPTIONS option, ZAAutoadressingStartResponse response)
        {
            // The caller object goes into the item; the item's ID is what this method returns and
            // what the callback receives.
            WorkerItem item = new WorkerItem(caller);
            // The handler is given the master to run against; the master call and the error read
            // happen together inside it, so the error belongs to this call.
            item.setExecuteHandler((master) =>
            {
                UInt16 results = master.zaAutoadressingStart();
                // Read before the task starts, so a later work item cannot change the error value
                // this callback sees.
                var error = worker.getError();
                // The callback runs on a thread-pool task, so the handler returns without waiting
                // for caller code; callbacks of successive items may overlap or arrive in a
                // different order than the items ran.
                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, error, results);
                    }
                    catch (Exception se)
                    {
                        // Any exception from the callback is logged as a warning and not rethrown,
                        // including the NullReferenceException raised when response is null.
                        worker.Logger.Warn(se);
                    }
                });
                return;
            });
            // Hands the item to the worker, passing option through unchanged; this method returns
            // the ID without waiting for the callback.
            worker.setWorkerItem(item, option);
            return item.ID;
        }
        /// <summary>
        /// Same flow as the overload above, except that startAdd is passed to the master call.
        /// </summary>
        public static Guid zaAutoadressingStart(this ModbusMasterWorker worker, object caller, byte startAdd, WORKER_OPTIONS option, ZAAutoadressingStartResponse response)
        {
            WorkerItem item = new WorkerItem(caller);
            item.setExecuteHandler((master) =>
            {
                UInt16 results = master.zaAutoadressingStart(startAdd);
                var error = worker.getError();
                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, error, results);
                    }
                    catch (Exception se)
                    {
                        worker.Logger.Warn(se);
                    }
                });
                return;
            });
            worker.setWorkerItem(item, option);
            return item.ID;
        }
        /// <summary>
        /// The closure holds a reference to data, not a copy, so changes the caller makes to the
        /// array before the handler runs are seen by the master call.
        /// </summary>
        public static Guid zaTestcontrol(this ModbusMasterWorker worker, object caller, UInt16[] data, WORKER_OPTIONS option, ZATestcontrolResponse response)
        {
            WorkerItem item = new WorkerItem(caller);
            item.setExecuteHandler((master) =>
            {
                UInt16[] results = master.zaTestcontrol(data);
                var error = worker.getError();
                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, error, results);
                    }
                    catch (Exception se)
                    {
                        worker.Logger.Warn(se);
                    }
                });
                return;
            });
            worker.setWorkerItem(item, option);
            return item.ID;
        }
        /// <summary>
        /// unit_id, networkkey and serialNumber reach the master call unchanged; the callback gets
        /// the master's UInt16 result.
        /// </summary>
        public static Guid zaAuthenticationUnlockWithNetworkKeySerialNumber(this ModbusMasterWorker worker, object caller, Byte unit_id, UInt16 networkkey, String serialNumber, WORKER_OPTIONS option, ZAAuthenticationUnlockWithNetworkKeySerialNumberResponse response)
        {
            WorkerItem item = new WorkerItem(caller);
            item.setExecuteHandler((master) =>
            {
                UInt16 results = master.zaAuthenticationUnlockWithNetworkKeySerialNumber(unit_id, networkkey, serialNumber);
                var error = worker.getError();
                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, error, results);
                    }
                    catch (Exception se)
                    {
                        worker.Logger.Warn(se);
                    }
                });
                return;
            });
            worker.setWorkerItem(item, option);
            return item.ID;
        }
        /// <summary>
        /// The callback receives the AuthenticationRdiInfo returned by the master as it is.
        /// </summary>
        public static Guid zaAuthenticationReadDeviceIdentification(this ModbusMasterWorker worker, object caller, Byte unit_id, WORKER_OPTIONS option, ZAAuthenticationReadDeviceIdentificationResponse response)
        {
            WorkerItem item = new WorkerItem(caller);
            item.setExecuteHandler((master) =>
            {
                ModbusBase.Extension.AuthenticationRdiInfo results = master.zaAuthenticationReadDeviceIdentification(unit_id);
                var error = worker.getError();
                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, error, results);
                    }
                    catch (Exception se)
                    {
                        worker.Logger.Warn(se);
                    }
                });
                return;
            });
            worker.setWorkerItem(item, option);
            return item.ID;
        }
        /// <summary>
        /// This master call returns no value, so the callback gets only the item ID and the error
        /// read after it.
        /// </summary>
        public static Guid zaAuthenticationLockDevice(this ModbusMasterWorker worker, object caller, Byte unit_id, WORKER_OPTIONS option, ZAAuthenticationLockDeviceResponse response)
        {
            WorkerItem item = new WorkerItem(caller);
            item.setExecuteHandler((master) =>
            {
                master.zaAuthenticationLockDevice(unit_id);
                var error = worker.getError();
                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, error);
                    }
                    catch (Exception se)
                    {
                        worker.Logger.Warn(se);
                    }
                });
                return;
            });
            worker.setWorkerItem(item, option);
            return item.ID;
        }
    }
}
