/*
 * Holds one 10-byte fault event from a layout 3 record: event number, fault type and state,
 * operating seconds and the stored checksum. Only records that passed their CRC check become
 * events.
 */
using System;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolDataEvent
    {
        public clsProtocolDataEvent()
        {
        }
        public clsProtocolDataEvent(PROTOCOL_FAULT_TYPE type, PROTOCOL_FAULT_STATE state) : this()
        {
            this.FaultType = type;
            this.FaultState = state;
        }


       
        public UInt16 EventNumber { get; set; }
        public PROTOCOL_FAULT_TYPE FaultType { get; set; }
        public PROTOCOL_FAULT_STATE FaultState { get; set; }
        public UInt32 OperatingSeconds { get; set; }
        public UInt16 Checksum { get; set; }
    }
}
