using System;
using System.Collections.Generic;
using System.Text;
using DranoDor.LorneNix.Standard.Functions;
using DranoDor.LorneNix.Standard.SharedData;

namespace DranoDor.LorneNix.Standard.FileData
{
    /// <summary>
    /// Airflow table record: a sequence of 24-byte items, followed by a little-endian CRC16.
    /// </summary>
    public class clsFileVolumeFlowCharacteristic : Functions.clsByteConverter
    {
        #region Constructor
        public clsFileVolumeFlowCharacteristic()
        {
            this.Data = new System.Collections.Generic.List<clsFileVolumeFlowCharacteristicItem>();
        }

        public clsFileVolumeFlowCharacteristic(clsFileDataHeader header) : this()
        {
            Header = header;
        }
        #endregion

        #region Properties
        public clsFileDataHeader Header { get; set; }
        public System.Collections.Generic.List<clsFileVolumeFlowCharacteristicItem> Data { get; set; }
        #endregion

        /// <summary>
        /// Generiert das Datenfeld mit der CRC (zB - zum versenden)
        /// </summary>
        /// <returns>byte[] mit den Daten (inkl. CRC)</returns>
        public byte[] getDataWithCRC(ref string CRC)
        {
            System.Collections.Generic.List<byte> _diagData = new System.Collections.Generic.List<byte>();

            //Create Data
            foreach (clsFileVolumeFlowCharacteristicItem obj in Data)
            {
                _diagData.AddRange(obj.getData());
            }

            //CRC berechnen
            ushort _tmp_CRC = Functions.CRC16.Calc(_diagData.ToArray(), 0, _diagData.Count, 0xFFFF);

            Functions.clsHexFunctions hex = new Functions.clsHexFunctions();
            CRC = hex.getHex(_tmp_CRC);

            _diagData.AddRange(System.BitConverter.GetBytes(_tmp_CRC));
           


            return _diagData.ToArray();

        }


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
        /// Wandelt ein Datenfeld, aus einem empfangenen Byte-Array, in die Form einer Volume flow characteristic - Datei um.
        /// </summary>
        /// <param name="value">Empfangenes Byte-Array der Volume flow characteristic Datei (inkl. DataHeader)</param>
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
        /// Wandelt ein Datenfeld, aus einem empfangenen Byte-Array, in die Form einer Volume flow characteristic - Datei um.
        /// </summary>
        /// <param name="value">Empfangenes Byte-Array der Volume flow characteristic Datei (ohne DataHeader)</param>
        /// <param name="header">Datenheader der von der Datei zur Verfügung gestellt wird</param>
        public void setDataFromBytes(byte[] value, clsFileDataHeader header)
        {
            this.Header = header;
            setDataFromBytes(value, header.Offset);
        }

        /// <summary>
        /// Wandelt ein Datenfeld, aus einem empfangenen Byte-Array, in die Form einer Volume flow characteristic - Datei um.
        /// </summary>
        /// <param name="value">Empfangenes Byte-Array der Volume flow characteristic Datei (ohne DataHeader)</param>
        /// <param name="startIndex">Index an dem das Datenfeld beginnt (abhängig von der Version)</param>
        public void setDataFromBytes(byte[] value, int startIndex)
        {
            Data = new System.Collections.Generic.List<clsFileVolumeFlowCharacteristicItem>();

            // The CRC covers everything from startIndex up to the final two bytes.
            ushort _CRC = CRC16.Calc(value, startIndex, value.Length - startIndex - 0x0002, 0xFFFF);
            ushort _msg_CRC = getUShort(value, value.Length - 0x0002, ENDIAN.LITTLE);

            if (_CRC != _msg_CRC)
            {
                throw new System.Exception("Fehler bei öffnen der Datei" + System.Environment.NewLine + System.Environment.NewLine + "Falsche Nutzdaten CRC");
            }


            // Reads items until it reaches the CRC. A trailing part that is not a multiple of 24
            // bytes makes the last read run into the CRC bytes or beyond the array.
            for (; startIndex < value.Length - 0x0002; )
            {
                clsFileVolumeFlowCharacteristicItem _data = new clsFileVolumeFlowCharacteristicItem();
                startIndex = _data.setDataFromBytes(value, startIndex);

                Data.Add(_data);
            }



        }


    }
}
