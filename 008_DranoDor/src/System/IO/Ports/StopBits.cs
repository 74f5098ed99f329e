/*
 * Serial stop-bit counts; None is 0 and OnePointFive is 3.
 */
namespace System.IO.Ports
{
    using System.Runtime.CompilerServices;

    public enum StopBits
    {
        None,
        One,
        Two,
        OnePointFive
    }
}
