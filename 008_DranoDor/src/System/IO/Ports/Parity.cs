/*
 * Serial parity options, numbered None = 0 through Space = 4.
 */
namespace System.IO.Ports
{
    using System.Runtime.CompilerServices;

    public enum Parity
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
}
