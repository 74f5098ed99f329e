using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DranoDor.ModBusBase;

namespace ElbeVex.ModbusConnection
{
    /// <summary>
    /// Buffers, error state, settings and framing helpers shared by the Modbus master and the
    /// simulated slave.
    /// </summary>
    public abstract class ModbusBase
    {
        protected List<byte> send_buffer = new List<byte>();
        protected List<byte> receive_buffer = new List<byte>();
        protected List<byte> send_buffer_save = new List<byte>();
        protected List<byte> receive_buffer_save = new List<byte>();
        protected List<clsBufferTimeStamp> debug_buffer_timestamp = new List<clsBufferTimeStamp>();

        /// <summary>The PDU of the last request, before any framing.</summary>
        protected byte[] send_pdu_save = new byte[0];

        protected Errors error = Errors.NO_ERROR;
        protected ConnectionType connection_type = ConnectionType.TCP_IP;
        protected DeviceType device_type;
        /// <summary>Pause between polls and frames, in ms.</summary>
        protected int interframe_delay = 10;
        /// <summary>Time allowed for a whole reply, in ms.</summary>
        protected int rx_timeout = 1000;
        protected ushort transaction_id;

        static ModbusBase()
        {
            // Device text is code page 1252, which .NET only knows through this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public Errors Error => error;

        public ushort TransactionId => transaction_id;

        public byte[] GetSendPDU => (byte[])send_pdu_save.Clone();

        public int RxTimeout
        {
            get => rx_timeout;
            set => rx_timeout = value;
        }

        /// <summary>Starts a new request: empties send_buffer and takes the next transaction id.</summary>
        public void InitTCPUDPMasterMessage()
        {
            send_buffer.Clear();
            transaction_id++;
        }

        /// <summary>
        /// Puts the MBAP header in front of the PDU: transaction id, protocol id 0, length (unit id
        /// plus PDU bytes) and unit id.
        /// </summary>
        protected void BuildMBAPHeader(byte unit_id, ushort msg_len)
        {
            send_buffer.InsertRange(0, GetBytes(transaction_id).Concat(new byte[] { 0, 0 }).Concat(GetBytes(msg_len)).Append(unit_id));
        }

        /// <summary>Big-endian, as Modbus sends it.</summary>
        public static ushort ToUInt16(byte[] buffer, int index)
        {
            return (ushort)((buffer[index] << 8) | buffer[index + 1]);
        }

        /// <summary>Big-endian, as Modbus sends it.</summary>
        protected static byte[] GetBytes(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>Each byte as two upper-case hex characters (Modbus ASCII).</summary>
        protected static byte[] GetASCIIBytesFromBinaryBuffer(byte[] buffer)
        {
            return Encoding.ASCII.GetBytes(Convert.ToHexString(buffer));
        }

        protected static byte[] GetBinaryBufferFromASCIIBytes(byte[] buffer)
        {
            return Convert.FromHexString(Encoding.ASCII.GetString(buffer));
        }

        /// <summary>The text of an error from the Language resources, with its detail where one exists.</summary>
        public string GetErrMsgString(Errors err)
        {
            // The resource keys say SLAVE where the enum says SERVER.
            string key = err.ToString().Replace("SERVER", "SLAVE");
            var resources = DranoDor.ModbusBase.Language.Language.ResourceManager;
            string detail = resources.GetString(key + "_detail", DranoDor.ModbusBase.Language.Language.Culture);
            return (resources.GetString(key, DranoDor.ModbusBase.Language.Language.Culture) ?? key) + (detail == null ? "" : ": " + detail);
        }
    }
}
