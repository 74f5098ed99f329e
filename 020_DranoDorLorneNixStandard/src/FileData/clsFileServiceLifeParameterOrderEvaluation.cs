/*
 * One order-evaluation entry of 5 bytes: the order in hundredths as 16 bits, the axis as one byte,
 * and the vibration velocity limit in hundredths as 16 bits. An order of 1.5 is stored as 150.
 */
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.FileData
{
    public class clsFileServiceLifeParameterOrderEvaluation : Functions.clsByteConverter
    {
        public float Order { get; set; }
        public AXIS_TYPES Axis { get; set; }
        public float LimitVibrationVelocity { get; set; }


        public enum AXIS_TYPES
        {
            X = 0,
            Y = 1,
            Z = 2
        }

        public byte[] getData()
        {
            System.Collections.Generic.List<byte> _data = new System.Collections.Generic.List<byte>();
            _data.AddRange(getBytes((ushort)(Order * 100)));
            _data.Add((byte)Axis);
            _data.AddRange(getBytes((ushort)(LimitVibrationVelocity * 100)));

            return _data.ToArray();
        }

        public int setDataFromBytes(byte[] value, int start)
        {
            Order = (float)(getUShort(value, start) / 100.0f);
            Axis = (AXIS_TYPES)value[start + 0x0002];
            LimitVibrationVelocity = (float)(getUShort(value, start + 0x0003) / 100.0f);
            // Returns start unchanged, not the end of the entry; the service-life reader advances
            // by 5 itself.
            return start;

        }



    }
}
