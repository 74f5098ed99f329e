using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace DranoDor.ModbusBase
{
    public class UDPData
    {
        MemoryStream ms;
        UdpClient client;
        IPEndPoint remote_ep;

        public UDPData(UdpClient udp_client, byte[] rx_data, IPEndPoint remote_endpoint)
        {
            client = udp_client;
            remote_ep = remote_endpoint;
            ms = new MemoryStream(rx_data);
        }

        public long length { get { return ms.Length; } }

        public int readByte() { return ms.ReadByte(); }

        public void writeResp(byte[] buffer, int offset, int size) 
        {
            byte[] sendData = new byte[size];
            System.Buffer.BlockCopy(buffer, offset, sendData, 0, size);
            client.Send(sendData, size, remote_ep);
        }

        public void close() { if(ms!= null) ms.Close(); }
    }
}
