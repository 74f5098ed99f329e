/*
 * Queues device operations on a ModbusMasterWorker as WorkerItems and reports each outcome through
 * a typed callback. Every extension method follows one pattern. It builds a WorkerItem for the
 * caller and attaches a handler that invokes the same-named operation on the master object it is
 * given. The handler reads the worker's error state right after that call, then runs the response
 * delegate on a Task.Run thread, logging any exception as a warning. The item goes to
 * setWorkerItem with the chosen WORKER_OPTIONS, and its ID is returned so the caller can match the
 * later callback, which carries the same ID, to its request.
 */
using System;
using System.Threading.Tasks;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Extension.Internal;
using DranoDor.Modbus.Worker.Models;

namespace DranoDor.Modbus.Worker.Extension.Internal
{
    /// <summary>
    /// Each response delegate receives the worker that scheduled the item, the ID its scheduling
    /// method returned, the Errors value read after the device call, and, where the call yields
    /// one, its UInt16 or bool result.
    /// </summary>
    public delegate void ZAAuthenticateDeviceResponse(ModbusMasterWorker sender, Guid id, Errors error, UInt16 response);
    public delegate void ZASaveParameterSetIdAndIndexResponse(ModbusMasterWorker sender, Guid id, Errors error);

    /// <summary>
    /// Each bootloader delegate gets its value straight from the matching master call, so a bool
    /// result and the Errors argument arrive independently and neither is derived from the other.
    /// </summary>
    public delegate void ZABootloaderCommandResponse(ModbusMasterWorker sender, Guid id, Errors error, UInt16 response);
    public delegate void ZAInitBootloaderFileResponse(ModbusMasterWorker sender, Guid id, Errors error, bool response);
    public delegate void ZAWriteBootloaderFileResponse(ModbusMasterWorker sender, Guid id, Errors error, bool response);
    public delegate void ZAWriteBootloaderFileFinishTransferResponse(ModbusMasterWorker sender, Guid id, Errors error, bool response);
    public delegate void ZAWriteBootloaderFileFinishCRCResponse(ModbusMasterWorker sender, Guid id, Errors error, bool response);
    public delegate void ZAAuthenticationUnlockWithPinResponse(ModbusMasterWorker sender, Guid id, Errors error, UInt16 response);
    public delegate void ZAAuthenticationUnlockWithMasterPinResponse(ModbusMasterWorker sender, Guid id, Errors error, UInt16 response);

    /// <summary>
    /// Each method is an extension on ModbusMasterWorker, called as worker.zaXxx(...), and differs
    /// from the others only in the master call it wraps and the delegate shape it reports with.
    /// </summary>
    public static class ModbusMasterWorkerInternal
    {
        /// <summary>
        /// unit_id and pin are captured by the handler closure and read when the worker invokes
        /// that handler.
        /// </summary>
        public static Guid zaAuthenticateDevice(this ModbusMasterWorker worker, Object caller, byte unit_id, UInt16 pin, WORKER_OPTIONS option, ZAAuthenticateDeviceResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // getError is read right after the call and before Task.Run, so the callback gets
                // the error state current when this device call returned, not whatever the worker
                // holds when the callback thread starts.
                UInt16 value = master.zaAuthenticateDevice(unit_id,pin);
                Errors error = worker.getError();                
                // Running the callback on a separate task lets the handler return without waiting
                // on user code; item.ID here is the same value this method returns.
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        // A throwing callback is logged and swallowed so it cannot escape the
                        // task; the device operation is not retried or reported a second time.
                        worker.Logger.Warn(e);
                    }
                });
            });

            // The option is passed through unchanged; how it orders or prioritises the item is
            // decided by setWorkerItem.
            worker.setWorkerItem(item, option);

            // The callback runs on another thread and may be invoked before the caller has stored
            // this returned ID.
            return item.ID;
        }
        public static Guid zaSaveParameterSetIdAndIndex(this ModbusMasterWorker worker, Object caller, byte unit_id, UInt16 parameterSetId, UInt16 parameterSetIndex, WORKER_OPTIONS option, ZASaveParameterSetIdAndIndexResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // No return value is taken from this call, so the callback learns the outcome only
                // from the Errors value read on the next line.
                master.zaSaveParameterSetIdAndIndex(unit_id, parameterSetId, parameterSetIndex);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }

        /// <summary>
        /// The command is forwarded to the master and its UInt16 result is passed back unchanged to
        /// ZABootloaderCommandResponse.
        /// </summary>
        public static Guid zaBootloaderCommand(this ModbusMasterWorker worker, Object caller, byte unit_id, UInt16 command, WORKER_OPTIONS option, ZABootloaderCommandResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                UInt16 value = master.zaBootloaderCommand(unit_id, command);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }
        /// <summary>
        /// blockSize is forwarded as given; this method does no range check, so any UInt16, zero
        /// included, reaches the master call.
        /// </summary>
        public static Guid zaInitBootloaderFile(this ModbusMasterWorker worker, Object caller, byte unit_id, UInt16 blockSize, WORKER_OPTIONS option, ZAInitBootloaderFileResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The callback receives this bool and the error exactly as the master call and
                // getError leave them.
                bool value = master.zaInitBootloaderFile(unit_id, blockSize);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }
        /// <summary>
        /// data is captured by reference in the closure, not copied here, so changes made to the
        /// array before the handler runs are seen by the write; a null array is passed on as is.
        /// </summary>
        public static Guid zaWriteBootloaderFile(this ModbusMasterWorker worker, Object caller, byte unit_id, byte[] data, WORKER_OPTIONS option, ZAWriteBootloaderFileResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                bool value = master.zaWriteBootloaderFile(unit_id, data);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }
        /// <summary>
        /// Both the data and blockSize are forwarded together to the master's finish-transfer call,
        /// with no check on either here.
        /// </summary>
        public static Guid zaWriteBootloaderFileFinishTransfer(this ModbusMasterWorker worker, Object caller, byte unit_id, byte[] data, UInt16 blockSize, WORKER_OPTIONS option, ZAWriteBootloaderFileFinishTransferResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                bool value = master.zaWriteBootloaderFileFinishTransfer(unit_id, data, blockSize);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }
        /// <summary>
        /// The data array goes unchanged to the CRC step; like the other file writes, this method
        /// checks neither its length nor null.
        /// </summary>
        public static Guid zaWriteBootloaderFileFinishCRC(this ModbusMasterWorker worker, Object caller, byte unit_id, byte[] data, WORKER_OPTIONS option, ZAWriteBootloaderFileFinishCRCResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                bool value = master.zaWriteBootloaderFileFinishCRC(unit_id, data);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }
        /// <summary>
        /// The flow matches zaAuthenticateDevice; only the wrapped master call differs, and the
        /// UInt16 it returns is handed to the callback unmodified.
        /// </summary>
        public static Guid zaAuthenticationUnlockWithPin(this ModbusMasterWorker worker, Object caller, byte unit_id, UInt16 pin, WORKER_OPTIONS option, ZAAuthenticationUnlockWithPinResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                UInt16 value = master.zaAuthenticationUnlockWithPin(unit_id, pin);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            worker.setWorkerItem(item, option);

            return item.ID;
        }
        /// <summary>
        /// This variant takes the same pin type and reports the same argument shape as
        /// zaAuthenticationUnlockWithPin, differing only in the wrapped call and delegate type.
        /// </summary>
        public static Guid zaAuthenticationUnlockWithMasterPin(this ModbusMasterWorker worker, Object caller, byte unit_id, UInt16 pin, WORKER_OPTIONS option, ZAAuthenticationUnlockWithMasterPinResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                UInt16 value = master.zaAuthenticationUnlockWithMasterPin(unit_id, pin);
                Errors error = worker.getError();
                Task.Run(() => {
                    try
                    {
                        response(worker, item.ID, error, value);
                    }
                    catch (Exception e)
                    {
                        worker.Logger.Warn(e);
                    }
                });
            });

            // In every method here the item is queued last, after its handler is set, so
            // setWorkerItem never receives an item without one.
            worker.setWorkerItem(item, option);

            return item.ID;
        }
    }
}
