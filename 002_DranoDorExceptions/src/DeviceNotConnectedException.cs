using System;

namespace DranoDor.Exceptions
{
    /// <summary>
    /// A request met a master that is not connected; the request queue (DranoDor.Communication.COMServer)
    /// reports it in the request's result.
    /// </summary>
    public class DeviceNotConnectedException : Exception
    {
        public DeviceNotConnectedException() : base("The device is not connected.")
        {
        }
    }
}
