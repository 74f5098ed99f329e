/*
 * Converts three grease service life values to and from 10 bytes through the inherited big-endian
 * converters. FactorBearingType is stored at +0 as a 2-byte count of thousands.
 * GreaseOperatingPositionV follows at +2 and GreaseOperatingPositionH at +6, 4 bytes each.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.SharedData
{
    public class clsGreaseServiceLifePoint : clsByteConverter
    {
        public UInt32 FactorBearingType { get; set; }
        public UInt32 GreaseOperatingPositionV { get; set; }
        public UInt32 GreaseOperatingPositionH { get; set; }
        public byte[] getBytes()
        {
            List<byte> temp = new List<byte>();
            // Only whole thousands survive a round trip: 12345 is written as 12 and read back as
            // 12000.
            temp.AddRange(this.getBytes((UInt16)(this.FactorBearingType/1000), ENDIAN.BIG));
            temp.AddRange(this.getBytes(this.GreaseOperatingPositionV, ENDIAN.BIG));
            temp.AddRange(this.getBytes(this.GreaseOperatingPositionH, ENDIAN.BIG));
            return temp.ToArray();
        }
        public void setBytes(byte[] value, int index)
        {
            this.FactorBearingType = this.getUShort(value, index, ENDIAN.BIG)*1000u;
            this.GreaseOperatingPositionV = this.getUInt32(value, index + 2, ENDIAN.BIG);
            this.GreaseOperatingPositionH = this.getUInt32(value, index + 6, ENDIAN.BIG);
        }
    }
}
