/*
 * Serial flow-control modes: none, XON/XOFF, RTS, or both.
 */
namespace System.IO.Ports
{
    using System.Runtime.CompilerServices;

    public enum Handshake
    {
        None,
        XOnXOff,
        RequestToSend,
        RequestToSendXOnXOff
    }
}
