/*
 * Wraps one received UDP datagram: its bytes are read one at a time from an in-memory stream, and
 * replies go back through the same client to the sender's endpoint.
 */
using System;

namespace DranoDor.ModBusBase.ElbeVex.ModbusConnection
{
    using System.Net;
    using System.IO;
    using System.Net.Sockets;


    public class UDPData
    {

        MemoryStream ms;
        UdpClient client;
        IPEndPoint remote_ep;

        public UDPData(UdpClient udp_client, byte[] rx_data, IPEndPoint remote_endpoint)
        {
            this.client = udp_client;
            this.remote_ep = remote_endpoint;
            ms = new MemoryStream(rx_data);
        }

        public long Length
        {
            get
            {
                return ms.Length;
            }
        }

        public int ReadByte()
        {
            // Returns -1 once every datagram byte has been read.
            return ms.ReadByte();
        }

        public void WriteResp(byte[] buffer, int offset, int size)
        {
            byte[] temp = new byte[size];

            // The slice is copied out because the Send overload used here always starts at index
            // zero of its buffer.
            Buffer.BlockCopy(buffer, offset, temp, 0, size);
            client.Send(temp, size, remote_ep);
        }

        public void Close()
        {
            if (ms != null)
                ms.Close();
        }
    }

}
