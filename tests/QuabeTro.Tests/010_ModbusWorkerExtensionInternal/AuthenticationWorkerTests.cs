using System;
using System.Threading.Tasks;
using DranoDor.Modbus.Worker;
using DranoDor.Modbus.Worker.Extension.Internal;
using DranoDor.Modbus.Worker.Models;
using DranoDor.ModbusBase;
using FanFirmware;
using Xunit;

namespace QuabeTro.Tests.ModbusWorkerExtensionInternal
{
    public class AuthenticationWorkerTests
    {
        [Fact]
        public async Task TheDevicePinAuthenticatesAndAWrongPinIsRefused()
        {
            var worker = new ModbusMasterWorker(new FanDevice(new FanSettings { Pin = 1234 }).InProcessMaster());
            var wrong = new TaskCompletionSource<(Errors, ushort)>();
            var right = new TaskCompletionSource<(Errors, ushort)>();

            // A wrong PIN is not reported as an error. The request succeeds with value 0, while
            // the right PIN gives 1, so callers must check the value and not only the error.
            worker.zaAuthenticateDevice(this, 1, 1111, WORKER_OPTIONS.NORMAL, (s, id, error, value) => wrong.SetResult((error, value)));
            worker.zaAuthenticateDevice(this, 1, 1234, WORKER_OPTIONS.NORMAL, (s, id, error, value) => right.SetResult((error, value)));

            Assert.Equal((Errors.OK, (ushort)0), await wrong.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal((Errors.OK, (ushort)1), await right.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}
