/*
 * One 24-byte volume-flow entry: a 4-byte current followed by five 16-bit speeds and five 16-bit
 * airflow values. clsFileVolumeFlowCharacteristic reads these entries back to back until the two
 * CRC bytes. It uses the index that setDataFromBytes returns as the start of the next entry.
 */
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.FileData
{
    public class clsFileVolumeFlowCharacteristicItem : Functions.clsByteConverter
    {
        public clsFileVolumeFlowCharacteristicItem()
        {
            Speed = new ushort[5];
            Airflow = new ushort[5];
        }

        public float Current { get; set; }

        public ushort[] Speed { get; set; }

        public ushort[] Airflow { get; set; }

        /// <summary>
        /// Writes as many values as the arrays hold, while the reader always takes five of each, so
        /// only arrays of length 5 keep the 24-byte entry size.
        /// </summary>
        public byte[] getData()
        {
            System.Collections.Generic.List<byte> _data = new System.Collections.Generic.List<byte>();

            _data.AddRange(getBytesFromSingle(Current));

            foreach (ushort _value in Speed)
            {
                _data.AddRange(getBytes(_value));
            }

            foreach (ushort _value in Airflow)
            {
                _data.AddRange(getBytes(_value));
            }

            return _data.ToArray();
        }


        public int setDataFromBytes(byte[] value, int start)
        {
            Current = getFloat(value, start);
            start = start + 0x0004;

            for (int c = 0x0000; c < 5; c++)
            {
                Speed[c] = getUShort(value, start);
                start = start + 0x0002;
            }

            for (int c = 0x0000; c < 5; c++)
            {
                Airflow[c] = getUShort(value, start);
                start = start + 0x0002;
            }

            // Returns start + 24, the first byte after this entry.
            return start;

        }
    }
}
