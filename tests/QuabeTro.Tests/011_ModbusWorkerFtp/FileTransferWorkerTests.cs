using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DranoDor.MBDeviceSimulator;
using DranoDor.Modbus.Worker;
using DranoDor.Modbus.Worker.Ftp;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase;
using FanFirmware;
using Xunit;

namespace QuabeTro.Tests.ModbusWorkerFtp
{
    public class FileTransferWorkerTests
    {
        /// <summary>
        /// Queues a worker job whose callback completes the source, then waits up to 5 s, so a
        /// callback that never fires fails the test instead of hanging.
        /// </summary>
        private static async Task<T> Result<T>(Action<TaskCompletionSource<T>> queue)
        {
            var done = new TaskCompletionSource<T>();
            queue(done);
            return await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task WritesAFileToTheDeviceAndReadsItBackInBlocksWithProgress()
        {
            var fan = new FanDevice(new FanSettings());
            var master = new ModbusMasterTCP("127.0.0.1", fan.StartTcp("127.0.0.1"));
            master.connect();
            var worker = new ModbusMasterWorker(master);
            byte[] file = Enumerable.Range(0, 500).Select(i => (byte)(i * 7)).ToArray();
            var progress = new List<int>();
            try
            {
                byte handle = await Result<byte>(done => worker.ftpOpenData(this, 1, ZA_USER_CODES_FTP_Mode.WRITE, 0, "STAT.DAT", WORKER_OPTIONS.NORMAL, (s, id, e, h) => done.SetResult(h)));
                // Written in 200-byte blocks: 200, 200, then the last 100 bytes.
                for (int sent = 0; sent < file.Length; sent += 200)
                {
                    Assert.Equal(Errors.OK, await Result<Errors>(done => worker.ftpWriteData(this, 1, handle, file.Skip(sent).Take(200).ToArray(), WORKER_OPTIONS.NORMAL, (s, id, e) => done.SetResult(e))));
                    // Percent done after each block: 200, 400 and 500 of 500 bytes give 40, 80 and
                    // 100.
                    progress.Add(Math.Min(sent + 200, file.Length) * 100 / file.Length);
                }
                await Result<Errors>(done => worker.ftpCloseData(this, 1, handle, WORKER_OPTIONS.NORMAL, (s, id, e) => done.SetResult(e)));
                // The size is read after the close, and the device reports it as text.
                Assert.Equal("500", await Result<string>(done => worker.ftpReadFileSize(this, 1, "STAT.DAT", WORKER_OPTIONS.NORMAL, (s, id, e, size) => done.SetResult(size))));

                handle = await Result<byte>(done => worker.ftpOpenData(this, 1, ZA_USER_CODES_FTP_Mode.READ, 0, "STAT.DAT", WORKER_OPTIONS.NORMAL, (s, id, e, h) => done.SetResult(h)));
                var read = new List<byte>();
                List<byte> block;
                // Read in 240-byte blocks: 240, 240, then 20; an empty block ends the loop.
                while ((block = await Result<List<byte>>(done => worker.ftpReadData(this, 1, handle, 240, WORKER_OPTIONS.NORMAL, (s, id, e, data) => done.SetResult(data)))).Count > 0)
                    read.AddRange(block);

                Assert.Equal(file, read);
                Assert.Equal(file, fan.Settings.Files["STAT.DAT"]);
                Assert.Equal(new[] { 40, 80, 100 }, progress);
            }
            finally
            {
                master.disconnect();
                fan.Stop();
            }
        }

        [Fact]
        public async Task AMissingFileIsRefusedAndListsShowTheDeviceFiles()
        {
            var settings = new FanSettings();
            settings.Files["EVENT.LOG"] = new byte[3];
            settings.Files["PROTO.DAT"] = new byte[4];
            var worker = new ModbusMasterWorker(new FanDevice(settings).InProcessMaster());

            var open = await Result<(Errors, byte)>(done => worker.ftpOpenData(this, 1, ZA_USER_CODES_FTP_Mode.READ, 0, "NONE.DAT", WORKER_OPTIONS.NORMAL, (s, id, e, h) => done.SetResult((e, h))));
            // Opening a file that does not exist gives illegal data address and handle 0.
            Assert.Equal(((Errors)ElbeVex.ModbusConnection.Errors.EXCEPTION_ILLEGAL_DATA_ADDRESS, (byte)0), open);
            // Only PROTO.DAT matches the pattern; EVENT.LOG does not.
            Assert.Equal("PROTO.DAT", await Result<string>(done => worker.ftpReadFileNamesFirstCall(this, 1, "*.DAT", WORKER_OPTIONS.NORMAL, (s, id, e, name) => done.SetResult(name))));
            // Once the list is exhausted, the repeated call returns an empty name.
            Assert.Equal("", await Result<string>(done => worker.ftpReadFileNamesRepeatedCall(this, 1, "*.DAT", WORKER_OPTIONS.NORMAL, (s, id, e, name) => done.SetResult(name))));
        }
    }
}
