/*
 * Wraps a protocol data entry for one row of an error list and passes its name, codes, operating
 * seconds and type (as text) straight through.
 */
using System;
using DranoDor.LorneNix.Standard.Protocol;

namespace QuabeTro.ViewModels
{
    public class ExtendedErrorLogCellViewModel : BaseViewModel
    {
        

        public ExtendedErrorLogCellViewModel(clsProtocolDataEntry protocolDataEntry) : base("Error")
        {
            ProtocolDataEntry = protocolDataEntry;
        }

        public clsProtocolDataEntry ProtocolDataEntry { get; }
        /// <summary>
        /// Each getter reads the stored entry on every access, so a null entry only throws when one
        /// of these getters is read.
        /// </summary>
        public string Name => ProtocolDataEntry.Name;
        public UInt32 ErrorCode => ProtocolDataEntry.ErrorCode;
        public UInt32 OperatingSeconds => ProtocolDataEntry.OperatingSeconds;
        public UInt32 WarningCode => ProtocolDataEntry.WarningCode;
        public string Type => ProtocolDataEntry.Type.ToString();
    }
}
