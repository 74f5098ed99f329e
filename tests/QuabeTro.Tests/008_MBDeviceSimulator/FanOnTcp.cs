using System;
using System.IO.Ports;
using DranoDor.MBDeviceSimulator;

namespace QuabeTro.Tests.MBDeviceSimulator
{
    /// <summary>A simulated fan (unit id 1) behind ModbusSlaveTCP on 127.0.0.1 and a free port.</summary>
    public sealed class FanOnTcp : IDisposable
    {
        public DeviceFan Fan { get; } = new DeviceFan(1, 19200, Parity.Even, StopBits.One, 8);
        public ModbusSlaveTCP Slave { get; }

        public FanOnTcp()
        {
            Slave = new ModbusSlaveTCP(new[] { Fan.Store }, "127.0.0.1", 0);
            Slave.StartListen();
        }

        public void Dispose() => Slave.StopListen();
    }
}
