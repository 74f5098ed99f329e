/*
 * Simulates Modbus fan devices by keeping their registers in a datastore and rewriting them on
 * every refresh pass. DeviceBase copies the starting input and holding values into a new datastore
 * and hooks the datastore's write notification, so that holding-register writes reach
 * HoldingRegistersWritten. It also supplies a random source that does not repeat a value twice in
 * a row, and a helper for temperature drift. DeviceFan packs its bus settings into holding
 * register 3. On each RefreshSimulationData call it consumes the command in holding register 0 and
 * ramps CurrentModultation toward a setpoint. It then derives speed, power, mains, temperature,
 * pressure and flow readings from that value. The setpoint is random until a master writes holding
 * register 2; after that it follows that register.
 */
using System;
using System.IO.Ports;

namespace DranoDor.MBDeviceSimulator
{

   

    #region DeviceBase

    public class DeviceBase
    {
        #region Fields
        /// <summary>
        /// Value last returned by getNextRandom, kept so an identical next draw can be rejected.
        /// </summary>
        private double lastRandom;
        /// <summary>
        /// Mixing value used only when a draw repeats the last one; it is redrawn each time it is
        /// used.
        /// </summary>
        private double fixRandom;
        private DranoDor.ModbusBase.Datastore _Store;

        System.Random rnd = new System.Random();
        /// <summary>
        /// Tick stamp of the last refresh pass; it starts at construction, so the first ramp step
        /// measures the time since the device was created.
        /// </summary>
        protected long LastSimulation = DateTime.Now.Ticks;
        /// <summary>
        /// Modulation fraction (0 to 1) of the previous pass; GetTemp compares the new fraction
        /// with it to choose between heating and cooling.
        /// </summary>
        protected double LastPointModultation;
        #endregion

        #region Methodes
        public DeviceBase(byte mBid,string name, ushort[] InputRegisters, ushort[] HoldingRegisters)
        {
            id = mBid;
            // The store is sized exactly to the two given arrays, with no discrete inputs or
            // coils. Assigning it through the property also hooks the write notification.
            Store = new DranoDor.ModbusBase.Datastore(mBid, 0, 0, InputRegisters.Length, HoldingRegisters.Length);
            // Values are copied, so later register changes never reach the caller's arrays, such
            // as DeviceFan's static default tables.
            Array.Copy(InputRegisters, Store.InputRegisters, InputRegisters.Length);
            Array.Copy(HoldingRegisters, Store.HoldingRegisters, HoldingRegisters.Length);


            // Spaces out devices built back to back in a loop, which matters wherever the
            // parameterless Random is seeded from the clock.
            System.Threading.Thread.Sleep(20);
            fixRandom = new System.Random().NextDouble();
        }

        public virtual void SetComParameter(int baudrate, Parity parity, StopBits stopBits, int dataBits)
        {
        }

  
        public virtual void RefreshSimulationData()
        {
        }

        /// <summary>
        /// Each read draws a new value in [0, 1) that differs from the previous one. Example: if
        /// the draw repeats lastRandom 0.6 and fixRandom is 0.3, the retry value is (0.6 + 0.6 +
        /// 0.3) / 3 = 0.5.
        /// </summary>
        protected double getNextRandom
        {
            get
            {
                double ar = rnd.NextDouble();
                while (ar == lastRandom)
                {
                    ar = (ar + lastRandom + fixRandom) / 3;
                    fixRandom = new System.Random().NextDouble();
                }

                lastRandom = ar;
                return ar;
            }
        }
        #endregion

        #region Properties
        public DranoDor.ModbusBase.Datastore Store
        {
            get => _Store;
            set
            {
                this._Store = value;
                // The handler is assigned, not added, so the new store reports writes to this
                // device only.
                _Store.NewModBusValues = this.NewModBusValues;
            }
        }
        public byte id { get; set; }
        #endregion

        #region Eventhandling
        /// <summary>
        /// Receives the datastore's write notifications and forwards only holding-register writes;
        /// the other tables are ignored.
        /// </summary>
        protected void NewModBusValues(byte id,ElbeVex.ModbusConnection.ModbusDBTables type, object obj)
        {
          switch(type)
            {
                case ElbeVex.ModbusConnection.ModbusDBTables.DISCRETE_INPUTS_REGISTERS:

                    break;
                case ElbeVex.ModbusConnection.ModbusDBTables.COIL_REGISTERS:
                    break;
                case ElbeVex.ModbusConnection.ModbusDBTables.INPUT_REGISTERS:
                    break;
                case ElbeVex.ModbusConnection.ModbusDBTables.HOLDING_REGISTERS:
                    // For holding writes, obj must be a boxed ushort, or the unboxing cast throws
                    // InvalidCastException.
                    HoldingRegistersWritten((ushort)obj);
                    break;

            }
        }

        /// <summary>
        /// Called after a master wrote holding registers, with the first address written.
        /// </summary>
        protected virtual void HoldingRegistersWritten(ushort address)
        {
        }

        /// <summary>
        /// Writes one value straight into the store; add must lie inside the chosen table, or the
        /// array index throws.
        /// </summary>
        protected void MBslave_RegisterValueChanged(byte id,ElbeVex.ModbusConnection.ModbusDBTables type, ushort add, ushort val)
        {
            switch(type)
            {
                case ElbeVex.ModbusConnection.ModbusDBTables.INPUT_REGISTERS:
                    Store.InputRegisters[add] = val;
                    break;
                case ElbeVex.ModbusConnection.ModbusDBTables.HOLDING_REGISTERS:
                    Store.HoldingRegisters[add] = val;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Moves a temperature register one step. If the fraction fell since the last pass, it
        /// steps toward minValue; if it rose, it steps toward maxValue, scaled by boost. Example:
        /// current 500, max 950, point 0.5 rising, boost 1.5 gives x = 450 * 0.5 / 100 * 1.5 =
        /// 3.375, so the result is 503.
        /// </summary>
        protected ushort GetTemp(ushort currentValue, double maxValue, double minValue, double point, double boost)
        {
            double x;

            double ar = currentValue;
            // When point equals LastPointModultation, neither branch runs and the value stays
            // unchanged. The step scales with point itself, so a drop to 0 moves nothing.
            if (point < LastPointModultation)
            {
                x = (currentValue - minValue) * point;
                x = x / 100;
                ar = currentValue - x;
            }
            if (point > LastPointModultation)
            {
                x = (maxValue - currentValue) * point;
                x = x / 100;
                x = x * boost;
                ar = currentValue + x;
            }


            // The cast truncates; 499.7 becomes 499.
            return (ushort)ar;
        }
        /// <summary>
        /// Both values are in internal units, where 32767 stands for full modulation.
        /// </summary>
        protected double CurrentModultation { get; set; }
        protected double SetPointModultation { get; set; }
    }
    #endregion





    public class DeviceFan : DeviceBase
    {
        #region Fields
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every fan instance. The base constructor copies these tables into each store,
        /// and RefreshSimulationData reads input entries 20 and 21 as the centres of the mains
        /// jitter.
        /// </summary>
        static ushort[] defaultInputValues = new ushort[] {
                        1331, 256, 4957, 65334, 1493, 21808, 13365, 17192, 17189, 1, //0-9
                        0,    0,     0,     0,  152,  7,    65409, 65496, 63451, 394, // 10- 19
                        565,  565,   250,   270,  280,  0,      0,  1079,  41150, 0,    // 20 - 29
                        4352, 18,   3688,   9,    65395, 0, 128,  65405,    0,      0, // 30-39
                        26375,26000,26250,26125,26625,25625,26166,1350,   2697,   2, // 40 - 49   
        };
        static ushort[] defaultHoldingValues = new ushort[] { 0, 0, 0, 63266, 258, 1100, 1100, 0, 1100, 1100, 0, 5,//0-9
                                                                                                               100,//10
                                                                                                              0, 1, 2,//11-13
                                                                                                              513,//14
                                                                                                              0,//-15
                                                                                                              75,//-16
                                                                                                              9999,//-17 UMBAUGHALTUNG
                                                                                                              1100,//-18
                                                                                                              660, 1100, 660,//-21
                                                                                                              410,//-22
                                                                                                               10280, 5, 9,//-25
                                                                                                              500,0, 0,
                                                                                                              100, 200, 400,500, 700, 800,0, 61036,//-33
                                                                                                              500, 30000, 800, 8000,1000, 2046, 4096, 7500, 1000,2048, 8192//-42
                                                                                                              };
        #endregion
        /// <summary>
        /// Holding register 3 packs id * 256, plus a baud code * 16, plus a framing code. Example:
        /// id 1 at 19200 baud with 8E1 gives 256 + 32 + 2 = 290. Unlisted baud rates encode as
        /// 19200.
        /// </summary>
        public DeviceFan(byte ModBusId, int baudrate, Parity parity, StopBits stopBits, int dataBits) : base(ModBusId,
        "ECblue", defaultInputValues, defaultHoldingValues)
        {
            defaultInputValues[8] = (ushort)(65535 * getNextRandom);
            CurrentModultation = 0;
            SetPointModultation = 0;

            UInt16 tmp = 0;
            // Bit 8-12 ID 
            tmp += (UInt16)(id * Math.Pow(2, 8)); ;
            switch (baudrate)
            {
                case 4800:
                    tmp += (UInt16)(0 * Math.Pow(2, 4));
                    break;
                case 9600:
                    tmp += (UInt16)(1 * Math.Pow(2, 4));
                    break;
                case 19200:
                    tmp += (UInt16)(2 * Math.Pow(2, 4));
                    break;
                case 38400:
                    tmp += (UInt16)(3 * Math.Pow(2, 4));
                    break;
                case 115200:
                    tmp += (UInt16)(4 * Math.Pow(2, 4));
                    break;
                default:
                    tmp += (UInt16)(2 * Math.Pow(2, 4));
                    break;
            }

            // Only these three framings add a code; any other combination leaves the low bits at
            // 0.
            if (dataBits == 8 && parity == Parity.Odd && stopBits == StopBits.One)
                tmp += 1;
            if (dataBits == 8 && parity == Parity.Even && stopBits == StopBits.One)
                tmp += 2;
            if (dataBits == 8 && parity == Parity.None && stopBits == StopBits.Two)
                tmp += 3;
            this.Store.HoldingRegisters[3] = tmp;
        }

        /// <summary>
        /// One simulation step, called repeatedly by the MBslave worker loop. It consumes the
        /// command, advances the ramp, and then publishes all derived readings.
        /// </summary>
        public override void RefreshSimulationData()
        {

            double rand = getNextRandom;


            UInt16 Control = Store.HoldingRegisters[0];
            // The command register is cleared on every pass, so a written command acts exactly
            // once.
            this.Store.HoldingRegisters[0] = 0;

            switch (Control)
            {
                // Only this code and 4653 change state, by setting input 49 to 2 or 3; the other
                // listed codes have no effect.
                case 10: //Reset error
                    Store.InputRegisters[49] = 2;
                    break;
                case 4513://0x11A1:
                    break;
                case 0x1245://Reset Watchdog
                    break;
                case 4653://FAULT_RESET
                    Store.InputRegisters[49] = 3;
                    break;
                case 4101://ST_OFF_FAST
                    break;
                case 4097://ST_OFF
                    break;
                case 4357://SPEED_RUN
                    break;
                case 4173://REF_RUN
                    break;
                case 4143://PH_RUN
                    break;
                case 4131://PWM_REF_RUN
                    break;
                case 4179://ES_RUN
                    break;
                case 4147://OD_RUN
                    break;
                case 4155://USER_RUN
                    break;
            }
            this.SetNextModulation();//CurrentModultation

         
            double modulationActVal = CurrentModultation;
            Store.InputRegisters[27] = (ushort)modulationActVal; //Modulation
            // Converts the modulation to a 0 to 1 fraction; the speed and power readings and
            // GetTemp all use this fraction.
            double pointModulationAct = modulationActVal / 32767;

            //Values for temp etc.
            this.Store.InputRegisters[14] = (UInt16)(this.Store.HoldingRegisters[20] * pointModulationAct);
            // Scales with the square of the fraction. Example: holding 21 = 660 at fraction 0.5
            // gives 165.
            this.Store.InputRegisters[15] = (UInt16)(this.Store.HoldingRegisters[21] * pointModulationAct * pointModulationAct);

            // Jitters around the default value: with 565 the result lies between 560 and 569 after
            // truncation. Register 21 uses a -2 to +3 band.
            this.Store.InputRegisters[20] = (UInt16)(defaultInputValues[20] - 5 + 10 * rand); //Mains Voltage
            this.Store.InputRegisters[21] = (UInt16)((defaultInputValues[21] - 2) + 5 * rand); //Mains Current
            Store.InputRegisters[22] = GetTemp(Store.InputRegisters[22], 950, 400, pointModulationAct, 1.5); //BridgeTemperature
            Store.InputRegisters[23] = GetTemp(Store.InputRegisters[23], 850, 250, pointModulationAct, 1); //MotorTemperature
            Store.InputRegisters[24] = GetTemp(Store.InputRegisters[24], 800, 200, pointModulationAct, 1); //CircitCardTemperature
            Store.InputRegisters[33] = (ushort)(Store.InputRegisters[21] / Math.Sqrt(3) / Math.Sqrt(2) * (Store.InputRegisters[15] * 0.01) * 3);

           
            // Both pressure registers share one draw, so they stay proportional; flow gets a
            // second, separate draw.
            Store.InputRegisters[16] = (ushort)(rand * 65535); //PressureAct
            Store.InputRegisters[17] = (ushort)(rand * 333); //PressureActReal

             rand = getNextRandom;
            Store.InputRegisters[18] = (ushort)(rand * 65535); //FlowAct
            Store.InputRegisters[19] = (ushort)(rand * 321); //FlowActReal

            // Bit 0 of input 10 is rebuilt each pass and is set only while the fan is disabled;
            // the other bits are kept.
            ushort digin = (ushort)(Store.InputRegisters[10] & 0xFFFE);
            if (!Enable)
            {
                digin += 1;
            }
            Store.InputRegisters[10] = digin;

            // Saved last, so the next pass's GetTemp and ramp step compare against this pass.
            LastPointModultation = pointModulationAct;
            LastSimulation = System.DateTime.Now.Ticks;
        }


        bool Enable { get; set; } = true;
        /// <summary>
        /// Counts refresh passes, not seconds; SetNextModulation lowers it by one on each pass.
        /// </summary>
        public double StopTime = 0;



        /// <summary>
        /// Updates SetPointModultation, either from register 2 when under extern control or
        /// randomly otherwise, and mirrors it back into the registers. It then ramps
        /// CurrentModultation toward the setpoint at the rate set in holding register 25, scaled by
        /// the time elapsed since LastSimulation.
        /// </summary>
        private void SetNextModulation()
        {

            double dummy = getNextRandom; //simple way to shuffle
            // DateTime ticks are 100 ns, so 5,000,000 ticks give 0.5.
            double difference =((System.DateTime.Now.Ticks - LastSimulation)/10000000d); //difference in sec

            //Calcualte with RUN direction

            double direction = 1;
            // The low nibble of holding 4 selects the unit of register 2: 1 is rpm, 2 is internal
            // units, 3 is percent.
            UInt16 RefSelect = (ushort)(Store.HoldingRegisters[4] & 0x0F);
            //determin min on motor
            double min;
            // Example: maximum speed 1100 with holding 7 = 110 gives 1966 + 29.79 * 110, which is
            // about 5243.
            min = 1966 +  (32767 / GetMaxSpeed * Store.HoldingRegisters[7]);

            if (ExternControl)
            {
                Enable = true;
                switch (RefSelect)
                {
                    case 1: //Adjustment in rpm
                        // The clamped value is written back, so a master reading register 2 sees
                        // what is actually in effect.
                        if(Store.HoldingRegisters[2] > GetMaxSpeed)
                        {
                            Store.HoldingRegisters[2] = (ushort)GetMaxSpeed;
                        }
                        SetPointModultation = (32767 / GetMaxSpeed) * Store.HoldingRegisters[2];
                        break;
                    case 2: //Adjustment in internal units  
                        if (Store.HoldingRegisters[2] > 32767)
                        {
                            Store.HoldingRegisters[2] = 32767;
                        }
                        SetPointModultation = Store.HoldingRegisters[2];
                        break;
                    case 3: //Adjustment in percent of BMAX
                        if (Store.HoldingRegisters[2] > 100)
                        {
                            Store.HoldingRegisters[2] = 100;
                        }
                        // Example: 50 percent gives 16388 internal units.
                        SetPointModultation = Store.HoldingRegisters[2] * 327.76;

                        break;
                    default:
                        break;
                }
            }
            else
            {
                // While a stop hold is running, the pass ends here, so the setpoint and modulation
                // stay frozen.
                if ((StopTime > 0 )&& (!ExternControl))
                {
                    StopTime--;
                    return;
                }


                if (CurrentModultation == SetPointModultation || CurrentModultation == 0)
                {
                    // Averaging two draws gathers setpoints toward the middle of the range. A new
                    // one is picked once the current one is reached or the fan stands at 0.
                    SetPointModultation = (UInt16)(32767 * (getNextRandom + getNextRandom) / 2);
                }

                if (SetPointModultation < min )
                {
                    // A setpoint below the minimum stops the fan and holds it for 10 passes.
                    // Holding 1 mirrors Enable.
                    StopTime = 10;
                    Enable = false;
                }
                else
                {
                    Enable = true;
                }
                if (Enable)
                    Store.HoldingRegisters[1] = 1;
                else
                    Store.HoldingRegisters[1] = 0;
            }


          
            // A stopped or disabled fan drops to 0 at once instead of ramping down.
            if(SetPointModultation < min || (!Enable))
            {
                CurrentModultation = 0;
            }
            // Writes the random setpoint back in the selected unit, using the inverse of the
            // conversions above. With selection 0, it goes to input 26 instead.
            if(!ExternControl)
            {
                switch (RefSelect)
                {
                    case 0: //Adjustment in internal Link 
                        Store.InputRegisters[26] =(ushort)SetPointModultation;
                        break;
                    case 1: //Adjustment in rpm
                        Store.HoldingRegisters[2] = (UInt16)((GetMaxSpeed / 32767) * SetPointModultation);
                        break;
                    case 2: //Adjustment in internal units  
                        Store.HoldingRegisters[2] = (UInt16)SetPointModultation;
                        break;
                    case 3: //Adjustment in percent of BMAX
                        Store.HoldingRegisters[2] = (UInt16)(SetPointModultation / 327.76);
                        break;
                    default:
                        break;
                }
            }

            // try Modulation
            if (SetPointModultation < min || (!Enable))
            {
                return;
            }


            if (CurrentModultation > SetPointModultation)
            {
                direction = -1;
            }

            double AccerationAndBreak;
            if(direction > 0)
            {
                // Rising uses the low byte of holding 25 and falling uses the high byte. Example:
                // 0x0A14 gives 20 to accelerate and 10 to brake.
                AccerationAndBreak = Store.HoldingRegisters[25] &0x00FF;
            }
            else 
            {
                AccerationAndBreak = (Store.HoldingRegisters[25] & 0xFF00)/256;
            }
            // The byte value is the number of seconds to cross the full range. Example: a value of
            // 40 with 0.5 s elapsed gives a step of 32767 / 40 * 0.5, about 410.
            CurrentModultation += ((32767 / AccerationAndBreak) * difference)*direction;



           // Clamps any overshoot, so the ramp settles exactly on the setpoint.
           if ((direction < 0 )&&(CurrentModultation < SetPointModultation))
            {
                CurrentModultation = SetPointModultation;
            }
            if ((direction > 0) && (CurrentModultation > SetPointModultation))
            {
                CurrentModultation = SetPointModultation;
            }
        }


        /// <summary>
        /// The lower of holding 20 and holding 8. Zero is replaced by 0.1, so the divisions by this
        /// value in SetNextModulation stay finite.
        /// </summary>
        private double GetMaxSpeed
        {
            get
            {
                double ret =Store.HoldingRegisters[20];
                if(ret > Store.HoldingRegisters[8])
                {
                    ret = Store.HoldingRegisters[8];
                }
                if(ret == 0)
                {
                    ret = 0.1;
                }
                return ret;
            }
        }


        /// <summary>
        /// Set by HoldingRegistersWritten; while true, the setpoint comes from register 2 instead
        /// of random draws.
        /// </summary>
        public bool ExternControl { get; set; } = false;

        /// <summary>
        /// A speed setpoint written by a master (register 2) hands the fan over to that master, so the
        /// setpoint holds instead of being replaced by the next random one.
        /// </summary>
        protected override void HoldingRegistersWritten(ushort address)
        {
            // Only a write that starts at address 2 counts; a block write that starts lower and
            // covers 2 does not.
            if (address == 2)
            {
                ExternControl = true;
                Enable = true;
            }
        }


    }
}
