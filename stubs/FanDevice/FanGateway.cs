// Stands in for a Modbus TCP gateway to a bus of fans (not rebuilt): it puts each frame on the bus, where every
// fan hears a broadcast (unit 0, no reply) and the fan at the frame's unit id answers (FanDevice.FrameAnswer). The
// fans hear a frame in bus order, so in auto-addressing (0x67 0x0040) each step goes to the first fan that has
// taken no address since the start broadcast. A frame that no fan answers gets the exception 0x0B (target device
// failed to respond).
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
        private readonly List<Func<byte[], byte[]>> fans;
        private TcpListener listener;

        /// <summary>The fans on the bus, in bus order.</summary>
        public FanGateway(params FanDevice[] busFans)
        {
            fans = busFans.Select(fan => fan.FrameAnswer()).ToList();
        }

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
            lock (fans)
            {
                foreach (var fan in fans)
                {
                    byte[] reply = fan(frame);
                    if (reply != null)
                        return reply;
                }
                byte unit = frame[6];
                return unit == 0 ? null : frame.Take(4).Concat(new byte[] { 0, 3, unit, (byte)(frame[7] | 0x80), 0x0B }).ToArray();
            }
        }
    }
}
