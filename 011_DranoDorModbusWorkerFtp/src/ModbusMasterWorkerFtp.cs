using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Ftp;

namespace DranoDor.Modbus.Worker.Ftp
{
    /// <summary>
    /// ModbusMasterWorker extensions for ftp operations
    /// </summary>
    public static class ModbusMasterWorkerFtp
    {
        /// <summary>
        /// ftp close read/write data function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="fileHandle">file handle</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpCloseData(this ModbusMasterWorker worker, Object caller, byte unit_id, byte fileHandle, WORKER_OPTIONS option, FtpCloseDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            // The handler only captures the arguments here; nothing touches the device until the
            // worker dequeues the item and runs it on its own thread with its master.
            item.setExecuteHandler((master) =>
            {
                // The call returns nothing, so the only outcome reported is the worker error read
                // below.
                ModbusMasterFtp.ftpCloseData(master, unit_id, fileHandle);
                // The error is read straight after the call and still inside the execute handler,
                // so it belongs to this job; reading it later from the callback task could pick up
                // the error of whatever job the worker runs next.
                Errors err = worker.getError();

                // The response runs on a pool thread so a slow or blocking callback never holds up
                // the communication thread and the jobs queued behind it. Callbacks of different
                // jobs can therefore run concurrently and in any order; match them by the returned
                // id.
                Task.Run(() => 
                {
                    try
                    {
                        response(worker, item.ID, err);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            // The item is queued only after its handler is set, so the worker never picks up an
            // item without an execute step. The id is returned now, before the job runs, so the
            // caller can hold it before the response arrives.
            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp delete data function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="dataName">data name</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpDeleteData(this ModbusMasterWorker worker, Object caller, byte unit_id, string dataName, WORKER_OPTIONS option, FtpDeleteDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The delete is sent only when the job runs; if a file handle for this name is
                // still open from an earlier open job, closing it first depends on queuing the
                // close job before this one.
                ModbusMasterFtp.ftpDeleteData(master, unit_id, dataName);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp open data function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="mode">read/write mode</param>
        /// <param name="driveId">driveId</param>
        /// <param name="dataName">data name</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpOpenData(this ModbusMasterWorker worker, Object caller, byte unit_id, ZA_USER_CODES_FTP_Mode mode, byte driveId, string dataName, WORKER_OPTIONS option, FtpOpenDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The returned byte is passed to the response even when err reports a failure, so
                // the callback has to check err before using it as a handle for later read, write
                // or close jobs.
                byte val = ModbusMasterFtp.ftpOpenData(master, unit_id, mode, driveId, dataName);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err, val);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp read data function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="fileHandle">file handle</param>
        /// <param name="maxByteCount">max byte count</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpReadData(this ModbusMasterWorker worker, Object caller, byte unit_id, byte fileHandle, byte maxByteCount, WORKER_OPTIONS option, FtpReadDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The list is handed to the callback as returned, also on error, so the callback
                // checks err before using it. maxByteCount is a byte, so one job asks for at most
                // 255 bytes; larger files need repeated read jobs.
                List<byte> val = ModbusMasterFtp.ftpReadData(master, unit_id, fileHandle, maxByteCount);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err, val);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp read file names first call function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="filter">file filters</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpReadFileNamesFirstCall(this ModbusMasterWorker worker, Object caller, byte unit_id, string filter, WORKER_OPTIONS option, FtpReadFileNamesFirstCallResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // This starts a listing with the given filter. Further names come from
                // ftpReadFileNamesRepeatedCall jobs, which reach the device in queue order, so the
                // first-call job has to be queued before them.
                string val = ModbusMasterFtp.ftpReadFileNamesFirstCall(master, unit_id, filter);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err, val);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp read file names repeated call function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="filter">file filters</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpReadFileNamesRepeatedCall(this ModbusMasterWorker worker, Object caller, byte unit_id, string filter, WORKER_OPTIONS option, FtpReadFileNamesRepeatedCallResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The returned string goes to the callback unchanged, together with err, and is
                // only meaningful when err reports no failure.
                string val = ModbusMasterFtp.ftpReadFileNamesRepeatedCall(master, unit_id, filter);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err, val);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp read file size function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="name">file name</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpReadFileSize(this ModbusMasterWorker worker, Object caller, byte unit_id, string name, WORKER_OPTIONS option, FtpReadFileSizeResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The size comes back as the string returned by the call, not as a number; the
                // callback parses it if needed and checks err first.
                string val = ModbusMasterFtp.ftpReadFileSize(master, unit_id, name);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err, val);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp read last modified time function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="name">file name</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param> 
        /// <returns>job guid</returns>
        public static Guid ftpReadLastModifiedTime(this ModbusMasterWorker worker, Object caller, byte unit_id, string name, WORKER_OPTIONS option, FtpReadLastModifiedTimeResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The time is passed on as the string returned by the call, with no conversion to
                // a DateTime here.
                string val = ModbusMasterFtp.ftpReadLastModifiedTime(master, unit_id, name);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err, val);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp rename data function synchronised in the master thread
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="dataNameOld">data name</param>
        /// <param name="dataNameNew">data name</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpRenameData(this ModbusMasterWorker worker, Object caller, byte unit_id, string dataNameOld, string dataNameNew, WORKER_OPTIONS option, FtpRenameDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // Both names are passed unchanged to the call; no check is made here that they
                // differ or are non-empty.
                ModbusMasterFtp.ftpRenameData(master, unit_id, dataNameOld, dataNameNew);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp start data function synchronised in the master thread 
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="dataName">data name</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpStartData(this ModbusMasterWorker worker, Object caller, byte unit_id, string dataName, WORKER_OPTIONS option, FtpStartDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // Like the other jobs without a result value, only err tells the callback whether
                // the start succeeded.
                ModbusMasterFtp.ftpStartData(master, unit_id, dataName);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }

        /// <summary>
        /// ftp write data function synchronised in the master thread 
        /// </summary>
        /// <param name="worker">extension</param>
        /// <param name="caller">calling object</param>
        /// <param name="unit_id">unit id</param>
        /// <param name="fileHandle">file handle</param>
        /// <param name="data">data</param>
        /// <param name="option">worker option</param>
        /// <param name="response">response delegate</param>
        /// <returns>job guid</returns>
        public static Guid ftpWriteData(this ModbusMasterWorker worker, Object caller, byte unit_id, byte fileHandle, byte[] data, WORKER_OPTIONS option, FtpWriteDataResponse response)
        {
            WorkerItem item = new WorkerItem(caller);

            item.setExecuteHandler((master) =>
            {
                // The data array is captured by reference and only sent when the job runs, so
                // changing its contents after queuing changes what is written.
                ModbusMasterFtp.ftpWriteData(master, unit_id, fileHandle, data);
                Errors err = worker.getError();

                Task.Run(() =>
                {
                    try
                    {
                        response(worker, item.ID, err);
                    }
                    catch (Exception ex)
                    {
                        worker.Logger.Warn(ex);
                    }
                });
            });

            worker.setWorkerItem(item, option);
            return item.ID;
        }
    }
}
