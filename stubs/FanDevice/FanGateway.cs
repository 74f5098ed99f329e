// Stands in for a Modbus TCP gateway to a bus of fans (not rebuilt): it hands each frame to the fan at the
// frame's unit id, sends nothing back for a broadcast (unit 0, which every fan gets), and answers the
// exception 0x0B (target device failed to respond) for a unit no fan has. Auto-addressing (0x67 0x0040)
// readdresses the bus: after the start broadcast, each step to a unit gives that address to the next fan
// in bus order that has none yet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FanFirmware
{
    public sealed class FanGateway
    {
        private readonly List<(FanDevice Fan, Func<byte[], byte[]> Answer)> fans;
        private readonly Dictionary<byte, int> bus = new Dictionary<byte, int>();
        private Queue<int> unaddressed;
        private TcpListener listener;

        /// <summary>The fans on the bus, in bus order, each at its own unit id.</summary>
        public FanGateway(params FanDevice[] busFans)
        {
            fans = busFans.Select(fan => (fan, fan.FrameAnswer())).ToList();
            for (int i = 0; i < fans.Count; i++)
                bus[fans[i].Fan.Settings.UnitId] = i;
        }

        /// <summary>The bus address of each fan.</summary>
        public byte AddressOf(FanDevice fan) => bus.Single(entry => fans[entry.Value].Fan == fan).Key;

        /// <summary>Listens on address and port (0: a free one); returns the port.</summary>
        public int Start(string address, int port = 0)
        {
            listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop() => listener?.Stop();

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Talk(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>Answers one master's frames until it hangs up.</summary>
        private void Talk(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    var header = new byte[6];
                    while (Read(stream, header))
                    {
                        var rest = new byte[header[4] << 8 | header[5]];
                        if (!Read(stream, rest))
                            break;
                        byte[] reply = Answer(header.Concat(rest).ToArray());
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The master hung up.
            }
        }

        private static bool Read(NetworkStream stream, byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
                if ((count = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        private byte[] Answer(byte[] frame)
        {
            lock (bus)
            {
                byte unit = frame[6];
                bool addressing = frame.Length >= 12 && frame[7] == 0x67 && frame[8] == 0x00 && frame[9] == 0x40;
                if (unit == 0)
                {
                    if (addressing && frame[11] == 1)
                    {
                        unaddressed = new Queue<int>(Enumerable.Range(0, fans.Count));
                        bus.Clear();
                    }
                    else if (addressing && frame[11] == 3)
                        unaddressed = null;
                    for (int i = 0; i < fans.Count; i++)
                        Forward(frame, i);
                    return null;
                }
                if (addressing && unaddressed?.Count > 0)
                    bus[unit] = unaddressed.Dequeue();
                if (!bus.TryGetValue(unit, out int index))
                    return frame.Take(4).Concat(new byte[] { 0, 3, unit, (byte)(frame[7] | 0x80), 0x0B }).ToArray();
                byte[] reply = Forward(frame, index);
                if (reply != null)
                    reply[6] = unit;
                return reply;
            }
        }

        /// <summary>The frame as the fan gets it on its own unit id, and its reply.</summary>
        private byte[] Forward(byte[] frame, int index)
        {
            byte[] own = (byte[])frame.Clone();
            own[6] = fans[index].Fan.Settings.UnitId;
            return fans[index].Answer(own);
        }
    }
}
