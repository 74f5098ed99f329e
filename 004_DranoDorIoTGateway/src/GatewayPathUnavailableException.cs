using System;

namespace DranoDor.IoT.Gateway
{
    /// <summary>
    /// A gateway device between master and target could not reach the target (Modbus exception
    /// 0x0A, gateway path unavailable).
    /// </summary>
    public class GatewayPathUnavailableException : Exception
    {
        public GatewayPathUnavailableException()
        {
        }

        public GatewayPathUnavailableException(string message) : base(message)
        {
        }
    }
}
