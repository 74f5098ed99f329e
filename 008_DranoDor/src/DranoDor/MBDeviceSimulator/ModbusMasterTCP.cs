/*
 * Carries Modbus master traffic over TCP to a host and port fixed at construction. A connect
 * method opens the TcpClient and keeps its stream, which the send and receive overrides then use,
 * so a connect must succeed first. Disconnect closes both and drops the client so the next connect
 * builds a fresh one.
 */
using System;
using System.Net.Sockets;

using DranoDor.ModbusBase;

namespace DranoDor.MBDeviceSimulator
{
    public class ModbusMasterTCP : ModbusMaster
    {
        private string _remote_host;
        private int _port;
        private TcpClient tcpc;
        private NetworkStream ns;

        public ModbusMasterTCP(string remote_host, int port) : base()
        {
            connection_type = ElbeVex.ModbusConnection.ConnectionType.TCP_IP;

            _remote_host = remote_host;
            _port = port;
        }

        public override void connect()
        {
            if (tcpc == null)
            {                
                tcpc = new TcpClient();
            }

            tcpc.Connect(_remote_host, _port);

            if (tcpc.Connected)
            {
                ns = tcpc.GetStream();
                connected = true;
            }
        }

        public void connect(int timeout)
        {
            if (tcpc == null)
            {
                tcpc = new TcpClient();
            }

            var result = tcpc.BeginConnect(_remote_host, _port, null, null);

            // Waits at most timeout milliseconds; on expiry the client is closed and discarded so
            // a later connect starts fresh, then an exception names the port.
            var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(timeout));

            if (!success)
            {
                tcpc.Close();
                tcpc = null;
                throw new Exception("Failed to connect port:" + _port.ToString());
            }

            tcpc.EndConnect(result);
            ns = tcpc.GetStream();
            connected = true;
        }

        public override void disconnect()
        {
            ns.Close();
            tcpc.Close();
            tcpc = null;
            connected = false;
        }

        protected override void send(byte data)
        {
            // Sends every byte collected in send_buffer in one write.
            ns.Write(send_buffer.ToArray(), 0, send_buffer.Count);
        }

        protected override int receiveByte()
        {
            // Returns -1 when no byte is buffered yet instead of blocking, so callers must poll.
            if(ns.DataAvailable)
            {
                return ns.ReadByte();
            }

            return -1;
        }
    }
}
