namespace DranoDor.ModBusBase
{
    /// <summary>
    /// Data types of a Modbus parameter
    /// </summary>
    public enum MBDaten : int
    {
        /// <summary>
        /// Zero marks no type, so an unset MBDaten reads as MBDaten_NA.
        /// </summary>
        MBDaten_NA = 0,
        MBDaten_UChar = 1,
        MBDaten_Schar = 2,
        MBDaten_UInt = 3,
        MBDaten_SInt = 4,
        MBDaten_ULong = 5,
        MBDaten_SLong = 6,
    }
}
