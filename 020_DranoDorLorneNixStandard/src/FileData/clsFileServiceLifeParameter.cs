/*
 * Holds service-life parameters and converts them to and from a file made of the shared header
 * plus a binary body ending in a CRC-16. The parameters are temperature coefficient lists, a
 * grease service-life curve, bearing and capacitor figures, and, from data version 1, tolerance
 * values and order evaluations. Reading parses the header and verifies the CRC over everything
 * from Header.Offset to the last two bytes. It then reads fields at fixed positions relative to
 * Offset: 10 ambient coefficients, 4 bearing coefficients, 138 curve points of 10 bytes each, and
 * scalar values from 0x59C. Writing emits the lists at their current lengths followed by the same
 * scalars, so only lists of exactly those sizes land where the reader looks. Temperatures are
 * stored in tenths, and tolerances, orders and velocities in hundredths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.FileData
{
    public class clsFileServiceLifeParameter : Functions.clsByteConverter
    {
        #region Constructor

        /// <summary>
        /// All lists start empty, so getDataWithCRC and OrderEvaluation.Clear work on a new object
        /// without null checks.
        /// </summary>
        public clsFileServiceLifeParameter()
        {
            Header = new clsFileDataHeader();
            CoefficientsAmbientTemperature = new System.Collections.Generic.List<float>();
            CoefficientsBearingTemperature = new System.Collections.Generic.List<float>();
            GreaseServiceLifeCurve = new System.Collections.Generic.List<SharedData.clsGreaseServiceLifePoint>();
            OrderEvaluation = new System.Collections.Generic.List<clsFileServiceLifeParameterOrderEvaluation>();
        }

        public clsFileServiceLifeParameter(clsFileDataHeader header) : this()
        {

            Header = header;
        }
        #endregion

        #region Properties
        public clsFileDataHeader Header { get; set; }
        public System.Collections.Generic.List<float> CoefficientsAmbientTemperature { get; set; }
        public System.Collections.Generic.List<float> CoefficientsBearingTemperature { get; set; }
        public System.Collections.Generic.List<SharedData.clsGreaseServiceLifePoint> GreaseServiceLifeCurve { get; set; }
        public float ReferenceTemperatureGrease { get; set; }

        public float BearingDesign { get; set; }
        public float MiddleBearingDiameter { get; set; }

        public ushort SpecifiedBearingLife { get; set; }
        public ushort SpecifiedCapacitorLife { get; set; }
        public float ReferenceTemperatureCapacitor { get; set; }
        public ushort MinimumLifespan { get; set; }
        public uint LimitLifeTimeCapacitor { get; set; }
        public uint LimitLifeTimeBearing { get; set; }

        public float ToleranceThresholdValue { get; set; }
        public float ToleranceDecrementation { get; set; }



        public EVALUATION_TYPE_OVERALL_EVALUATION EvaluationTypeOverallEvaluation { get; set; }

        /// <summary>
        /// Derived from the list; a count above 255 wraps in the byte cast, so 256 gives 0.
        /// </summary>
        public byte NumberOfOrderEvaluations
        {
            get => (byte)OrderEvaluation.Count;
        }

        public System.Collections.Generic.List<clsFileServiceLifeParameterOrderEvaluation> OrderEvaluation { get; set; }

        /// <summary>
        /// Set both by getDataWithCRC and by a successful read, so it holds the last CRC computed
        /// or verified.
        /// </summary>
        public ushort CRC { get; set; }
        #endregion


        #region Special DataType

        /// <summary>
        /// Written and read as one byte with these values; a byte outside 0 to 2 is still cast to
        /// the enum.
        /// </summary>
        public enum EVALUATION_TYPE_OVERALL_EVALUATION
        {
            OR = 0,
            MAJORITY = 1,
            AND = 2,
        }

        #endregion






        public byte[] getDataWithCRC(ref string sCRC)
        {

            System.Collections.Generic.List<byte> _diagData = new System.Collections.Generic.List<byte>();
            foreach (float _value in CoefficientsAmbientTemperature)
            {
                _diagData.AddRange(getBytes((float)_value));

            }

            foreach (float _value in CoefficientsBearingTemperature)
            {
                _diagData.AddRange(getBytes((float)_value));
            }

            foreach (clsGreaseServiceLifePoint _value in GreaseServiceLifeCurve)
            {
                _diagData.AddRange(_value.getBytes());
            }

            // Scaled to tenths as an unsigned 16-bit value, so 72.5 becomes 725 and anything below
            // a tenth is cut off.
            _diagData.AddRange(getBytes((ushort)(ReferenceTemperatureGrease * 10)));

            _diagData.AddRange(getBytes((float)BearingDesign));
            _diagData.AddRange(getBytes((float)MiddleBearingDiameter));
            _diagData.AddRange(getBytes(SpecifiedBearingLife));
            _diagData.AddRange(getBytes(SpecifiedCapacitorLife));

            _diagData.AddRange(getBytes((ushort)(ReferenceTemperatureCapacitor * 10)));
            _diagData.AddRange(getBytes(MinimumLifespan));

            // Both limits are written with explicit big-endian byte order.
            _diagData.AddRange(getBytes(LimitLifeTimeCapacitor, clsByteConverter.ENDIAN.BIG));
            _diagData.AddRange(getBytes(LimitLifeTimeBearing, clsByteConverter.ENDIAN.BIG));

            // From data version 1 on, the body adds a 16-bit tolerance in hundredths and a
            // one-byte decrement in hundredths (0.25 becomes 25, so the value must stay below
            // 2.56). It then adds the evaluation type, the count byte and 5 bytes per order
            // evaluation.
            if (Header.DataVersion > 0x00)
            {
                _diagData.AddRange(getBytes((ushort)(ToleranceThresholdValue * 100)));
                _diagData.Add((byte)(ToleranceDecrementation * 100));
                _diagData.Add((byte)EvaluationTypeOverallEvaluation);
                _diagData.Add(NumberOfOrderEvaluations);

                foreach (clsFileServiceLifeParameterOrderEvaluation _value in OrderEvaluation)
                {
                    _diagData.AddRange(_value.getData());
                }
            }

            // CRC-16 with start value 0xFFFF over the whole body; it is stored in CRC, returned as
            // hex through sCRC and appended as the last two bytes.
            CRC = Functions.CRC16.Calc(_diagData.ToArray(), 0, _diagData.Count, 0xFFFF);

            Functions.clsHexFunctions hex = new Functions.clsHexFunctions();
            sCRC = hex.getHex(CRC);

            _diagData.AddRange(System.BitConverter.GetBytes(CRC));

            return _diagData.ToArray();
        }


        /// <summary>
        /// Header first, then zero padding up to Header.Offset, then the body with its CRC.
        /// </summary>
        public byte[] getDataWithHeaderAndCRC(ref string CrcHeader, ref string CrcData)
        {
            System.Collections.Generic.List<byte> _data = new System.Collections.Generic.List<byte>();

            _data.AddRange(Header.getHeaderWithCRC(ref CrcHeader));

            while (_data.Count < Header.Offset)
            {
                _data.Add(0x00);
            }

            _data.AddRange(getDataWithCRC(ref CrcData));

            return _data.ToArray();
        }


        /// <summary>
        /// Wandelt ein Datenfeld, aus einem empfangenen Byte-Array, in die Form einer Service Life Parameter Datei um.
        /// </summary>
        /// <param name="value">Empfangenes Byte-Array der Service Life Parameter Datei (inkl. DataHeader)</param>
        public void setDataFromBytes(byte[] value)
        {
            //Datei Daten vorbereiten
            Header = new clsFileDataHeader();

            //Header Daten holen
            Header.setDataFromBytes(value);

            //Datei Daten holen                     
            setDataFromBytes(value, Header);
        }



        /// <summary>
        /// Wandelt ein Datenfeld, aus einem empfangenen Byte-Array, in die Form einer Service Life Parameter Datei um.
        /// </summary>
        /// <param name="value">Empfangenes Byte-Array der Service Life Parameter Datei (ohne DataHeader)</param>
        /// <param name="header">Datenheader der von der Datei zur Verfügung gestellt wird</param>
        public void setDataFromBytes(byte[] value, clsFileDataHeader header)
        {
            Header = header;

            // Unlike the production record, the CRC covers the whole array from Offset up to the
            // final two bytes, which hold the stored CRC in little-endian order. A mismatch throws
            // before any property changes.
            ushort _CRC = CRC16.Calc(value, header.Offset, value.Length - header.Offset - 0x0002, 0xFFFF);
            ushort _msg_CRC = getUShort(value, value.Length - 0x0002, ENDIAN.LITTLE);

            if (_CRC != _msg_CRC)
            {                
                throw new System.Exception("Fehler bei öffnen der Datei" + System.Environment.NewLine + System.Environment.NewLine + "Falsche Nutzdaten CRC");
            }

            CRC = _CRC;

            System.Collections.Generic.List<float> CoefficentAmbientTemperature = new System.Collections.Generic.List<float>();
            // i runs 0, 4, ..., 36, so ten floats are read from body bytes 0x00 to 0x27.
            for (int i = 0x0000; i < 0x0027; i = i + 0x0004)
            {
                CoefficentAmbientTemperature.Add(getFloat(value, i + header.Offset));
            }
            CoefficientsAmbientTemperature = CoefficentAmbientTemperature;

            System.Collections.Generic.List<float> Coefficents = new System.Collections.Generic.List<float>();
            // i runs 40, 44, 48, 52, so four floats are read from body bytes 0x28 to 0x37.
            for (int i = 0x0028; i < 0x0037; i = i + 0x0004)
            {
                Coefficents.Add(getFloat(value, i + header.Offset));
            }
            CoefficientsBearingTemperature = Coefficents;


            //Grease Starting Value

            System.Collections.Generic.List<SharedData.clsGreaseServiceLifePoint> GreaseServiceLifeCurveTmp = new System.Collections.Generic.List<SharedData.clsGreaseServiceLifePoint>();
            // A point starts every 10 bytes from 0x38, and the last one starts at 0x592. That
            // gives 138 points ending at 0x59B, just before the grease reference temperature.
            for (int i = 0x0038; i < 0x598; i = i + 0x0A)
            {
                SharedData.clsGreaseServiceLifePoint _data = new SharedData.clsGreaseServiceLifePoint();
                _data.setBytes(value, i + header.Offset);

                GreaseServiceLifeCurveTmp.Add(_data);
            }
            GreaseServiceLifeCurve = GreaseServiceLifeCurveTmp;




            // Fixed positions continue from 0x59C; both reference temperatures are stored in
            // tenths and divided by 10, so 725 gives 72.5.
            ReferenceTemperatureGrease = getUShort(value, 0x059C + header.Offset) / 10f;
            BearingDesign = getFloat(value, 0x059E + header.Offset);
            MiddleBearingDiameter = getFloat(value, 0x05A2 + header.Offset);
            SpecifiedBearingLife = getUShort(value, 0x05A6 + header.Offset);
            SpecifiedCapacitorLife = getUShort(value, 0x05A8 + header.Offset);
            ReferenceTemperatureCapacitor = getUShort(value, 0x05AA + header.Offset) / 10f;
            MinimumLifespan = getUShort(value, 0x05AC + header.Offset);

            //Check Length:: value.Length -2 ist die CRC, vorher oder nachher dazwischen alles ist Spare & CRC
            if (checkLength(value, 4, 0x05B2 + header.Offset) == true)
            {
                // Both limits are read only when the second one ends before the CRC, which needs
                // at least 0x5B6 + Offset + 2 bytes (1488 with Offset 24). Otherwise they keep
                // their previous values, which are 0 on a new object.
                LimitLifeTimeCapacitor = getUInt32(value, 0x05AE + header.Offset);
                LimitLifeTimeBearing = getUInt32(value, 0x05B2 + header.Offset);
            }

           

            // The version-1 fields follow at 0x5B6 with no length check, so an array too short for
            // them throws an IndexOutOfRangeException.
            if (header.DataVersion > 0x00)
            {
                ToleranceThresholdValue = getUShort(value, 0x05B6 + header.Offset) / 100f;
                ToleranceDecrementation = ((float)value[0x05B8 + header.Offset]) / 100;
                EvaluationTypeOverallEvaluation = (EVALUATION_TYPE_OVERALL_EVALUATION)value[0x05B9 + header.Offset];

                //value[0x05BA] - gleich wie in der Liste

                OrderEvaluation.Clear();
                // The count byte at 0x5BA gives the number of 5-byte entries starting at 0x5BB;
                // with a count of 2 they start at 0x5BB and 0x5C0, plus Offset. The list is
                // cleared first so entries do not pile up across repeated reads.
                for (int index = 0x00; index < value[0x05BA + header.Offset] * 5; index = index + 5)
                {
                    clsFileServiceLifeParameterOrderEvaluation _dataOrderEvaluation = new clsFileServiceLifeParameterOrderEvaluation();
                    _dataOrderEvaluation.setDataFromBytes(value, 0x05BB + header.Offset + index);
                    OrderEvaluation.Add(_dataOrderEvaluation);
                }
            }


            
            

        }


        /// <summary>
        /// Returns true when byteLength bytes starting at startIndex end at or before the two final
        /// CRC bytes.
        /// </summary>
        private bool checkLength(byte[] array, int byteLength, int startIndex)
        {
            if (array.Length - 2 < byteLength + startIndex)
            {
                return false;
            }

            return true;
        }







    }
}
