/*
 * Builds a group of simulated fans with consecutive unit ids and serves their datastores through
 * one Modbus TCP slave. A background thread calls RefreshSimulationData on each device in turn.
 * The second constructor only wraps stores that are already built and starts no thread. Stop ends
 * the loop and stops listening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DranoDor.MBDeviceSimulator
{
    public class MBslave
    {

        private Thread threadSimulation;
        /// <summary>
        /// Volatile, so the worker thread sees the write made by Stop.
        /// </summary>
        private volatile bool simulating = true;
        public ModbusSlave Slave { get; set; }
        public Dictionary<byte, DeviceBase> Devices = new Dictionary<byte, DeviceBase>();


        public MBslave(byte startId, Int32 countId, clsComPortProperty settings)
        {
            List<DranoDor.ModbusBase.Datastore> stores = new List<DranoDor.ModbusBase.Datastore>();

            DeviceBase dv;
            for(byte i = startId;i < startId + countId; i++)
            {
                // Every device is created with 8 data bits, so only parity and stop bits vary the
                // framing code in register 3.
                dv = new DeviceFan(i, settings.pBaudrate, settings.pParity, settings.StopBits, 8);
                stores.Add(dv.Store);
                Devices.Add(i,dv);
            }
            
            switch (settings.iMode)
            {
                case clsComPortProperty.Enum_COM_Mode.MODBUS_SERIAL: //Set up serial
                    break;
                case clsComPortProperty.Enum_COM_Mode.MODBUS_TCP:
                    // The stores are passed in device order, so the slave serves every created
                    // device.
                    Slave = new ModbusSlaveTCP(stores.ToArray());
                    break;
                default:
                    throw new Exception("Wrong connect mode");
            }

            Slave.RxTimeout = 320000;

            threadSimulation = new Thread(DoWork);
            // A background thread does not keep the process alive on exit.
            threadSimulation.IsBackground = true;
            threadSimulation.Start();
        }



        /// <summary>
        /// Serves the given stores with no simulation thread; their owner runs the simulation.
        /// </summary>
        public MBslave(DranoDor.ModbusBase.Datastore[] stores)
        {
            Slave = new ModbusSlaveTCP(stores);
        }

        public void Stop()
        {
            // The simulation loop ends after its current pass.
            simulating = false;
            Slave.StopListen();
        }
        public void DoWork()
        {

            try

            {

                while (simulating)
                {
                    // Integer milliseconds paused after each device, so one round takes about 500
                    // ms. Example: 4 devices pause 125 ms each, while 50 devices hit the 20 ms
                    // floor, so a round takes 1 s.
                    int tmp = 500 / Devices.Count;
                    if (tmp < 20)
                        tmp = 20;
                    foreach (var dv in Devices)
                    {
                        dv.Value.RefreshSimulationData();
                        System.Threading.Thread.Sleep(tmp);
                    }

                }
            }
            catch (ThreadAbortException)
            {
               
            }
        }

    }
}
