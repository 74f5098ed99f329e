/*
 * Record attribute flags; the protocol header sets WriteProtection from bit 0 of byte 2.
 */
namespace DranoDor.LorneNix.Standard.SharedData
{
    public class clsRecordAttributes
    {
        public byte WriteProtection { get; set; }
        public byte RecordType { get; set; }
    }
}
