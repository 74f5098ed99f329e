using System;
using System.Collections.Generic;
using DranoDor.ModbusBase;

namespace DranoDor.Communication
{
    /// <summary>What a COMServer answers to one Request.</summary>
    public class Result
    {
        public Result(Request request)
        {
            Request = request;
        }

        public Request Request { get; }
        public bool Success { get; set; }
        public Errors Error { get; set; }
        /// <summary>Why it failed: DeviceNotConnectedException, a ModbusException or what the master threw.</summary>
        public Exception Exception { get; set; }
        /// <summary>The registers read.</summary>
        public List<ushort> Data { get; set; }
        /// <summary>The first register read, or the number a request answers.</summary>
        public ushort Value { get; set; }
        /// <summary>A reply PDU or a file.</summary>
        public byte[] DataArray { get; set; }
        /// <summary>Device identification objects by object id.</summary>
        public Dictionary<byte, string> DataDict { get; set; }
    }
}
