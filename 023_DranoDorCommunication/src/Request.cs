using System;
using System.Reactive.Subjects;
using DranoDor.DeviceMenu.Models;
using DranoDor.ModbusBase;

namespace DranoDor.Communication
{
    /// <summary>
    /// One request for the device, queued on a COMServer, which answers it with one Result on
    /// ModbusResponse (a late subscriber still gets it).
    /// </summary>
    public class Request
    {
        public enum RequestType
        {
            ModbusRead,
            ModbusWrite,
            TryConnect,
            TryDisconnect,
            ReadRegister,
            /// <summary>Unlock with the PIN, or with the PIN as network key and the serial number.</summary>
            AddDevice,
            StartAutoAddressing,
            ReadDeviceIdentification,
            /// <summary>A raw PDU, or the first file that matches a name filter.</summary>
            ReadPDU,
            /// <summary>Writes a file to the device.</summary>
            Statistic,
            BootloaderCommand,
            Read = ModbusRead,
            Write = ModbusWrite
        }

        /// <summary>The Modbus function code where there is one.</summary>
        public enum FunctionType
        {
            Modbus = 0,
            ReadDiscreteInputs = 2,
            ReadHoldingRegisters = 3,
            ReadInputRegisters = 4,
            WriteMultipleRegisters = 16,
            Read_Device_Identification = 43,
            // Vendor requests, beyond the byte range of function codes.
            /// <summary>The bootloader command request (0x67 0x55 0xA0).</summary>
            BootloaderCommandReset = 0x100,
            /// <summary>Starts a file on the device (file transfer, 0x67 0x14 0x08).</summary>
            BootloaderCommandLoadHoldingRegisterbject
        }

        private readonly AsyncSubject<Result> response = new AsyncSubject<Result>();

        public Request()
        {
        }

        public Request(byte unitId, RequestType type)
        {
            UnitId = unitId;
            Type = type;
        }

        public Request(byte unitId, RequestType type, COMServer.ConnectionTechnology technology) : this(unitId, type)
        {
        }

        public Request(byte unitId, RequestType type, COMServer.ConnectionTechnology technology, byte startAddress) : this(unitId, type, technology)
        {
            CountOrValue = startAddress;
        }

        public Request(byte unitId, RequestType type, ushort pin, string serialNumber) : this(unitId, type)
        {
            CountOrValue = pin;
            Name = serialNumber;
        }

        public Request(byte unitId, RequestType type, byte[] pdu) : this(unitId, type)
        {
            Data = pdu;
        }

        /// <summary>Reads the block of a device menu (FC 3 or 4).</summary>
        public Request(byte unitId, ModbusFunction function)
            : this(unitId, RequestType.ModbusRead, (FunctionType)function.FunctionCode, (ushort)function.StartAddress, (ushort)function.RegisterCount)
        {
        }

        private Request(byte unitId, RequestType type, FunctionType function) : this(unitId, type)
        {
            Function = function;
        }

        public Request(byte unitId, RequestType type, FunctionType function, ReadDeviceIdCode deviceIdCode, byte objectId) : this(unitId, type, function)
        {
            DeviceIdCode = deviceIdCode;
            ObjectId = objectId;
        }

        /// <summary>A read of count registers, a write of one value, or a bootloader command.</summary>
        public Request(byte unitId, RequestType type, FunctionType function, ushort startOrAddress, ushort countOrValue) : this(unitId, type, function)
        {
            StartOrAddress = startOrAddress;
            CountOrValue = countOrValue;
        }

        public Request(byte unitId, RequestType type, FunctionType function, ushort startAddress, ushort[] values) : this(unitId, type, function)
        {
            StartOrAddress = startAddress;
            Values = values;
        }

        public Request(byte unitId, RequestType type, FunctionType function, byte[] data, string fileName) : this(unitId, type, function)
        {
            Data = data;
            Name = fileName;
        }

        /// <summary>A file name, or a name filter such as "*.100".</summary>
        public Request(byte unitId, RequestType type, FunctionType function, string fileName) : this(unitId, type, function)
        {
            Name = fileName;
        }

        public Request(byte unitId, RequestType type, FunctionType function, ushort command) : this(unitId, type, function)
        {
            CountOrValue = command;
        }

        public RequestType Type { get; set; }
        public FunctionType Function { get; set; }
        public byte UnitId { get; set; }
        public ushort StartOrAddress { get; set; }
        /// <summary>Register count, value, PIN, command or start address, by type.</summary>
        public ushort CountOrValue { get; set; }
        public ushort[] Values { get; set; }
        public byte[] Data { get; set; }
        /// <summary>File name, name filter or serial number, by type.</summary>
        public string Name { get; set; }
        public ReadDeviceIdCode DeviceIdCode { get; set; }
        public byte ObjectId { get; set; }

        /// <summary>Told the progress of a file transfer: a text and the part done (0 to 1).</summary>
        public Action<string, double> Progress { get; set; }

        public IObservable<Result> ModbusResponse => response;

        internal void Answer(Result result)
        {
            response.OnNext(result);
            response.OnCompleted();
        }
    }
}
