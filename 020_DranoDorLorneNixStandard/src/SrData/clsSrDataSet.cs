/*
 * Builds a parameter data set from shutdown limits and writes it as Intel HEX text. The public
 * properties hold the limits in engineering units, and several of them are percentages backed by
 * fractions. The SR_ methods scale these into the integer counts stored in the image. Create packs
 * the type id and eleven scaled values little-endian, adds a CRC-16, pads to a fixed block, and
 * appends a version triple and ASCII description fields. It then closes the image with a CRC-32
 * over everything and writes the bytes as 16-byte hex records. The three ref strings return the
 * type id and both CRCs as hex text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.SrData
{
    public class clsSrDataSet
    {
        private UInt32 _FILE_START_ADD { get; set; } = 0x801;
        /// <summary>
        /// Type id written first in the image and returned as ParameterTypeId.
        /// </summary>
        private UInt32 _SR_PARAMETER_TYPEID { get; set; } = 0x4AAAA;

        public double NominalCurrent { get; set; } = 0.7; //Nennstrom des Produkts [A]
        public double ReferenceCurrent { get; set; } = 3.3; //Referenzstrom für die Stromsensoren aus den Block Parametern des Antriebs [A]
        /// <summary>
        /// Because this is an int, the voltage scalings below use pure integer arithmetic, which
        /// truncates.
        /// </summary>
        public int ReferenceVoltage { get; set; } = 1023; //Referenzspannung für alle Spannungsmessungen aus den Block Parametern des Antriebs [V]
        public int PeakMotorVoltageLowCurrent { get; set; } = 5; //Spitzenklemmenspannung des Motors(auf 5 V gerundet) bei einem Motorstrom von 20 % des Bemessungsstroms[V]
        public int PeakMotorVoltageHighCurrent { get; set; } = 10; //Spitzenklemmenspannung des Motors(auf 10 V gerundet) bei 90 % des Bemessungsstroms[V]
        public int ShutdownOvervoltageThreshold { get; set; } = 430; //1,05 * höchste Spannung(min.400V) im DC Verbindungskreis zwischen Netz und Antrieb nach Bewertung des Netzes[V]
        public int ShutdownOvervoltageReset { get; set; } = 400; //Max.(400+1,05 * höchste Spannung, 420) im DC Verbindungskreis zwischen Netz und Antrieb nach Bewertung des Netzes[V]
        public double MaxTempDiff { get; set; } = 25; //Abschalttemperaturdifferenz der Temperatur[K]
        public double MaxTemp { get; set; } = 105; //Abschalttemperatur[°C]
        //Abschaltlevel mit PiCCola UC 13457.09 Formel: (min(( 32767 * ( 0.7 * 2.0 / 3.254938 )))
        public double _PeakShutdownCurrent { get; set; } = 2.0f; //Spitzenstromabschaltung, falls kleiner 190% als Warnung melden

        /// <summary>
        /// Collects advisory text from the PeakShutdownCurrent setter. Each message is appended
        /// with no separator, and nothing here clears it.
        /// </summary>
        public string WarningMessage { get; set; } = "";
        /// <summary>
        /// Percent view of _PeakShutdownCurrent, which stores a multiple of the nominal current.
        /// The default 2.0 reads as 200. Setting 180 stores 1.8 and appends the warning text,
        /// because 180 is below 190.
        /// </summary>
        public double PeakShutdownCurrent
        {
            get
            {
                return _PeakShutdownCurrent * 100;
            }
            set
            {
                if (value < 190)
                    this.WarningMessage += "Eine Spitzenstromabschaltung unter 190% wird nicht empfohlen";
                _PeakShutdownCurrent = value / 100;
            }
        }

        //Abschaltlevel Stillstand Blockierung PiCCola UC 13457.09 Formel: (min(( 32767 * ( 0.7 * 0.5 / 3.254938 ))) Max. mögliche Abschaltung bei Blockierung 26% -> 27.79% = 0.90521897A
        private double _I2tOperationShutdownCurrent { get; set; } = 1.0f ;
        private double _I2tLockedRotorShutdownCurrent { get; set; } = 0.5;
        private double _ToleranceCurrentSum { get; set; } = 0.15;//Toleranz zwischen Gleichstrom des Antriebs und Summe der Phasenströme [inR]
        public int VoltageTestTolerance { get; set; } = 10; //Toleranz zwischen DC Spannung des Antriebs und des Testpruflings im Bereich der Maximalspannung.Bezogen auf den Messbereich[inR]


        /// <summary>
        /// Percent view of the stored fraction, as for PeakShutdownCurrent but without any warning;
        /// the default 1.0 reads as 100.
        /// </summary>
        public double I2tOperationShutdownCurrent
        {
            get
            {
                return _I2tOperationShutdownCurrent * 100;
            }
            set
            {
                _I2tOperationShutdownCurrent = value / 100;
            }
        }
        /// <summary>
        /// The default 0.5 reads as 50.
        /// </summary>
        public double I2tLockedRotorShutdownCurrent
        {
            get
            {
                return _I2tLockedRotorShutdownCurrent * 100;
            }
            set
            {
                _I2tLockedRotorShutdownCurrent = value / 100;
            }
        }
        /// <summary>
        /// The default 0.15 reads as 15. SR_CURRENT_SUM_TOLERANZ uses the fraction, not the
        /// percent.
        /// </summary>
        public double ToleranceCurrentSum
        {
            get
            {
                return _ToleranceCurrentSum * 100;
            }
            set
            {
                _ToleranceCurrentSum = value / 100;
            }
        }

        #region Data Conversion functions
        /// <summary>
        /// Reads 4 bytes at start as little-endian on any host; on a big-endian machine the copy is
        /// reversed before BitConverter reads it.
        /// </summary>
        UInt32 convertToUInt32(byte[] data, int start)
        {
            byte[] tmp = new byte[4];
            Array.Copy(data, start, tmp, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp);
            }
            return BitConverter.ToUInt32(tmp, 0);
        }
        Int32 convertToInt32(byte[] data, int start)
        {
            byte[] tmp = new byte[4];
            Array.Copy(data, start, tmp, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp);
            }
            return BitConverter.ToInt32(tmp, 0);
        }
        /// <summary>
        /// The three getBytes overloads always produce little-endian bytes, the order the image in
        /// Create is built in. The UInt16 overload gives 2 bytes, the others give 4.
        /// </summary>
        byte[] getBytes(UInt32 data)
        {
            byte[] result = null;
            result = BitConverter.GetBytes(data);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }
        byte[] getBytes(UInt16 data)
        {
            byte[] result = null;
            result = BitConverter.GetBytes(data);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }
        byte[] getBytes(Int32 data)
        {
            byte[] result = null;
            result = BitConverter.GetBytes(data);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }
        #endregion



        /// <summary>
        /// Writes the data set to st as Intel HEX and then closes st, because closing the
        /// StreamWriter also closes the stream it wraps. If a limit check in an SR_..._SQRT3 method
        /// fails, it throws before any line is written. By then ParameterTypeId is already set, but
        /// the CRC strings are not.
        /// </summary>
        public void Create(Stream st, ref string CRC16_Data, ref string CRC32_File,ref string ParameterTypeId, String DrawingNumber, Int32 DrawingIndex, Int32 SubDrawingIndex, Int32 ProductCode)
        {
            //Startadresse für die Daten 801

            StreamWriter st2 = new StreamWriter(st);
            try
            {
                // 0x4AAAA formatted as eight hex digits gives "0004AAAA".
                ParameterTypeId = _SR_PARAMETER_TYPEID.ToString("X8");
                List<byte> Data = new List<byte>(); //Data liste angelegen
                // The image starts with the type id and then eleven scaled values, each 4 bytes
                // little-endian, 48 bytes in all.
                Data.AddRange(getBytes(Convert.ToUInt32(_SR_PARAMETER_TYPEID))); //Parametertype
                Data.AddRange(getBytes(Convert.ToInt32(SR_OVERCURRENT1_1_SQRT3())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_OVERCURRENT1_2_SQRT3())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_OVERCURRENT2_SQRT3())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_MOTORVOLTAGE1())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_MOTORVOLTAGE2())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_DCOVERVOLT_BAD())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_DCOVERVOLT_GOOD())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_TEMP_MAX_DIFF())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_TEMP_MAX())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_CURRENT_SUM_TOLERANZ())));
                Data.AddRange(getBytes(Convert.ToInt32(SR_DC_VOLTAGE_TEST_TOLERANCE())));

                // CRC-16 with start value 0xFFFF over those 48 bytes. It is padded to 4 hex digits
                // for the text outputs and appended as 2 little-endian bytes, which gives 50
                // bytes.
                UInt16 CRC16 = DranoDor.LorneNix.Standard.Functions.CRC16.Calc(Data.ToArray(), 0, Data.Count, 0xFFFF);
                CRC16_Data = myHexFunctions.getHex(CRC16);
                while (CRC16_Data.Length < 4)
                    CRC16_Data = "0" + CRC16_Data;

                Data.AddRange(getBytes(CRC16));
                // Fills with 0xFF up to byte 1952 and then adds the three bytes 01 00 05, so the
                // text fields begin at 1955. With short texts, the five fields take 33 + 9 + 9 + 5
                // + 33 = 89 bytes and end at 2044.
                while (Data.Count < 1952)
                    Data.Add(0xff);
                Data.Add(0x01);
                Data.Add(0x00);
                Data.Add(0x05);


                // Fixed-width ASCII fields: title 33, drawing number 9, index 9, product code 5,
                // time 33. The drawing number is cut to 8 characters. Other longer text is not cut
                // off and would shift every later field.
                Data.AddRange(getBytesFromASCII("SR dataset " + CRC16_Data, true, 33));
                Data.AddRange(getBytesFromASCII(DrawingNumber.Length > 8 ? DrawingNumber.Substring(0, 8) : DrawingNumber, true, 9));
                // DrawingIndex 3 with SubDrawingIndex 7 gives "3.07".
                Data.AddRange(getBytesFromASCII(DrawingIndex.ToString() + "." + SubDrawingIndex.ToString("00"), true, 9));
                // ProductCode is cut to 16 bits and written as hex text, padded with leading zeros
                // to 4 digits.
                string SubdrawingIndex = myHexFunctions.getHex((UInt16)ProductCode);
                while (SubdrawingIndex.Length < 4)
                    SubdrawingIndex = "0" + SubdrawingIndex;
                Data.AddRange(getBytesFromASCII(SubdrawingIndex, true, 5));
                // Current local time in the current culture's default format.
                Data.AddRange(getBytesFromASCII(DateTime.Now.ToString(), true, 33));


                // CRC-32 with the reflected polynomial 0xEDB88320 over every byte so far. With the
                // normal layout these are 2044 bytes, and the 4 CRC bytes bring the image to 2048.
                UInt32 CRC32 = DranoDor.LorneNix.Standard.Functions.CRC32.Calc_UInt32(Data.ToArray(), (UInt32)Data.Count(), 0xEDB88320);
                CRC32_File = myHexFunctions.getHex(CRC32);
                while (CRC32_File.Length < 8)
                    CRC32_File = "0" + CRC32_File;
                Data.AddRange(getBytes(CRC32));


                //===Bytes to hex file============================================
                st2.WriteLine(myHexFunctions.getHexLine(0x02, 0x0000, DranoDor.LorneNix.Standard.Functions.clsHexFunctions.recordTypes.ExtendedLinearAddress, "0801"));
                // The extended linear address record above sets the upper address bits to 0x0801,
                // so the data lines land at 0x0801D000 and upward. Only whole 16-byte lines are
                // written: the 2048-byte image gives 128 lines, and any bytes past the last
                // multiple of 16 are left out.
                for (int i = 0; i <= Data.Count - 16; i += 16)
                    st2.WriteLine(myHexFunctions.getHexLine(0x10, (ushort)(0xD000 + i), DranoDor.LorneNix.Standard.Functions.clsHexFunctions.recordTypes.Data, Data.ToArray(), i));
                st2.WriteLine(myHexFunctions.getHexLine(0x00, 0x0000, DranoDor.LorneNix.Standard.Functions.clsHexFunctions.recordTypes.EndLinearAddress, null, 0));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                st2.Flush();
                st2.Close();
            }
        }
        /// <summary>
        /// Encodes text as ASCII, adds one 0 byte when NullTermination is set, and then pads with 0
        /// up to Length. Characters outside ASCII come out as '?'. Text that already fills Length
        /// is returned longer than Length.
        /// </summary>
        private byte[] getBytesFromASCII(String text, Boolean NullTermination, int Length)
        {
            List<byte> res = new List<byte>();
            res.AddRange(Encoding.ASCII.GetBytes(text));
            if (NullTermination)
                res.Add(0);
            while (res.Count < Length)
                res.Add(0x00);
            return res.ToArray();
        }

        /// <summary>
        /// Shared hex formatter that Create uses for the CRC text, the product code text and the
        /// record lines.
        /// </summary>
        clsHexFunctions myHexFunctions =new clsHexFunctions();
        #region Wertebestimmung
        /// <summary>
        /// Locked-rotor limit in sensor counts: 32767 * nominal * fraction / reference. With the
        /// defaults, 32767 * 0.7 * 0.5 / 3.3 = 3475.3, truncated to 3475.
        /// </summary>
        private int SR_OVERCURRENT1_1()
        {
            return (int)(32767 * (NominalCurrent * this._I2tLockedRotorShutdownCurrent / ReferenceCurrent));
        }
        /// <summary>
        /// Operating limit with the same scaling: 32767 * 0.7 * 1.0 / 3.3 gives 6950.
        /// </summary>
        private int SR_OVERCURRENT1_2()
        {
            return (int)(32767 * (NominalCurrent * this._I2tOperationShutdownCurrent / ReferenceCurrent));
        }

        /// <summary>
        /// Accepts results up to 31128, about 95 % of 32767. Above that it throws, so the clamped
        /// value is never returned and Create stops. The percentage in the message is 100 / nominal
        /// * (reference / 1.6454), which is 287 for the defaults.
        /// </summary>
        private int SR_OVERCURRENT1_1_SQRT3()
        {
            int res = SR_OVERCURRENT1_1();
            if (res > 31128)
            {
                res = 31128;
                throw new InvalidDataException("s32CurrentLimit1_1 wurde auf 95% Messbreich begrenzt! Max. mögliche Abschaltung bei Blockierung bei Bemessungsstrom " + NominalCurrent.ToString("0.00") + "A und Referenzstrom " + ReferenceCurrent.ToString("0.00") + "A von I2tLockedRotorShutdownCurrent " + (100 / NominalCurrent * (ReferenceCurrent / 1.6454)).ToString("0") + "%");
            }
            return res;
        }
        private int SR_OVERCURRENT1_2_SQRT3()
        {
            int res = SR_OVERCURRENT1_2();
            if (res > 31128)
            {
                res = 31128;
                throw new InvalidDataException("s32CurrentLimit1_2 wurde auf 95% Messbreich begrenzt! Max. mögliche Abschaltung im Normalbetrieb bei Bemessungsstrom " + NominalCurrent.ToString("0.00") + "A und Referenzstrom " + ReferenceCurrent.ToString("0.00") + "A von I2tOperationShutdownCurrent " + (100 / NominalCurrent * (ReferenceCurrent / 1.6454)).ToString("0") + "%");
            }
            return res;
        }

        /// <summary>
        /// Peak limit: 32767 * 0.7 * 2.0 / 3.3 = 13901 with the defaults.
        /// </summary>
        private int SR_OVERCURRENT2()
        {
            return (int)(32767 * (NominalCurrent * this._PeakShutdownCurrent / ReferenceCurrent));
        }
        /// <summary>
        /// Same 31128 ceiling and exception as the two I2t limits.
        /// </summary>
        private int SR_OVERCURRENT2_SQRT3()
        {
            Int32 res = SR_OVERCURRENT2();
            if (res > 31128)
            {
                res = 31128;
                throw new InvalidDataException("s32CurrentLimit2 wurde auf 95% Messbreich begrenzt! Abschaltung Peak Strom bei Bemessungsstrom " + NominalCurrent.ToString("0.00") + "A und Referenzstrom " + ReferenceCurrent.ToString("0.00") + "A von PeakShutdownCurrent " + (100 / NominalCurrent * (ReferenceCurrent / 1.6454)).ToString("0") + "%");
            }
            return res;
        }
        /// <summary>
        /// Integer scaling to a 16-bit full range: 65535 * 5 / 1023 = 320 with the defaults. The
        /// int product stays in range only for inputs up to 32768.
        /// </summary>
        private int SR_MOTORVOLTAGE1()
        {
            return 65535 * this.PeakMotorVoltageLowCurrent / ReferenceVoltage;
        }
        /// <summary>
        /// 65535 * 10 / 1023 = 640 by default.
        /// </summary>
        private int SR_MOTORVOLTAGE2()
        {
            return 65535 * this.PeakMotorVoltageHighCurrent / ReferenceVoltage;
        }

        /// <summary>
        /// 65535 * 430 / 1023 = 27546 by default. The reset level below gives 25624.
        /// </summary>
        private int SR_DCOVERVOLT_BAD()
        {
            return 65535 * this.ShutdownOvervoltageThreshold / ReferenceVoltage;
        }
        private int SR_DCOVERVOLT_GOOD()
        {
            return 65535 * this.ShutdownOvervoltageReset / ReferenceVoltage;
        }

        /// <summary>
        /// Temperatures are stored in tenths: 25 K becomes 250, and 105 °C becomes 1050 below.
        /// </summary>
        private int SR_TEMP_MAX_DIFF()
        {
            return (int)(this.MaxTempDiff * 10d);
        }
        private int SR_TEMP_MAX()
        {
            return (int)(this.MaxTemp * 10d);
        }

        /// <summary>
        /// Uses the fraction, not the percent: 32767 * 0.15 = 4915.
        /// </summary>
        private int SR_CURRENT_SUM_TOLERANZ()
        {
            return (int)(32767 * this._ToleranceCurrentSum);
        }
        /// <summary>
        /// Written unscaled: the default 10 goes into the image as 10.
        /// </summary>
        private int SR_DC_VOLTAGE_TEST_TOLERANCE()
        {
            return this.VoltageTestTolerance;
        }

        #endregion

    }
}
