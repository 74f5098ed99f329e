/*
 * Represents a creation time as separate year, month, day, hour, minute and second fields and
 * converts it to and from an 8-byte record. The record holds a little-endian 16-bit year, five
 * single bytes and one trailing zero.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.FileData.Menu
{
    public class clsFileMenuTimeStamp : clsByteConverter
    {

        /// <summary>
        /// Defaults to the current local time; no time zone and no fraction of a second is kept.
        /// </summary>
        public clsFileMenuTimeStamp()
        {
            DateTime start = DateTime.Now;
            this.Year = (ushort)start.Year;
            this.Month = (byte)start.Month;
            this.Day = (byte)start.Day;
            this.Hour = (byte)start.Hour;
            this.Minute = (byte)start.Minute;
            this.Second = (byte)start.Second;
        }
        public UInt16 Year { get; set; } 
        public byte Month { get; set; }
        public byte Day { get; set; }
        public byte Hour { get; set; }
        public byte Minute { get; set; }
        public byte Second { get; set; }
        /// <summary>
        /// Reads 7 bytes from start; the eighth, which getBytes writes as zero, is ignored.
        /// </summary>
        public void setBytes(byte[] value, int start)
        {
            this.Year = getUShort(value, 0 + start, ENDIAN.LITTLE);
            this.Month = value[2 + start];
            this.Day = value[3 + start];
            this.Hour = value[4 + start];
            this.Minute = value[5 + start];
            this.Second = value[6 + start];
        }
        public byte[] getBytes()
        {
            List<byte> answ = new List<byte>();
            answ.AddRange(getBytes(this.Year, ENDIAN.LITTLE));
            answ.Add(this.Month);
            answ.Add(this.Day);
            answ.Add(this.Hour);
            answ.Add(this.Minute);
            answ.Add(this.Second);
            answ.Add(0);
            return answ.ToArray();
        }
        /// <summary>
        /// Formats as yyyy-MM-dd HH:mm:ss with zero padding, so Month 3 and Second 7 render as 03
        /// and 07.
        /// </summary>
        public override string ToString()
        {
            return Year.ToString("0000") + "-" + Month.ToString("00") + "-" + Day.ToString("00") + " " 
                + Hour.ToString("00") + ":" + Minute.ToString("00") + ":" + Second.ToString("00");
        }
    }
}
