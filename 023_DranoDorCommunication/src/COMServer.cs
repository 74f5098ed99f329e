using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using DranoDor.Exceptions;
using DranoDor.ModbusBase;
using DranoDor.ModbusBase.Extension;
using DranoDor.ModbusBase.Extension.Internal;
using DranoDor.ModbusBase.Ftp;
using DranoDor.ModbusBase.Universal;

namespace DranoDor.Communication
{
    /// <summary>
    /// The request queue of one device connection. Requests run one at a time on the master, in the
    /// background: the lowest priority number first, in the order added within a priority. Each
    /// result goes back on its request's ModbusResponse and on ResultsDataChanged. A request other than
    /// TryConnect/TryDisconnect fails with DeviceNotConnectedException while the master is not connected.
    /// Cancelling the token source ends the queue: requests still waiting and any added later fail with
    /// OperationCanceledException. Stop fails only the requests still waiting, so the queue serves the
    /// device again once it connects again.
    /// </summary>
    public class COMServer
    {
        public enum ConnectionTechnology { CableCommunication, IR }

        /// <summary>Bytes asked for or sent in one file transfer request.</summary>
        private const byte FileChunk = 200;

        private readonly ModbusMaster master;
        private readonly CancellationTokenSource cts;
        /// <summary>
        /// Ordered by priority, then by an insertion number that keeps equal priorities in the
        /// order added. Example: (1, 5) runs before (2, 0), and (1, 3) before (1, 5).
        /// </summary>
        private readonly PriorityQueue<Request, (int, long)> queue = new PriorityQueue<Request, (int, long)>();
        /// <summary>
        /// One Release per enqueued request, and one wait per dequeue attempt.
        /// </summary>
        private readonly SemaphoreSlim waiting = new SemaphoreSlim(0);
        private readonly Subject<Result> results = new Subject<Result>();
        /// <summary>
        /// Changed only under the queue's lock.
        /// </summary>
        private long added;

        public COMServer(ModbusMaster master, CancellationTokenSource cts)
        {
            this.master = master;
            // A linked source: the caller's cancellation ends this queue, and the caller's own
            // source is never cancelled from here.
            this.cts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
            // The loop starts at once and runs until the token is cancelled.
            Task.Run(RunAsync);
        }

        /// <summary>Every result, as it is answered.</summary>
        public IObservable<Result> ResultsDataChanged => results.AsObservable();

        /// <summary>Queues the request; false when the queue has ended, and the request has failed.</summary>
        public bool AddRequest(int priority, Request request)
        {
            // The check and the enqueue share a lock with the final FailWaiting in RunAsync, so no
            // request gets in after the queue has been drained.
            lock (queue)
            {
                if (!cts.IsCancellationRequested)
                {
                    queue.Enqueue(request, (priority, added++));
                    waiting.Release();
                    return true;
                }
            }
            // Answered outside the lock, on the caller's own thread.
            request.Answer(new Result(request) { Exception = new OperationCanceledException() });
            return false;
        }

        public void Stop()
        {
            lock (queue)
            {
                // The loop keeps running, so requests added after Stop are served.
                FailWaiting();
            }
        }

        private async Task RunAsync()
        {
            try
            {
                while (true)
                {
                    // Cancellation throws OperationCanceledException here, and that ends the loop.
                    await waiting.WaitAsync(cts.Token);
                    Request request;
                    lock (queue)
                    {
                        // A request that Stop failed leaves its signal behind.
                        if (!queue.TryDequeue(out request, out _))
                        {
                            continue;
                        }
                    }
                    // Failures come back inside the result, so one bad request does not stop the
                    // loop.
                    Result result = Execute(request);
                    // Subject calls observers on this loop's thread before the caller is answered,
                    // so a slow observer holds up the queue.
                    results.OnNext(result);
                    // The caller goes on off this loop, so it can wait for its next request.
                    _ = Task.Run(() => request.Answer(result));
                }
            }
            catch (OperationCanceledException)
            {
            }
            // Once cancelled, the requests still waiting fail under the lock AddRequest takes, so
            // none is left unanswered.
            lock (queue)
            {
                FailWaiting();
            }
        }

        /// <summary>Fails the requests still waiting; called under the queue's lock.</summary>
        private void FailWaiting()
        {
            while (queue.TryDequeue(out Request request, out _))
            {
                request.Answer(new Result(request) { Exception = new OperationCanceledException() });
            }
        }

        /// <summary>
        /// Builds the result for one request; every exception thrown inside ends up in
        /// result.Exception.
        /// </summary>
        private Result Execute(Request request)
        {
            var result = new Result(request);
            try
            {
                // These two run even while disconnected. Success means the master ended in the
                // state asked for, so a TryDisconnect succeeds when Connected is false afterwards.
                if (request.Type == Request.RequestType.TryConnect || request.Type == Request.RequestType.TryDisconnect)
                {
                    if (request.Type == Request.RequestType.TryConnect)
                    {
                        master.connect();
                    }
                    else
                    {
                        master.disconnect();
                    }
                    result.Success = master.Connected == (request.Type == Request.RequestType.TryConnect);
                    return result;
                }
                if (!master.Connected)
                {
                    throw new DeviceNotConnectedException();
                }
                Perform(request, result);
                // Perform leaves failures in master.Error, which is read only after the whole
                // request has run.
                result.Error = master.Error;
                result.Success = result.Error == Errors.OK;
                if (!result.Success)
                {
                    // A failure while still connected becomes a Modbus error carrying the
                    // request's register address and value; a lost connection reports not
                    // connected.
                    result.Exception = master.Connected
                        ? new ModbusException(master) { RegisterAddress = request.StartOrAddress, RegisterValue = request.CountOrValue }
                        : new DeviceNotConnectedException();
                }
            }
            catch (Exception e)
            {
                result.Exception = e;
            }
            return result;
        }

        /// <summary>Runs the request on the master; a failure is left in master.Error.</summary>
        private void Perform(Request request, Result result)
        {
            // Every command below goes to the request's unit id.
            byte unit = request.UnitId;
            switch (request.Type)
            {
                case Request.RequestType.ModbusRead:
                    ModbusData read = master.query(new ModbusData { Address = unit, FunctionCode = (int)request.Function, StartAdress = request.StartOrAddress,
                        Count = request.CountOrValue, ReadDeviceIdCode = (int)request.DeviceIdCode, ObjectId = request.ObjectId });
                    // Discrete inputs come back as coils; each becomes 1 or 0, so Data always
                    // holds ushorts.
                    ushort[] values = request.Function == Request.FunctionType.ReadDiscreteInputs ? read.Coils?.Select(on => (ushort)(on ? 1 : 0)).ToArray() : read.Values;
                    result.Data = values?.ToList();
                    // The first value read, or 0 when nothing came back.
                    result.Value = values?.FirstOrDefault() ?? 0;
                    result.DataDict = read.RDI;
                    break;
                case Request.RequestType.ReadDeviceIdentification:
                    result.DataDict = master.query(new ModbusData { Address = unit, FunctionCode = (int)ModbusCodes.EncapsulatedInterfaceTransport,
                        ReadDeviceIdCode = (int)request.DeviceIdCode, ObjectId = request.ObjectId }).RDI;
                    break;
                case Request.RequestType.ModbusWrite:
                    // Always uses write-multiple registers: with Values when given, else the
                    // single CountOrValue.
                    master.query(new ModbusData { Address = unit, FunctionCode = (int)ModbusCodes.WriteMultipleRegisters, StartAdress = request.StartOrAddress,
                        Values = request.Values ?? new[] { request.CountOrValue } });
                    break;
                case Request.RequestType.AddDevice:
                    // Without a Name the PIN unlock is used; with one, the network key together
                    // with that serial number.
                    result.Value = request.Name == null
                        ? master.zaAuthenticationUnlockWithPin(unit, request.CountOrValue)
                        : master.zaAuthenticationUnlockWithNetworkKeySerialNumber(unit, request.CountOrValue, request.Name);
                    break;
                case Request.RequestType.StartAutoAddressing:
                    // Cut to a byte, so only the low 8 bits count. Example: 261 starts at address
                    // 5.
                    result.Value = master.zaAutoadressingStart((byte)request.CountOrValue);
                    break;
                case Request.RequestType.ReadPDU:
                    // With a Name, ReadPDU reads the file matching that filter; without one, Data
                    // is sent as a raw PDU.
                    result.DataArray = request.Name == null ? master.writePDU(unit, request.Data) : ReadFile(request);
                    break;
                case Request.RequestType.Statistic:
                    WriteFile(request);
                    break;
                // Cases match in order, so this guarded case has to come before the plain
                // BootloaderCommand case below.
                case Request.RequestType.BootloaderCommand when request.Function == Request.FunctionType.BootloaderCommandReset:
                    result.Value = master.zaBootloaderCommand(unit, request.CountOrValue);
                    break;
                case Request.RequestType.BootloaderCommand:
                    // Any other bootloader command starts the file named by Name.
                    master.ftpStartData(unit, request.Name);
                    break;
                default:
                    throw new NotSupportedException("Cannot run a " + request.Type + " request");
            }
        }

        /// <summary>The first file whose name matches the request's filter, read in chunks.</summary>
        private byte[] ReadFile(Request request)
        {
            byte unit = request.UnitId;
            string name = master.ftpReadFileNamesFirstCall(unit, request.Name);
            // A transport error returns null with master.Error set, and Execute reports it from
            // there.
            if (master.Error != Errors.OK)
            {
                return null;
            }
            // An empty name means nothing matched; the FileNotFoundException ends up as the
            // result's Exception.
            if (string.IsNullOrEmpty(name))
            {
                throw new FileNotFoundException("No file on the device matches " + request.Name);
            }
            // An unparsable size leaves size at 0, and the file is then read until an empty chunk
            // comes back.
            int.TryParse(master.ftpReadFileSize(unit, name), out int size);
            byte handle = master.ftpOpenData(unit, ZA_USER_CODES_FTP_Mode.READ, 0, name);
            if (master.Error != Errors.OK)
            {
                return null;
            }
            var file = new List<byte>();
            // With a known size, reading stops once it is reached. Example: 450 bytes are read as
            // chunks of 200, 200 and 50.
            while (size == 0 || file.Count < size)
            {
                List<byte> chunk = master.ftpReadData(unit, handle, FileChunk);
                if (chunk == null || chunk.Count == 0)
                {
                    break;
                }
                file.AddRange(chunk);
                // Progress stays 0 while the size is unknown; otherwise it is bytes read over
                // size, capped at 1. Example: 400 of 450 gives about 0.89.
                request.Progress?.Invoke(name, size == 0 ? 0 : Math.Min(1, (double)file.Count / size));
            }
            // Closed even after a short read; Close keeps any earlier error.
            Close(unit, handle);
            return file.ToArray();
        }

        private void WriteFile(Request request)
        {
            byte unit = request.UnitId;
            byte handle = master.ftpOpenData(unit, ZA_USER_CODES_FTP_Mode.WRITE, 0, request.Name);
            if (master.Error != Errors.OK)
            {
                return;
            }
            // Stops at the first failed chunk, and master.Error carries that failure out.
            for (int sent = 0; sent < request.Data.Length && master.Error == Errors.OK; sent += FileChunk)
            {
                master.ftpWriteData(unit, handle, request.Data.Skip(sent).Take(FileChunk).ToArray());
                // Counts the chunk just sent and is capped at 1. Example: 450 bytes report about
                // 0.44, 0.89, then 1.
                request.Progress?.Invoke(request.Name, Math.Min(1, (double)(sent + FileChunk) / request.Data.Length));
            }
            Close(unit, handle);
        }

        /// <summary>Closes the file; an error before the close is the one kept.</summary>
        private void Close(byte unit, byte handle)
        {
            // Saved first because ftpCloseData may overwrite master.Error.
            Errors error = master.Error;
            master.ftpCloseData(unit, handle);
            // Only an earlier real error is put back; when there was none, the close's own error
            // stands.
            if (error != Errors.OK)
            {
                master.Error = error;
            }
        }
    }
}
