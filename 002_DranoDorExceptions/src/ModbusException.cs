/*
 * Turns a failed Modbus exchange into an exception and formats it as a multi-line text report. The
 * constructor that takes a ModbusMaster captures its send buffer, error, transaction id and
 * encryption flag. ToString reads the first buffer byte as the function type and the following
 * bytes as a 16-bit subfunction, then adds the address and value fields and an error message.
 * WrongProtocolIdException only adds constructors.
 */
using System;
using System.Runtime.Serialization;
using ElbeVex.ModbusConnection;

namespace DranoDor.Exceptions
{
    public class ModbusException : Exception
    {
        public int UnitId { get; set; }
        public int ModbusCode { get; set; }
        public int TransactionId { get; set; }
        public int ProtocolId { get; set; }
        public int MessageLength { get; set; }
        public ModbusMaster ModbusMaster { get; }
        public string ModbusError { get; set; }
        public byte[] Sendbuffer { get; }
        public int FtpMode { get; set; }
        public int RegisterAddress { get; set; }
        public int RegisterValue { get; set; }
        public int StartAddress { get; set; }
        public int Count { get; set; }
        public bool Encrypted { get; set; }

        private readonly Errors error;

        public ModbusException()
        {

        }

        /// <summary>
        /// modbusMaster must be non-null, because it is dereferenced without a check.
        /// </summary>
        public ModbusException(ModbusMaster modbusMaster)
        {
            ModbusMaster = modbusMaster;
            Sendbuffer = modbusMaster.GetSendPDU;
            ModbusError = modbusMaster.Error.ToString();
            // Kept as the enum so ToString can ask the master for its message text.
            error = modbusMaster.Error;
            TransactionId = modbusMaster.TransactionId;
            Encrypted = modbusMaster.Encrypted;
        }

        public ModbusException(string modbusError) : base(modbusError)
        {
            ModbusError = modbusError;
        }

        public ModbusException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ModbusException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override string ToString()
        {
            string errDetails = "";

            // Only the ModbusMaster constructor sets Sendbuffer, so exceptions built from a string
            // or an inner exception skip these two lines.
            if (Sendbuffer != null && Sendbuffer.Length != 0)
            {
                var functionType = (ModbusCodes)Sendbuffer[0];
                var subFunction = ModbusMaster.ToUInt16(Sendbuffer, 1);

                errDetails += "FunctionType:             " + functionType + "\n";
                errDetails += "SubFunction:              " + subFunction + "\n";
            }
            // These print 0 unless the caller sets RegisterAddress or RegisterValue after
            // construction.
            errDetails += "Start or Adress:          " + RegisterAddress + "\n";
            errDetails += "Count or Value:           " + RegisterValue + "\n";
            // ModbusMaster and error are set together, so the stored enum is used only when it was
            // actually captured.
            errDetails += "Error Message: " + (ModbusMaster != null ? ModbusMaster.GetErrMsgString(error) : ModbusError) + "\n";

            return errDetails;
        }
    }

    public class WrongProtocolIdException : ModbusException
    {
        public WrongProtocolIdException()
        {

        }

        public WrongProtocolIdException(string message) : base(message)
        {

        }

        public WrongProtocolIdException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WrongProtocolIdException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
