/*
 * Simulates a device without hardware. The constructor fills fixed identity values and loads the
 * menu and translations for its product code. StartSimulating builds a DeviceFan on the Modbus
 * address and starts DoWorkAsync on a background task. That task refreshes simulated data every
 * 250 ms until Stop clears the loop flag. Connected mirrors Started, which is true only while that
 * loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuabeTro.Services;
using DranoDor.MBDeviceSimulator;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO.Ports;
using DranoDor.ModbusBase;
using DranoDor.DeviceMenu.Models;
using DranoDor.DeviceMenu;
using LiteDB;
using QuabeTro.Services.BelteMex;

namespace QuabeTro.Models
{
    public class ZASimulatorDevice : BelteMex
    {
        private Task _workTask;

        [BsonIgnore]
        private Thread threadSimulation;
        private bool _refreshSimulationData;

        public bool ExternControl { get; private set; }

        [BsonIgnore]
        public DeviceBase Device { get; set; }

        /// <summary>
        /// Connected stays false until the background task has entered DoWorkAsync, so it can
        /// briefly lag behind StartSimulating.
        /// </summary>
        public override bool Connected { get { return Started; } }

        [BsonIgnore]
        public QuabeTro.Services.BelteMex.SimulatorDeviceService DeviceService { get; private set; }

        [BsonIgnore]
        public bool Started { get; private set; }

        public ZASimulatorDevice()
        {

        }

        public ZASimulatorDevice(DeviceMenuMainItem deviceMenu) : base(deviceMenu)
        {
            Title = "Simulator";
            ConnectionType = ConnectionTechnology.Simulator;
            this.ExternControl = false;
            ModbusAddress = 247;
            Firmware = "13.37";
            ProductCode = "0100";
            ID = Guid.NewGuid();
            CreationDate = System.DateTime.Now;
            // Strips dashes and letters from a new Guid, keeps the first 11 digits and inserts a
            // slash after the eighth. For example, digits 12345678901... give 12345678/901.
            String hexNumber = System.Text.RegularExpressions.Regex.Replace(Guid.NewGuid().ToString().Replace("-", string.Empty), "[a-zA-Z]", string.Empty).Substring(0, 11).Insert(8, "/");
            SerialNumber = hexNumber;

            // ProductCode must be set before this lookup. The loaded menu replaces the one passed
            // to the base constructor, and its ID selects the translations.
            var handler = new BelteMexLoadMenuManager();
            var menuDevice = handler.GetDeviceMainMenuItem(this.ProductCode);

            DeviceMenu = menuDevice;
            Translations = handler.GetDeviceMenuTexts(menuDevice.ID);
        }

        clsComPortProperty getSettings()
        {
            return new clsComPortProperty
            {
                iMode = clsComPortProperty.Enum_COM_Mode.RTU_485_MASTER,
                pBaudrate = 19200,
                pParity = Parity.Even,
                pPollIntervall = 100,
                StopBits = StopBits.One
            };
        }
        [BsonIgnore]
        public Datastore SimulatorDataStore { get; set; }

        public void StartSimulating()
        {
            clsComPortProperty sett = new clsComPortProperty
            {
                iMode = clsComPortProperty.Enum_COM_Mode.RTU_485_MASTER,
                pBaudrate = 19200,
                pParity = Parity.Even,
                pPollIntervall = 100,
                StopBits = StopBits.One
            };

            // Takes baud rate, parity and stop bits from the settings, with 8 data bits. The fan's
            // Store is then exposed as SimulatorDataStore.
            Device = new DeviceFan(ModbusAddress, sett.pBaudrate, sett.pParity, sett.StopBits, 8);
            SimulatorDataStore = Device.Store;

            List<Datastore> lStore = new List<Datastore>();
            lStore.Add(Device.Store);


            Datastore[] stores = new List<Datastore>() { Device.Store }.ToArray();

            // Returns at once while the loop runs on the thread pool, with the task kept in
            // _workTask.
            this._workTask = Task.Run(async () => { await this.DoWorkAsync(); });
        }

        public void Stop()
        {
            // The loop reads this flag only after each 250 ms delay, so stopping can take up to
            // one more cycle.
            this._refreshSimulationData = false;
        }



        public async Task DoWorkAsync()
        {
            Started = true;

            try
            {           
                this._refreshSimulationData = true;
                while (this._refreshSimulationData)
                {
                    // Device must already have been created by StartSimulating.
                    Device.RefreshSimulationData();
                    await Task.Delay(250);
                }
            }
            catch (ThreadAbortException taException)
            {

            }
            finally
            {
                // Runs even if a refresh throws, so Connected turns false whenever the loop ends.
                Started = false;
            }
        }

        /// <summary>
        /// Creates one SimulatorDeviceService on the first call and returns that same instance
        /// afterwards.
        /// </summary>
        public override IDeviceService getDeviceService()
        {
            if (this.DeviceService == null)
            {
                this.DeviceService = new SimulatorDeviceService(this);
            }

            return this.DeviceService;
        }
    }
}
