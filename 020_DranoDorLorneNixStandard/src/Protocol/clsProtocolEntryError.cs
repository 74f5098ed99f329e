/*
 * Holds one slot of a layout 1 error block: a 2-byte error code and a 2-byte reference, both
 * stored as Int32.
 */
using System;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolEntryError
    {
        public clsProtocolEntryError()
        {

        }
        public clsProtocolEntryError(Int32 code, Int32 reference) : this()
        {
            this.ErrorCode = code;
            this.ErrorReference = reference;
        }

        public Int32 ErrorCode { get; set; }
        public Int32 ErrorReference { get; set; }
    }
}
