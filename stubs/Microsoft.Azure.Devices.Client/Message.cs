// Stand-in for Microsoft.Azure.Devices.Client (the Azure IoT Hub device SDK, not served): the message
// and direct-method types the gateway (004) and the app use with the DeviceClient stand-in.
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    /// <summary>
    /// A device-to-cloud event or a cloud-to-device message.
    /// </summary>
    public sealed class Message : IDisposable
    {
        private readonly byte[] _bytes;

        public Message(byte[] byteArray)
        {
            _bytes = byteArray;
        }

        public string ContentType { get; set; }

        public string ContentEncoding { get; set; }

        /// <summary>
        /// Acknowledges a received message to the hub.
        /// </summary>
        internal Func<CancellationToken, Task> Acknowledge { get; set; }

        public byte[] GetBytes()
        {
            return _bytes;
        }

        public void Dispose()
        {
        }
    }

    public sealed class MethodRequest
    {
        public MethodRequest(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public byte[] Data { get; }

        public string DataAsJson => Data == null ? null : Encoding.UTF8.GetString(Data);
    }

    public sealed class MethodResponse
    {
        public MethodResponse(int status)
        {
            Status = status;
        }

        public MethodResponse(byte[] result, int status) : this(status)
        {
            Result = result;
        }

        public byte[] Result { get; }

        public int Status { get; }
    }
}
