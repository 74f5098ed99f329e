/*
 * Holds an event number, an error type and state kept as raw bytes, and operating seconds. Unlike
 * clsProtocolDataEvent, the type and state are not mapped to enums.
 */
using System;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolDataValue
    {
        public clsProtocolDataValue()
        {
        }
        public clsProtocolDataValue(byte type, byte state) :this()
        {
            this.ErrorType = type;
            this.ErrorState = state;
        }


        public Int32 Event { get; set; }
        public Byte ErrorType { get; set; }
        public Byte ErrorState { get; set; }

        public UInt32 OperatingSeconds { get; set; }
    }
}
