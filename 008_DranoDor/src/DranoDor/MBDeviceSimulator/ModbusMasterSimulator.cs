/*
 * A Modbus master that talks to an in-process MBslave instead of a network connection. Send hands
 * the base class's outgoing frame to the slave's IncomingMessagePolling and then arms reception.
 * ReceiveByte replays the slave's SimulatedSendBuffer one byte at a time, returning -1 at the end
 * and resetting for the next exchange. Connect and Disconnect only flip the connected flag. The
 * default constructor simulates one fan with unit id 1, running its own simulation thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DranoDor.MBDeviceSimulator
{
    public sealed class ModbusMasterSimulator : DranoDor.ModbusBase.ModbusMaster
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only after a successful Send, so ReceiveByte never replays a stale response before a
        /// request.
        /// </summary>
        private bool _isReceiving = false;
        /// <summary>
        /// Read position inside the slave's send buffer; it is reset to 0 when the response ends.
        /// </summary>
        private int receivedCount = 0;
        public IPAddress IPv4Address { get; set; }
        public int Port { get; set; } = 0;

        public MBslave SimulatedSlaveDevice { get; }

        public ModbusMasterSimulator()
        {
            
            var tmpSettings = new clsComPortProperty();
            // MODBUS_TCP mode is what makes MBslave create a ModbusSlaveTCP for the devices.
            tmpSettings.iMode = clsComPortProperty.Enum_COM_Mode.MODBUS_TCP;
            tmpSettings.pBaudrate = 19200;
            tmpSettings.pParity = System.IO.Ports.Parity.Even;
            tmpSettings.pPollIntervall = 100;
            tmpSettings.StopBits = System.IO.Ports.StopBits.One;

            SimulatedSlaveDevice = new MBslave(1, 1, tmpSettings);
            connection_type = ElbeVex.ModbusConnection.ConnectionType.TCP_IP;
        }
        /// <summary>
        /// Serves the given stores, keyed by unit id, in-process; their owner runs the simulation.
        /// </summary>
        public ModbusMasterSimulator(Dictionary<byte, DranoDor.ModbusBase.Datastore> stores)
        {
            SimulatedSlaveDevice = new MBslave(stores.Values.ToArray());
            connection_type = ElbeVex.ModbusConnection.ConnectionType.TCP_IP;
        }

        public override void Connect()
        {
            connected = true;
        }
        public override void Disconnect()
        {
            connected = false;
        }

        protected override int ReceiveByte()
        {
            // Returns bytes only while a response is armed, a buffer exists, and bytes remain.
            if (this.SimulatedSlaveDevice.Slave.SimulatedSendBuffer != null && receivedCount < this.SimulatedSlaveDevice.Slave.SimulatedSendBuffer.Length && _isReceiving)
            {
                byte b = SimulatedSlaveDevice.Slave.SimulatedSendBuffer[receivedCount];
                receivedCount++;
                return b;
            }
            else
            {
                // Resets the state, so the next response is read from its first byte.
                receivedCount = 0;
                _isReceiving = false;
                return -1; //Value -1 indicates that the last byte was received  
            }
        }

        /// <summary>
        /// Copies length elements starting at index into a new array; ranges outside data throw
        /// from Array.Copy.
        /// </summary>
        public static T[] SubArray<T>(T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        protected override void Send()
        {

            try
            {

                // The slave handles the frame synchronously, so its reply is ready before
                // reception is armed.
                SimulatedSlaveDevice.Slave.IncomingMessagePolling(GetSendBuffer);
                _isReceiving = true;
            }
            catch (Exception)
            {
                throw;

            }
        }


    }
}
