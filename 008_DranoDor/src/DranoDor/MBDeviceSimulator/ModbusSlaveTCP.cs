/*
 * Serves Modbus requests over TCP for the datastores given to the base class. StartListen starts
 * the listener and a background thread running GestRequests, which blocks in AcceptTcpClient and
 * serves one client at a time through AcceptTcpClientCallback. That callback polls
 * IncomingMessagePolling until run turns false or a newer connection is pending. StopListen clears
 * both flags, waits up to RxTimeout + 100 ms for the thread, then stops the listener, which breaks
 * any blocked accept into the loop's catch.
 */
namespace DranoDor.MBDeviceSimulator
{
    using System;
    using System.Net.Sockets;
    using System.Threading;
    using System.Net;
    using NLog;
    public sealed class ModbusSlaveTCP : ModbusSlave
    {
        TcpListener tcpl;
        /// <summary>
        /// Volatile because StopListen writes it on the caller's thread while GestRequests reads it
        /// on the receive thread.
        /// </summary>
        private volatile Boolean _GestRequestsShouldStop;
        ManualResetEvent mre = new ManualResetEvent(false);

        /// <summary>StartListen listens on every address at the Modbus TCP port 502.</summary>
        public ModbusSlaveTCP(DranoDor.ModbusBase.Datastore[] modbus_db) : base( modbus_db )
        {
            connection_type = ElbeVex.ModbusConnection.ConnectionType.TCP_IP;
            tcpl = new TcpListener(IPAddress.Any, 502);
        }

        /// <summary>Listens on address and port; port 0 takes a free one, which Port tells after StartListen.</summary>
        public ModbusSlaveTCP(DranoDor.ModbusBase.Datastore[] modbus_db, string address, int port) : this(modbus_db)
        {
            // The chained constructor first builds an unstarted listener on port 502, which is
            // replaced here, so no socket is bound yet.
            tcpl = new TcpListener(IPAddress.Parse(address), port);
        }

        public int Port => ((IPEndPoint)tcpl.LocalEndpoint).Port;

        void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            TcpListener li = null;
            TcpClient client = null;
            NetworkStream ns = null;
            try
            {
                li = (TcpListener)ar.AsyncState;
                client = li.EndAcceptTcpClient(ar);
                mre.Set();
                ns = client.GetStream();

                while (run)
                {
                    IncomingMessagePolling(ns);
                    Thread.Sleep(5);
                }
            }
            catch
            {
                // Any failure stops the listener itself, so no further connections are accepted.
                if (li != null) li.Stop();
            }
            finally
            {
                if (ns != null) ns.Close();
                if (client != null) client.Close();
                client = null;
            }
        }

        void AcceptTcpClientCallback(TcpClient ar, TcpListener li)
        {
             NetworkStream ns = null;
            try
            {
                mre.Set();
                ns = ar.GetStream();

                while (run)
                {
                    IncomingMessagePolling(ns);
                    // Sleeps interframe_delay between polls, so replies to one client are paced by
                    // that delay.
                    Thread.Sleep(interframe_delay);
                    // A waiting connection ends this session, and the finally block closes the
                    // current client so that GestRequests can accept the newer one.
                    if(li.Pending()) return;
                }
            }
            catch
            {
            }
            finally
            {
                if (ns != null) ns.Close();
                if (ar != null) ar.Close();
                ar = null;
            }
        }
        /// <summary>
        /// Receive task function.
        /// </summary>
        protected override void GestRequests()
        {
            // When the listener is stopped, AcceptTcpClient throws, and the catch ends the thread
            // quietly.
            try
            {
                while (!_GestRequestsShouldStop)
                {
                         AcceptTcpClientCallback( tcpl.AcceptTcpClient(), tcpl);
                }
            }
            catch
            {
            }
        }

        public override void StartListen()
        {
            tcpl.Start();
            // Guards against a second receive thread; calling it again only restarts the listener.
            if (gest_request == null)
            {
                // start receiving thread
                _GestRequestsShouldStop = false;
                run = true;
                gest_request = new Thread(new ThreadStart(this.GestRequests));
                gest_request.Start();
            }
        }

        public override void StopListen()
        {
            if (gest_request != null)
            {
                // stop receiving thread
                _GestRequestsShouldStop = true;
                run = false;
                // A thread blocked in AcceptTcpClient does not finish until tcpl.Stop below, so
                // this wait can run to its full timeout.
                gest_request.Join(RxTimeout + 100);
                gest_request = null;
            }
            tcpl?.Stop();
        }

        public bool IsListening()
        {
            try
            {
                // After StopListen, gest_request is null, and the catch turns the resulting
                // exception into false.
                if (gest_request.IsAlive) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
