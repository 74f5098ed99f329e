/*
 * Holds one parsed protocol entry. Which fields are filled depends on the layout clsProtocolData
 * used: layout 1 sets WarningCode and ErrorLog, and layout 2 sets ErrorCode, ErrorCount and
 * Checksum. Both layouts set Type, Name, OperatingSeconds, LogCount and Entrys. The constructors
 * chain, each one adding a single field to the previous one, and the warningCode parameter is 16
 * bits wide although the property holds 32.
 */
using DranoDor.LorneNix.Standard.Functions;
using System;
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolDataEntry
    {
        public clsProtocolDataEntry()
        {
            this.Entrys = new List<clsProtocolEntryItem>();
            this.ErrorLog = new List<clsProtocolEntryError>();
        }
        public clsProtocolDataEntry(PROTOCOL_ENTRY_TYPE type) : this()
        {
            this.Type = type;
        }
        public clsProtocolDataEntry(PROTOCOL_ENTRY_TYPE type, UInt16 warningCode) : this(type)
        {
            this.WarningCode = warningCode;
        }
        public clsProtocolDataEntry(PROTOCOL_ENTRY_TYPE type, UInt16 warningCode, UInt32 operatingSeconds) : this(type, warningCode)
        {
            this.OperatingSeconds = operatingSeconds;
        }
        public clsProtocolDataEntry(PROTOCOL_ENTRY_TYPE type, UInt16 warningCode, UInt32 operatingSeconds, Int32 logCount) : this(type, warningCode, operatingSeconds)
        {
            this.LogCount = logCount;
        }
        /// <summary>
        /// Replaces the empty list with the caller's list object, so changes made through either
        /// reference show in both.
        /// </summary>
        public clsProtocolDataEntry(PROTOCOL_ENTRY_TYPE type, UInt16 warningCode, UInt32 operatingSeconds, Int32 logCount, List<clsProtocolEntryItem> entrys) : this(type, warningCode, operatingSeconds, logCount)
        {
            this.Entrys = entrys;
        }

        public PROTOCOL_ENTRY_TYPE Type { get; set; }
        public UInt32 WarningCode { get; set; }
        public UInt32 ErrorCode { get; set; }
        public UInt32 ErrorCount { get; set; }
        public UInt32 OperatingSeconds { get; set; }
        /// <summary>
        /// Number of item descriptors read from the record. In layout 1, pairs with type 0 are
        /// counted here but get no item in Entrys.
        /// </summary>
        public Int32 LogCount { get; set; }
        public List<clsProtocolEntryItem> Entrys { get; set; }
        public List<clsProtocolEntryError> ErrorLog { get; set; }

        public String Name { get; set; }
        public UInt16 Checksum { get; set; }
    }
}
