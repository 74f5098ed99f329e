using System.Collections.Generic;
using E = ElbeVex.ModbusConnection;

namespace DranoDor.ModbusBase
{
    /// <summary>
    /// The lowercase master API as a thin layer over the ElbeVex master, which holds the framing and
    /// the requests. A transport overrides either the lowercase members (connect, disconnect, send,
    /// receiveByte) or the PascalCase ones; each pair calls the other.
    /// </summary>
    public abstract class ModbusMaster : E.ModbusMaster
    {
        public virtual void connect() => Connect();
        public virtual void disconnect() => Disconnect();
        /// <summary>Sends the framed send_buffer; the argument is not used.</summary>
        protected virtual void send(byte data) => Send();
        /// <summary>-1 means no byte yet.</summary>
        protected virtual int receiveByte() => ReceiveByte();
        public override void Connect() => connect();
        public override void Disconnect() => disconnect();
        protected override void Send() => send(0);
        protected override int ReceiveByte() => receiveByte();
        protected override byte[] ExternalQuery(byte[] data, ref E.Errors state) => throw new System.NotSupportedException();

        public new Errors Error { get => (Errors)error; set => error = (E.Errors)value; }
        public new bool Connected { get => connected; set => connected = value; }

        public void addSendBuffer(byte data) => send_buffer.Add(data);
        public void addRangeSendBuffer(byte[] data) => send_buffer.AddRange(data);
        public void clearSendBuffer() => send_buffer.Clear();
        public byte[] getBytes(ushort value) => GetBytes(value);
        public ushort toUInt16(byte[] buffer, int index) => ToUInt16(buffer, index);
        /// <summary>Frames and sends the PDU in send_buffer; len counts the unit id and the PDU bytes.</summary>
        public void query(byte unit_id, ushort len) => Query(unit_id, len);
        /// <summary>The reply PDU: index 0 is the function code.</summary>
        public byte[] getReceiveBuffer => receive_buffer.ToArray();
        public int getReceiveBufferLength => receive_buffer.Count;
        public byte[] convertFromUTF8toANSIByteArray(string data) => ConvertFromTF8toANSIByteArray(data);
        public string convertFromByteArrayToUTF8(byte[] data) => ConvertFromByteArrayToUTF8(data);

        public bool[] readCoils(byte unit_id, ushort start_address, ushort len) => ReadCoils(unit_id, start_address, len);
        public bool[] readDiscreteInputs(byte unit_id, ushort start_address, ushort len) => ReadDiscreteInputs(unit_id, start_address, len);
        public ushort[] readHoldingRegisters(byte unit_id, ushort start_address, ushort len) => ReadHoldingRegisters(unit_id, start_address, len);
        public ushort[] readInputRegisters(byte unit_id, ushort start_address, ushort len) => ReadInputRegisters(unit_id, start_address, len);
        public void writeSingleCoil(byte unit_id, ushort address, bool value) => WriteSingleCoil(unit_id, address, value);
        public void writeSingleRegister(byte unit_id, ushort address, ushort value) => WriteSingleRegister(unit_id, address, value);
        public void writeMultipleCoils(byte unit_id, ushort start_address, bool[] values) => WriteMultipleCoils(unit_id, start_address, values);
        public void writeMultipleRegisters(byte unit_id, ushort start_address, ushort[] values) => WriteMultipleRegisters(unit_id, start_address, values);
        public ushort[] readWriteMultipleRegisters(byte unit_id, ushort read_start_address, ushort read_len, ushort write_start_address, ushort[] values)
            => ReadWriteMultipleRegisters(unit_id, read_start_address, read_len, write_start_address, values);
        public Dictionary<byte, string> readDeviceIdentification(byte unit_id, ReadDeviceIdCode deviceIdCode, byte objectId)
            => ReadDeviceIdentification(unit_id, (E.ReadDeviceIdCode)deviceIdCode, objectId);

        /// <summary>
        /// Sends the PDU as it is and returns the reply PDU, also a device's exception reply
        /// (function code | 0x80, exception code) with Error set; null on any other error.
        /// </summary>
        public byte[] writePDU(byte unit_id, byte[] pdu)
        {
            InitTCPUDPMasterMessage();
            send_buffer.AddRange(pdu);
            Query(unit_id, (ushort)(pdu.Length + 1));
            return error == E.Errors.NO_ERROR || error >= E.Errors.EXCEPTION_ILLEGAL_FUNCTION ? receive_buffer.ToArray() : null;
        }
    }
}
