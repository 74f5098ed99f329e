using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

using DranoDor;
using DranoDor.ModBusBase;
using DranoDor.ModbusBase.Encryption;

namespace ElbeVex.ModbusConnection
{
    /// <summary>RS485 Modbus master</summary>
    public abstract class ModbusMaster : ModbusBase
    {
        /// <summary>
        /// Backing field for Connected; nothing in this class writes it, so only derived classes
        /// set it.
        /// </summary>
        protected bool connected;

        /// <summary>
        /// Gets the connection state.
        /// </summary> 
        public bool Connected
        {
            get { return connected; }
        }

        /// <summary>
        /// When true, Query encrypts the outgoing frame and decrypts UDP, BLE and TCP replies; the
        /// send side assumes a seven-byte header with the unit id at index 6 and rewrites byte 5.
        /// </summary>
        protected bool encrypted = false;
        /// <summary>
        /// Gets the encryption state.
        /// </summary> 
        public bool Encrypted
        {
            get { return encrypted; }
        }

        public byte[] GetReceiveBuffer
        {
            get
            {
                // Returns a copy of the raw reply saved by the last Query: the bytes as received,
                // the decrypted frame on encrypted TCP-style links, or whatever ExternalQuery
                // returned. After a broadcast or a receive timeout it is empty, because the saved
                // list is cleared before receiving and filled only once a frame is accepted.
                return (byte[])receive_buffer_save.ToArray().Clone();
            }
        }

        /// <summary>
        /// Appends one entry to the debug traffic log, which Query calls once with the framed send
        /// bytes and once with each accepted reply.
        /// </summary>
        private void ReceiveSendBufferWithTimeStamp_add(List<byte> data, SendReceiveType type)
        {
            // Caps the log at 100 entries by dropping the oldest before adding, so a long session
            // keeps only the most recent exchanges.
            if (debug_buffer_timestamp.Count >= 100)
                debug_buffer_timestamp.RemoveAt(0);

            clsBufferTimeStamp cbuffstmp = new clsBufferTimeStamp();
            cbuffstmp.timeStamp = DateTime.Now;
            // ToArray snapshots the bytes, so the entry keeps its content when Query later edits
            // or clears send_buffer or receive_buffer.
            cbuffstmp.buffer.AddRange(data.ToArray());
            cbuffstmp.type = type;
            debug_buffer_timestamp.Add(cbuffstmp);
        }

        /// <summary>
        /// Drains the log: each read returns every entry gathered since the previous read and then
        /// empties the store, so a second read in a row returns an empty list.
        /// </summary>
        public List<clsBufferTimeStamp> ReceiveSendBufferWithTimeStamp
        {
            get
            {
                List<clsBufferTimeStamp> list = new List<clsBufferTimeStamp>();
                list.AddRange(debug_buffer_timestamp.ToArray());
                debug_buffer_timestamp.Clear();

                return list;
            }
        }

        public byte[] GetSendBuffer
        {
            get
            {
                // Returns a copy of the last frame handed to Send, in its encrypted form when
                // encryption is on. External queries return before this copy is updated, so in
                // that mode it still shows the previous framed request.
                return (byte[])send_buffer_save.ToArray().Clone();
            }
        }

        public ModbusMaster()
            : base()
        {
            // Marks the instance as a master for the base class; everything else the base
            // constructor sets up is left as is.
            device_type = DeviceType.MASTER;
        }

        /// <summary>
        ///Connect to device.
        /// </summary> 
        public abstract void Connect();

        /// <summary>
        ///Disconnect from device.
        ///</summary> 
        public abstract void Disconnect();

        /// <summary>
        /// Query calls this once per request, after send_buffer holds the complete framed (and
        /// possibly encrypted) frame and send_buffer_save holds the same bytes.
        /// </summary>
        protected abstract void Send();

        /// <summary>
        /// Query polls this in a loop and treats -1 as "no byte available yet"; any value of zero
        /// or more is taken as one received byte.
        /// </summary>
        protected abstract int ReceiveByte();

        /// <summary>
        /// Used only for the EXTERNAL_QUERY connection type: it gets the bare PDU without unit id
        /// or framing, and Query stores its result as the reply without any validation. It may set
        /// the error through the ref argument, and Query catches any exception it throws.
        /// </summary>
        protected abstract byte[] ExternalQuery(byte[] data, ref Errors state);

        /// <summary>
        /// Performs one request/response exchange. msg_len is passed to BuildMBAPHeader for TCP,
        /// UDP and BLE links. acceptCount is the byte count at which a gap in the reply gets only
        /// one extra poll instead of two; for TCP and UDP, 5 is added to it. On return, error holds
        /// the outcome. On success receive_buffer starts at the function code, with all framing
        /// (address, CRC/LRC, header) removed.
        /// </summary>
        protected void Query(byte unit_id, ushort msg_len, uint acceptCount = 256)
        {
            // Resets the error first, so a stale error from an earlier call cannot survive a
            // successful exchange.
            error = Errors.NO_ERROR;
            // Keeps a copy of the bare PDU before the framing below changes send_buffer in place.
            send_pdu_save = send_buffer.ToArray();
            long time;

            #region build message
            switch (connection_type)
            {
                case ConnectionType.SERIAL_ASCII:
                    {
                        // The unit id goes in front of the PDU first, so the LRC computed next
                        // covers address plus PDU.
                        send_buffer.Insert(0, unit_id);

                        //LRC must calculate before convert to ASCII characters
                        byte[] lrcbuff = GetASCIIBytesFromBinaryBuffer(new byte[] { LRC.CalcLRC(send_buffer.ToArray(), 0, send_buffer.Count) });

                        send_buffer = GetASCIIBytesFromBinaryBuffer(send_buffer.ToArray()).ToList();
                        //add LRC
                        send_buffer.AddRange(lrcbuff);

                        //finaly add 0x3a(':' in ASCII) & 0x0d & 0x0a(CR & LF)
                        send_buffer.Insert(0, Encoding.ASCII.GetBytes(":").First());
                        send_buffer.AddRange(Encoding.ASCII.GetBytes(
                            new char[] { (char)0x0d, (char)0x0a })
                            );
                    }
                    break;
                case ConnectionType.SERIAL_RTU:
                case ConnectionType.RTU_TCP_IP:
                    // RTU framing: unit id in front, then CRC16 over unit id plus PDU, appended
                    // through BitConverter in the host byte order (low byte first on little-endian
                    // machines); the receive check below reads the CRC the same way.
                    send_buffer.Insert(0, unit_id);
                    send_buffer.AddRange(BitConverter.GetBytes(DranoDor.ModbusBase.CRC16.calcCRC16(send_buffer.ToArray(), 0, send_buffer.Count)));
                    // Waits interframe_delay before sending so the line has been idle for a full
                    // inter-frame gap, which RTU uses to separate frames.
                    Thread.Sleep(interframe_delay);
                    break;
                case ConnectionType.TCP_IP:
                case ConnectionType.UDP_IP:
                    // The header is built from the unit id and msg_len. The receive validation
                    // later compares the reply's unit id with send_buffer[6] and the encryption
                    // step rewrites send_buffer[5], so the header must occupy indices 0 to 6 of
                    // send_buffer.
                    BuildMBAPHeader(unit_id, msg_len);
                    break;
                case ConnectionType.BLE_TCP_IP:
                    // BLE links get the same seven-byte header as TCP and UDP and are validated
                    // the same way.
                    BuildMBAPHeader(unit_id, msg_len);
                    break;
                case ConnectionType.EXTERNAL_QUERY:
                    try
                    {
                        // Both reply lists are cleared before the call, so a failed external query
                        // never leaves bytes from an earlier exchange.
                        receive_buffer.Clear();
                        receive_buffer_save.Clear();
                        // ExternalQuery receives the PDU exactly as the request method built it;
                        // no unit id, checksum or header is added in this mode.
                        receive_buffer.AddRange(ExternalQuery(send_buffer.ToArray(), ref error));
                        receive_buffer_save.AddRange(receive_buffer.ToArray());
                    }
                    catch (Exception ex)
                    {
                        // Any exception from ExternalQuery is reported as EXCEPTION_ACKNOLEDGE
                        // with an empty reply, so callers see a normal error code instead of an
                        // exception.
                        error = Errors.EXCEPTION_ACKNOLEDGE;
                        receive_buffer.Clear();
                    }
                    // External mode returns here, skipping logging, sending, receiving, length
                    // checks and exception decoding; callers see only what ExternalQuery returned.
                    return;
                default:
                    break;
            }

            // The log records the framed frame before encryption, so the debug view shows the
            // plaintext request.
            ReceiveSendBufferWithTimeStamp_add(send_buffer, SendReceiveType.send);

            if (encrypted)
            {
                // Saves the plaintext frame so it can be restored after sending; the reply checks
                // compare against send_buffer[0] and send_buffer[6] and need the unencrypted
                // bytes.
                List<byte> tmpbuf = new List<byte>(send_buffer);

                // Count minus 6 is the number of bytes from index 6 onward, the unit id plus PDU.
                // Example: a 7-byte header plus a 5-byte read request gives 12 bytes, so
                // startindex is 6.
                int startindex = send_buffer.Count - 6;

                // Appends a CRC16 over unit id plus PDU. With the example above, the CRC covers 6
                // bytes and the buffer grows to 14.
                send_buffer.AddRange(BitConverter.GetBytes(DranoDor.ModbusBase.CRC16.calcCRC16(send_buffer.GetRange(6, startindex).ToArray(), 0, startindex)));

                // Puts a second copy of the unit id at index 7, directly after the header's unit
                // id; this copy becomes part of the encrypted block.
                send_buffer.Insert(6 + 1, send_buffer[6 + 0]);

                // Counts everything from index 7: the unit id copy, the PDU and the CRC. In the
                // example, 15 bytes minus 7 gives 8.
                int startindex_encr = send_buffer.Count - (6 + 1);
                // Puts a zero byte and the length from the previous step in front of the block.
                // The decrypting side reads this length back from the second decrypted byte to
                // find where the payload ends.
                send_buffer.Insert(6 + 1, 0x00);
                send_buffer.Insert(6 + 2, (byte)startindex_encr);

                // Length of the whole block to encrypt, from index 7 to the end. In the example,
                // 17 minus 7 gives 10 bytes: zero, length, unit id, 5 PDU bytes and 2 CRC bytes.
                int encr_Length = send_buffer.Count - (6 + 1);

                byte[] encrtmp = send_buffer.GetRange(6 + 1, encr_Length).ToArray();
                byte[] encr_data = Encryption.encrypt(encrtmp);

                // Removes the plaintext block and puts the ciphertext in its place, so the header
                // and its unit id at index 6 stay in clear.
                send_buffer.RemoveRange(6 + 1, encrtmp.Length);

                send_buffer.AddRange(encr_data);

                // Header byte 5 now carries the ciphertext length. The (byte) cast keeps only the
                // low 8 bits, and the decrypting side reads its length from the same single byte.
                send_buffer[5] = (byte)encr_data.Length;

                send_buffer_save.Clear();
                // send_buffer_save gets the encrypted frame, so GetSendBuffer shows the bytes that
                // actually went out.
                send_buffer_save.AddRange(send_buffer.ToArray());

                Send();
                send_buffer.Clear();
                // Restores the plaintext frame after sending; validation below compares the
                // reply's address and unit id with this restored buffer.
                send_buffer.AddRange(tmpbuf);
            }
            else
            {
                send_buffer_save.Clear();
                send_buffer_save.AddRange(send_buffer.ToArray());
                Send();
            }



            #endregion

            #region receive

            //clear receive buffer
            receive_buffer.Clear();
            // Both lists are cleared before receiving. After a timeout receive_buffer may hold
            // partial bytes, but receive_buffer_save stays empty.
            receive_buffer_save.Clear();

            //flag for check end of message
            bool find_flag = false;

            // Unit id 0 is a broadcast with no reply: after a fixed 100 ms pause the call reports
            // NO_ERROR with an empty receive_buffer, which is why the write methods skip their
            // reply checks for unit 0.
            if (unit_id == 0)
            {
                Thread.Sleep(100);
                error = Errors.NO_ERROR;
                return;
            }
            else
            {
                // find_start turns true at the first byte of a reply; before that, -1 results just
                // mean the slave has not answered yet. The timeout is measured from start, so it
                // covers the whole wait, including any restarts after a transaction-id mismatch.
                bool find_start = false;
                var start = DateTime.Now;
                int b;

                do
                {
                    b = ReceiveByte();
                    // A -1 after bytes have arrived may be the end of the frame or only a short
                    // pause, so the code polls again before deciding.
                    if ((b == (-1)) & find_start)
                    {
                        uint acceptC = acceptCount;
                        switch (connection_type)
                        {
                            case ConnectionType.TCP_IP:
                            case ConnectionType.UDP_IP:
                                {
                                    // For TCP and UDP the threshold is acceptCount + 6 + 1 - 2,
                                    // that is acceptCount + 5; with the default 256 it becomes
                                    // 261.
                                    acceptC = Convert.ToUInt32(
                                                             ((acceptCount + 6 + 1) - 2)
                                                             );
                                }
                                break;
                        }

                        // When exactly the expected byte count has arrived, one more poll after
                        // interframe_delay is enough to accept a gap as the frame end.
                        if (receive_buffer.Count == acceptC)
                        {
                            Thread.Sleep(interframe_delay);
                            b = ReceiveByte();
                        }
                        else
                        {
                            // With any other count, the code polls after interframe_delay and, if
                            // still empty, once more after 50 ms. A short pause inside a frame is
                            // then bridged, and a late byte is appended as usual.
                            Thread.Sleep(interframe_delay);
                            b = ReceiveByte();

                            if (b == -1)
                            {
                                Thread.Sleep(50);
                                b = ReceiveByte();
                            }
                        }
                    }

                    // Before the first byte, each empty poll waits interframe_delay, so the loop
                    // does not spin while waiting for the slave.
                    if (b == -1 && !find_start)
                        Thread.Sleep(interframe_delay);

                    if (b > -1)
                    {
                        if (!find_start)
                            find_start = true;

                        if (connection_type == ConnectionType.SERIAL_ASCII)
                        {
                            // In ASCII mode a ':' always starts a new frame, so it discards
                            // anything collected before; noise ahead of the real frame is dropped.
                            if ((byte)b == Encoding.ASCII.GetBytes(":").First())
                                receive_buffer.Clear();
                        }
                        receive_buffer.Add((byte)b);
                    }
                    else if ((b == -1) & find_start)
                    {

                        // Reaching this branch means a gap outlasted the retries, so the bytes
                        // collected so far count as one frame.
                        switch (connection_type)
                        {
                            case ConnectionType.UDP_IP:
                            case ConnectionType.TCP_IP:
                                {
                                    // For TCP and UDP the first two bytes must echo the
                                    // transaction id. A reply that does not match is dropped, and
                                    // the loop keeps waiting for another frame until the same
                                    // timeout runs out.
                                    if (ToUInt16(receive_buffer.ToArray(), 0) != transaction_id)
                                    {
                                        receive_buffer.Clear();
                                        find_start = false;
                                    }
                                    else
                                        find_flag = true;
                                }
                                break;
                            default:
                                // Serial, RTU-over-TCP and BLE replies are accepted at the first
                                // gap, with no transaction id check.
                                find_flag = true;
                                break;
                        }
                    }

                    // Elapsed time in whole milliseconds since the receive phase started, compared
                    // with rx_timeout, which is therefore in milliseconds.
                    time = DateTime.Now.Ticks - start.Ticks;
                    time /= TimeSpan.TicksPerMillisecond;
                }
                while (((!find_flag) && (time < rx_timeout)));

                // The timeout error is reported only when no complete frame was accepted; a frame
                // that ends just as the limit passes is still validated.
                if ((time >= rx_timeout) && (!find_flag))
                {
                    error = Errors.RX_TIMEOUT;
                    return;
                }

            }
            #endregion

            // message validation

            if (find_flag)
            {
                // The raw reply is logged and saved before validation, so failed frames can still
                // be inspected through the debug log and GetReceiveBuffer.
                ReceiveSendBufferWithTimeStamp_add(receive_buffer, SendReceiveType.receive);

                receive_buffer_save.AddRange(receive_buffer.ToArray());

                // Each minimum is the size of the smallest legal reply, an exception response. For
                // RTU that is 1 + 1 + 1 + 2 = 5 bytes; for TCP-style links it is 7 + 1 + 1 = 9
                // bytes.
                int basic_msg_len;
                switch (connection_type)
                {
                    case ConnectionType.SERIAL_ASCII:
                        basic_msg_len = 1 + // start character
                                        2 + // slave address
                                        2 + // function code 
                                        2 + // exeption code in ex_response
                                        2 + // LRC
                                        2; // CR & LF
                        break;
                    case ConnectionType.SERIAL_RTU:
                    case ConnectionType.RTU_TCP_IP:
                        basic_msg_len = 1 + // slave address
                                        1 + // function code 
                                        1 + // exeption code in ex_response
                                        2; // CRC
                        break;
                    case ConnectionType.UDP_IP:
                    case ConnectionType.BLE_TCP_IP:
                        basic_msg_len = 7 + // MBAP header count is {Trans. Id + Prot. Id + Length + Unit ID}
                                        1 + // function code 
                                        1; // exeption code in ex_response
                        break;
                    case ConnectionType.TCP_IP:
                        basic_msg_len = 7 + // MBAP header count is {Trans. Id + Prot. Id + Length + Unit ID}
                                        1 + // function code 
                                        1; // exeption code in ex_response
                        break;

                    // Any other connection type is checked against the RTU minimum of 5 bytes.
                    default: goto case ConnectionType.SERIAL_RTU;
                }


                //message len check
                if (receive_buffer.Count < basic_msg_len)
                {
                    error = Errors.WRONG_MESSAGE_LEN;
                    return;
                }

                //when ASCII char, ':' found at receive buffer, so search end of msg(CR & LF) then
                //convert ASCII to binary and check LRC
                switch (connection_type)
                {
                    case ConnectionType.SERIAL_ASCII:
                        {
                            //check start character
                            if (receive_buffer[0] != send_buffer[0])
                            {
                                error = Errors.START_CHAR_NOT_FOUND;
                                return;
                            }
                            receive_buffer.RemoveRange(0, 1);//remove start byte

                            //check end CrLf character
                            char[] CrLf = new char[] { (char)0x0d, (char)0x0a };
                            // The last two received characters must be CR and LF. For the shortest
                            // legal reply of 11 characters, these are positions 9 and 10 once the
                            // ':' has been removed.
                            char[] temp = Encoding.ASCII.GetChars(receive_buffer.GetRange(receive_buffer.Count - 2, 2).ToArray());
                            if (!CrLf.SequenceEqual(temp))
                            {
                                error = Errors.END_CHARS_NOT_FOUND;
                            }
                            else
                            {
                                receive_buffer.RemoveRange(receive_buffer.Count - 2, 2);//remove CR & LF bytes

                                //convert ASCII to binary and check LRC
                                receive_buffer = GetBinaryBufferFromASCIIBytes(receive_buffer.ToArray()).ToList();
                                // After the hex text is turned back into binary, the LRC is
                                // computed over every byte except the last one, which is the
                                // received LRC.
                                byte LRC_Receive_Buffer = LRC.CalcLRC(receive_buffer.ToArray(), 0, receive_buffer.Count - 1);

                                if (LRC_Receive_Buffer != receive_buffer[receive_buffer.Count - 1])
                                {
                                    error = Errors.WRONG_LRC;
                                }
                                else
                                {
                                    receive_buffer.RemoveRange(receive_buffer.Count - 1, 1);//remove LRC

                                    // After removing LRC and address, only the PDU is left, so
                                    // index 0 is the function code, as for the other framings.
                                    receive_buffer.RemoveRange(0, 1);//remove slave id
                                }
                            }
                        }
                        break;
                    case ConnectionType.SERIAL_RTU:
                    case ConnectionType.RTU_TCP_IP:
                        {
                            // The CRC is recomputed over all bytes except the last two and
                            // compared with those two bytes read in host byte order, the same
                            // order the send side used.
                            ushort crcRx = DranoDor.ModbusBase.CRC16.calcCRC16(receive_buffer.ToArray(), 0, receive_buffer.Count - 2);
                            ushort crc_Value = BitConverter.ToUInt16(receive_buffer.ToArray(), receive_buffer.Count - 2);

                            if (crc_Value != crcRx)
                            {
                                error = Errors.WRONG_CRC;
                                return;
                            }
                            else
                            {
                                // The reply's address must match the unit id put at send_buffer[0]
                                // when the request was framed.
                                if (receive_buffer[0] != send_buffer[0])
                                {
                                    error = Errors.WRONG_RESPONSE_ADDRESS;
                                    return;
                                }
                                else
                                {
                                    receive_buffer.RemoveRange(0, 1);//remove slave if
                                    // Removing the address and the two CRC bytes leaves only the
                                    // PDU, with the function code at index 0.
                                    receive_buffer.RemoveRange(receive_buffer.Count - 2, 2);//remove CRC
                                }
                            }
                        }
                        break;
                    case ConnectionType.UDP_IP:
                    case ConnectionType.BLE_TCP_IP:
                    case ConnectionType.TCP_IP:
                        {
                            // Bytes 2 and 3 of the header are the protocol id, which must be zero
                            // for Modbus; anything else is rejected before the payload is touched.
                            if (ToUInt16(receive_buffer.ToArray(), 2) != 0)
                            {
                                error = Errors.WRONG_PROTOCOL_ID;
                                return;
                            }
                            else
                            {
                                if (receive_buffer.Count < 3)
                                {
                                    error = Errors.WRONG_MESSAGE_LEN;
                                    return;
                                }
                            }

                            if (encrypted)
                            {
                                // Header byte 5 gives the ciphertext length, mirroring the send
                                // side; the check that follows rejects a length that runs past the
                                // bytes actually received.
                                int codedLength = receive_buffer[5];
                                if (6 + 1 + codedLength > receive_buffer.Count)
                                {
                                    error = Errors.WRONG_MESSAGE_LEN;
                                    return;
                                }
                                List<byte> tmpdata = new List<byte>();
                                try
                                {
                                    tmpdata = receive_buffer.GetRange(6 + 1, codedLength);
                                }
                                catch (Exception ex)
                                {
                                    throw;
                                }

                                byte[] decr_data = Encryption.decrypt(tmpdata.ToArray());
                                // A decrypted block needs at least the zero byte, the length byte
                                // and the unit id copy; anything shorter, or a null result, is
                                // treated as a length error.
                                if (decr_data == null || decr_data.Length < 3)
                                {
                                    error = Errors.WRONG_MESSAGE_LEN;
                                    return;
                                }
                                // The second decrypted byte is the inner length written by the
                                // send side: unit id copy + PDU + CRC.
                                byte lowByte = decr_data[1];

                                // Replaces everything after the header with the decrypted block,
                                // then removes its first three bytes (zero, length, unit id copy),
                                // so the PDU starts at index 7.
                                receive_buffer.RemoveRange(6 + 1, receive_buffer.Count - (6 + 1));
                                receive_buffer.InsertRange(6 + 1, decr_data);
                                receive_buffer.RemoveRange(6 + 1, 3);

                                // Byte 5 is set back to the inner length, so the saved frame reads
                                // like a plain header again.
                                receive_buffer[5] = lowByte;

                                // Header (6 bytes) plus inner length minus the 2 CRC bytes marks
                                // the end of the PDU; everything after it, the inner CRC and any
                                // padding, is cut off. Example: inner length 8 (unit copy + 5 PDU
                                // + 2 CRC) gives 12, which keeps 7 header bytes and 5 PDU bytes.
                                int reset_index = 6 + (lowByte) - 2;
                                // The cut point must leave at least a minimal reply and cannot lie
                                // past the end of the buffer; either case is reported as a length
                                // error.
                                if (reset_index < basic_msg_len || reset_index > receive_buffer.Count)
                                {
                                    error = Errors.WRONG_MESSAGE_LEN;
                                    return;
                                }
                                int restlenght = receive_buffer.Count - reset_index;
                                receive_buffer.RemoveRange(reset_index, restlenght);

                                receive_buffer_save.Clear();
                                // The saved reply is replaced by the decrypted, trimmed frame, so
                                // GetReceiveBuffer returns plaintext for encrypted links.
                                receive_buffer_save.AddRange(receive_buffer);
                            }

                            byte unitId = receive_buffer[6];
                            // The reply's unit id must equal the one sent, except that 0xFF is
                            // also accepted.
                            if ((unitId != send_buffer[6]) && (unitId != 0xff))
                            {
                                error = Errors.WRONG_RESPONSE_UNIT_ID;
                                return;
                            }
                            // Drops the seven-byte header, so index 0 is the function code for
                            // every framing from here on.
                            receive_buffer.RemoveRange(0, 6 + 1);
                        }
                        break;
                    default:
                        break;
                }

                //check exception
                if (receive_buffer[0] > 0x80)
                {
                    // A function code above 0x80 marks an exception reply, and the next byte is
                    // the exception code. Codes not listed here are reported as
                    // EXCEPTION_ILLEGAL_FUNCTION.
                    switch (receive_buffer[1])
                    {
                        case 0x01:
                            error = Errors.EXCEPTION_ILLEGAL_FUNCTION;
                            break;
                        case 0x02:
                            error = Errors.EXCEPTION_ILLEGAL_DATA_ADDRESS;
                            break;
                        case 0x03:
                            error = Errors.EXCEPTION_ILLEGAL_DATA_VALUE;
                            break;
                        case 0x04:
                            error = Errors.EXCEPTION_SERVER_DEVICE_FAILURE;
                            break;
                        case 0x05:
                            error = Errors.EXCEPTION_ACKNOLEDGE;
                            break;
                        case 0x06:
                            error = Errors.EXCEPTION_SERVER_DEVICE_BUSY;
                            break;
                        case 0x08:
                            error = Errors.EXCEPTION_MEMORY_PARITY_ERROR;
                            break;
                        case 0x0A:
                            error = Errors.EXCEPTION_GATEWAY_PATH_UNAVAILABLE;
                            break;
                        case 0x0B:
                            error = Errors.EXCEPTION_GATEWAY_TARGET_DEVICE_FAILED_TO_RESPOND;
                            break;
                        case 0x41:
                            error = Errors.EXCEPTION_MODBUS_PROTOCOL_FORMAT_ERROR;
                            break;
                        case 0x42:
                            error = Errors.EXCEPTION_WRONG_DATA_LENGTH;
                            break;
                        case 0x43:
                            error = Errors.EXCEPTION_CRC_ERROR;
                            break;
                        case 0x4B:
                            error = Errors.EXCEPTION_GATEWAY_TARGET_DATA_FAILED_TO_RESPOND;
                            break;
                        default:
                            error = Errors.EXCEPTION_ILLEGAL_FUNCTION;
                            break;
                    }
                    return;
                }
            }

        }

        /// <summary>
        ///Read discrete outputs values.
        /// </summary>
        /// <remarks>
        /// This function is used to Read discrete outputs values.
        /// </remarks> 
        /// <param name="start_address">First discrete output address for reading.</param>
        /// <param name="len">Number of discrete outputs for reading.</param>
        /// <returns>Array of received bool values.</returns>
        public bool[] ReadCoils(byte unit_id, ushort start_address, ushort len)
        {
            // The range of 1 to 2000 coils is checked before anything is sent; a rejected request
            // leaves the buffers untouched.
            if (len < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return null;
            }
            else if (len > 2000)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return null;
            }

            // Unit id + function code + 2-byte address + 2-byte quantity = 6 bytes.
            ushort basic_msg_len = 6;

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.READ_COILS);//add function code
            send_buffer.AddRange(GetBytes(start_address));
            send_buffer.AddRange(GetBytes(len));

            // Coil replies have a variable length, so the fixed 256 threshold is passed, which a
            // normal reply does not reach; gaps therefore get the two-poll tolerance.
            Query(unit_id, basic_msg_len, 256);
            if (error != Errors.NO_ERROR)
                return null;

            //check function code
            if (receive_buffer[0] != (byte)ModbusCodes.READ_COILS)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            // Every bit of the data bytes after function code and byte count is unpacked, lowest
            // bit first. The array length is 8 times the byte count, so it can exceed len: reading
            // 10 coils gives 2 data bytes and 16 values, and the last 6 are padding.
            BitArray tempArray = new BitArray(receive_buffer.GetRange(2, receive_buffer.Count - 2).ToArray());
            bool[] tempArray2 = new bool[tempArray.Count];
            tempArray.CopyTo(tempArray2, 0);
            return tempArray2;
        }

        /// <summary>
        ///Read discrete inputs values.
        /// </summary>
        /// <remarks>
        /// This function is used to Read discrete inputs values.
        /// </remarks> 
        /// <param name="start_address">First discrete input address for reading.</param>
        /// <param name="len">Number of discrete inputs for reading.</param>
        /// <returns>Array of received bool values.</returns>
        public bool[] ReadDiscreteInputs(byte unit_id, ushort start_address, ushort len)
        {
            // Same range, framing and unpacking as ReadCoils; only the function code differs.
            if (len < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return null;
            }
            else if (len > 2000)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return null;
            }

            ushort basic_msg_len = 6;

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.READ_DISCRETE_INPUTS);//add function code
            send_buffer.AddRange(GetBytes(start_address));
            send_buffer.AddRange(GetBytes(len));

            Query(unit_id, basic_msg_len, 256);
            if (error != Errors.NO_ERROR)
                return null;

            //check function code
            if (receive_buffer[0] != (byte)ModbusCodes.READ_DISCRETE_INPUTS)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            // The result length is a multiple of 8, so callers use only the first len values.
            BitArray tempArray = new BitArray(receive_buffer.GetRange(2, receive_buffer.Count - 2).ToArray());
            bool[] tempArray2 = new bool[tempArray.Count];
            tempArray.CopyTo(tempArray2, 0);
            return tempArray2;
        }

        /// <summary>
        ///Read holding registers values.
        /// </summary>
        /// <remarks>
        /// This function is used to read holding registers values of slave.
        /// </remarks> 
        /// <param name="unit_id">slave unit_id</param>
        /// <param name="start_address">First holding register address for reading.</param>
        /// <param name="len">Number of holding registers for reading.</param>
        /// <returns>Array of received ushort values.</returns>
        public ushort[] ReadHoldingRegisters(byte unit_id, ushort start_address, ushort len)
        {
            // At most 125 registers; this also keeps the acceptCount below within a byte: 125 × 2
            // + 5 = 255, so Convert.ToByte does not overflow.
            if (len < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return null;
            }
            else if (len > 125)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return null;
            }

            ushort basic_msg_len = 6;

            //building the sended message
            InitTCPUDPMasterMessage();
            // Empties whatever InitTCPUDPMasterMessage placed, so the PDU starts directly with the
            // function code.
            send_buffer.Clear();
            send_buffer.Add((byte)ModbusCodes.READ_HOLDING_REGISTERS);//add function code
            send_buffer.AddRange(GetBytes(start_address));
            send_buffer.AddRange(GetBytes(len));

            // 2 × len + 5 equals the RTU reply size: address, function code, byte count, 2 × len
            // data bytes and 2 CRC bytes. Example: len 10 gives 25, so the frame is accepted after
            // a single extra poll once 25 bytes have arrived.
            Query(unit_id, basic_msg_len, Convert.ToByte((len * 2) + 5));//5=  response header

            if (error != Errors.NO_ERROR)
                return null;

            //check function code
            if (receive_buffer[0] != (byte)ModbusCodes.READ_HOLDING_REGISTERS)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            // The buffer must hold function code, byte count and the announced data, plus one byte
            // when the count is odd. Example: byte count 3 needs 6 bytes, because the loop reads a
            // pair that starts at index 4 and ends at index 5.
            if (receive_buffer.Count < 2 + receive_buffer[1] + (receive_buffer[1] % 2))
            {
                error = Errors.WRONG_MESSAGE_LEN;
                return null;
            }

            List<ushort> tempArray2 = new List<ushort>();
            tempArray2.Clear();
            if (receive_buffer.Count > 0)
            {
                // Each register is two bytes, starting after function code and byte count. Byte
                // count 4 gives reads at indices 2 and 4, so two values.
                for (int i = 0; i < receive_buffer[1]; i += 2)
                {
                    tempArray2.Add(ToUInt16(receive_buffer.ToArray(), i + 2));
                }
            }
            // send_buffer is cleared after a successful read; on the error paths above it keeps
            // the request.
            send_buffer.Clear();
            return tempArray2.ToArray();
        }

        /// <summary>
        ///Read analog input values.
        /// </summary>
        /// <remarks>
        /// This function is used to Read analog input values of slave.
        /// </remarks> 
        /// <param name="start_address">First input register address for reading.</param>
        /// <param name="len">Number of input registers for reading.</param>
        /// <returns>Array of received ushort values .</returns>
        public ushort[] ReadInputRegisters(byte unit_id, ushort start_address, ushort len)
        {
            // Same limits, acceptCount and decoding as ReadHoldingRegisters, but with the
            // input-register function code.
            if (len < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return null;
            }
            else if (len > 125)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return null;
            }

            ushort basic_msg_len = 6;

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Clear();
            send_buffer.Add((byte)ModbusCodes.READ_INPUT_REGISTERS);//add function code
            send_buffer.AddRange(GetBytes(start_address));
            send_buffer.AddRange(GetBytes(len));

            Query(unit_id, basic_msg_len, Convert.ToByte((len * 2) + 5));//5=  response header

            if (error != Errors.NO_ERROR)
                return null;

            //check function code
            if (receive_buffer[0] != (byte)ModbusCodes.READ_INPUT_REGISTERS)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            // Same length rule as for holding registers: function code + byte count + data, plus
            // one byte for an odd count.
            if (receive_buffer.Count < 2 + receive_buffer[1] + (receive_buffer[1] % 2))
            {
                error = Errors.WRONG_MESSAGE_LEN;
                return null;
            }

            List<ushort> tempArray2 = new List<ushort>();
            tempArray2.Clear();
            if (receive_buffer.Count > 0)
            {
                for (int i = 0; i < receive_buffer[1]; i += 2)
                {
                    tempArray2.Add(ToUInt16(receive_buffer.ToArray(), i + 2));
                }
            }
            // As in ReadHoldingRegisters, the request is cleared only on success.
            send_buffer.Clear();
            return tempArray2.ToArray();
        }

        /// <summary>
        ///Write single bool value to device.
        /// </summary>
        /// <remarks>This function used to Write single bool value 
        /// to slave coil (DOs/digital outputs).
        /// </remarks> 
        /// <param name="address">address to Write</param>
        /// <param name="value">bool value to write</param>
        public void WriteSingleCoil(byte unit_id, ushort address, bool value)
        {
            // Unit id + function code + 2-byte address + 2-byte value = 6 bytes.
            ushort basic_msg_len = 6;

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.WRITE_SINGLE_COIL);//add function code
            send_buffer.AddRange(GetBytes(address));
            // true is sent as 0xFF00 and false as 0x0000, the two coil values the Modbus standard
            // defines.
            send_buffer.AddRange(GetBytes((UInt16)(value ? 0xff00 : 0x0000)));

            Query(unit_id, basic_msg_len, 256);

            // A broadcast gets no reply, so the echo checks run only for a real unit id and only
            // when Query reported no error.
            if (unit_id != 0x00)
            {
                if (error == Errors.NO_ERROR)
                {
                    //check function code
                    if (receive_buffer[0] != (byte)ModbusCodes.WRITE_SINGLE_COIL)
                    {
                        error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    }

                    // The reply echoes the request: address at bytes 1 and 2, value at bytes 3 and
                    // 4.
                    UInt16 address_rx = ToUInt16(receive_buffer.ToArray(), 1);
                    UInt16 value_rx = ToUInt16(receive_buffer.ToArray(), 3);

                    //check address value
                    if (address_rx != address)
                    {
                        error = Errors.WRONG_RESPONSE_ADDRESS;
                        return;
                    }

                    //check value value
                    if ((value_rx == 0xff00) && !value)
                    {
                        error = Errors.WRONG_RESPONSE_VALUE;
                        return;
                    }
                }
            }
        }

        /// <summary>
        ///Write single register value to device.
        /// </summary>
        /// <remarks>This function used to Write single ushort value to
        /// slave holding register.
        /// </remarks> 
        /// <param name="address">address to Write</param>
        /// <param name="value">ushort value to write</param>
        public void WriteSingleRegister(byte unit_id, ushort address, ushort value)
        {
            // Unit id + function code + address + value = 6 bytes.
            ushort basic_msg_len = 6;

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.WRITE_SINGLE_REGISTER);//add function code
            send_buffer.AddRange(GetBytes(address));
            send_buffer.AddRange(GetBytes(value));

            // 8 equals the RTU echo size: address, function code, 2-byte register address, 2-byte
            // value and 2 CRC bytes.
            Query(unit_id, basic_msg_len, 8);

            if (unit_id != 0x00)
            {
                if (error == Errors.NO_ERROR)
                {
                    //check function code
                    if (receive_buffer[0] != (byte)ModbusCodes.WRITE_SINGLE_REGISTER)
                    {
                        error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    }

                    //check address value
                    if (ToUInt16(receive_buffer.ToArray(), 1) != address)
                    {
                        error = Errors.WRONG_RESPONSE_ADDRESS;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Write bool array values into slave coils(digital outputs)
        /// </summary>
        /// <param name="start_address">Address for first coil 
        /// for writing</param>
        /// <param name="values">Values for writing</param>
        public void WriteMultipleCoils(byte unit_id, ushort start_address, bool[] values)
        {
            // A null array is reported as ZERO_REGISTERS_REQUESTED, the same as an empty one,
            // instead of throwing.
            if (values == null)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return;
            }

            // Allowed range is 1 to 1968 coils; anything outside it is rejected before sending.
            if (values.Length < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return;
            }
            else if (values.Length > 1968)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return;
            }

            //creating byte array

            byte temp = (byte)((values.Length / 8) + ((values.Length % 8 == 0) ? 0 : 1));
            // Unit id + function code + address + quantity + byte count = 7, plus the data bytes;
            // 10 coils gives 9.
            ushort basic_msg_len = (ushort)(7 + temp);
            byte[] data = new byte[temp];

            // BitArray packs element 0 into bit 0 of the first byte, which is the
            // least-significant-bit-first coil order Modbus uses.
            BitArray temp2 = new BitArray(values);
            temp2.CopyTo(data, 0);

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.WRITE_MULTIPLE_COILS);//add function code
            send_buffer.AddRange(GetBytes(start_address));
            // The quantity field carries the coil count, while the following byte carries the
            // packed byte count.
            send_buffer.AddRange(GetBytes((UInt16)values.Length));
            send_buffer.Add(temp);
            send_buffer.AddRange(data);

            Query(unit_id, basic_msg_len, 256);
            if (unit_id != 0x00)
            {

                if (error == Errors.NO_ERROR)
                {
                    //check function code
                    if (receive_buffer[0] != (byte)ModbusCodes.WRITE_MULTIPLE_COILS)
                    {
                        error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    }

                    // The reply echoes start address and quantity at bytes 1 and 3, and both must
                    // match the request.
                    UInt16 startaddress_rx = ToUInt16(receive_buffer.ToArray(), 1);
                    UInt16 numberofPoints = ToUInt16(receive_buffer.ToArray(), 3);

                    //check ststart address
                    if (startaddress_rx != start_address)
                    {
                        error = Errors.WRONG_RESPONSE_ADDRESS;
                        return;
                    }

                    //check registers count
                    if (numberofPoints != values.Length)
                    {
                        error = Errors.WRONG_RESPONSE_REGISTERS;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Write ushort array values into slave holding register
        /// </summary>
        /// <remarks>
        /// This function used to write array of ushort values to 
        /// device holding registers (AOs/analog outputs).
        /// </remarks> 
        /// <param name="start_address">Address for first register 
        /// for writing</param>
        /// <param name="values">Values for writing</param>
        public void WriteMultipleRegisters(byte unit_id, ushort start_address, ushort[] values)
        {
            if (values == null)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return;
            }

            // Allowed range is 1 to 123 registers; 123 × 2 = 246 data bytes keeps the byte-count
            // field below 256.
            if (values.Length < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return;
            }
            else if (values.Length > 123)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return;
            }

            // Seven fixed bytes plus two per register: 3 registers gives 13.
            ushort basic_msg_len = (ushort)(7 + (values.Length) * 2);

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.WRITE_MULTIPLE_REGISTERS);//add function code
            send_buffer.AddRange(GetBytes(start_address));
            send_buffer.AddRange(GetBytes((UInt16)values.Length));
            // The byte-count field is twice the register count and is sent ahead of the big block
            // of values.
            send_buffer.Add((byte)((values.Length) * 2));

            for (int i = 0; i < values.Length; i++)
            {
                send_buffer.AddRange(GetBytes(values[i]));
            }

            Query(unit_id, basic_msg_len, 256);

            if (unit_id != 0x00)
            {
                if (error == Errors.NO_ERROR)
                {
                    //check function code
                    if (receive_buffer[0] != (byte)ModbusCodes.WRITE_MULTIPLE_REGISTERS)
                    {
                        error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    }

                    // As with multiple coils, start address and register count come back at bytes
                    // 1 and 3.
                    UInt16 startaddress_rx = ToUInt16(receive_buffer.ToArray(), 1);
                    UInt16 numberofPoints = ToUInt16(receive_buffer.ToArray(), 3);

                    //check start address
                    if (startaddress_rx != start_address)
                    {
                        error = Errors.WRONG_RESPONSE_ADDRESS;
                        return;
                    }

                    //check registers count
                    if (numberofPoints != values.Length)
                    {
                        error = Errors.WRONG_RESPONSE_REGISTERS;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Modify single holding register using mask.
        /// </summary>
        /// <remarks>The function will read the holding register at the 
        /// specified address then AND the result set with the provided 
        /// AndMask value, before OR'ing the result with the provided OrMask
        /// value to produce a result.
        ///</remarks> 
        ///<param name="address">Address for  register 
        ///for writing</param>
        /// <param name="and_mask">value to mask (AND) with the register 
        /// at specified address</param>
        /// <param name="or_mask">value to mask (OR) with the register 
        /// at specified address</param>

        public void MaskWriteRegister(byte unit_id, ushort address, ushort and_mask, ushort or_mask)
        {
            // Unit id + function code + address + AND mask + OR mask = 8 bytes.
            ushort basic_msg_len = 8;

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.MASK_WRITE_REGISTER);//add function code
            send_buffer.AddRange(GetBytes(address));
            send_buffer.AddRange(GetBytes(and_mask));
            send_buffer.AddRange(GetBytes(or_mask));

            Query(unit_id, basic_msg_len, 256);

            if (unit_id != 0x00)
            {
                if (error == Errors.NO_ERROR)
                {
                    //check function code
                    if (receive_buffer[0] != (byte)ModbusCodes.MASK_WRITE_REGISTER)
                    {
                        error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    }

                    //check address
                    ushort tempAddress = ToUInt16(receive_buffer.ToArray(), 1);
                    if (address != tempAddress)
                    {
                        error = Errors.WRONG_RESPONSE_ADDRESS;
                        return;
                    }

                    //check and mask 
                    ushort tempAndMask = ToUInt16(receive_buffer.ToArray(), 3);
                    if (and_mask != tempAndMask)
                    {
                        error = Errors.WRONG_RESPONSE_AND_MASK;
                        return;
                    }

                    //check or mask 
                    ushort tempOrMask = ToUInt16(receive_buffer.ToArray(), 5);
                    if (or_mask != tempOrMask)
                    {
                        error = Errors.WRONG_RESPONSE_OR_MASK;
                        return;
                    }
                }
            }
        }

        /// <summary>
        ///Write and read holding registers
        /// </summary> 
        /// <param name="read_start_address">Address for first holding register 
        /// for reading</param>
        /// <param name="read_len">Number of registers for reading</param>
        /// <param name="write_start_address">Address for first  holding register 
        /// for writing</param>
        /// <param name="values">Values for writing</param>
        /// <returns>Values array of readed data</returns>
        public ushort[] ReadWriteMultipleRegisters(byte unit_id, ushort read_start_address, ushort read_len, ushort write_start_address, ushort[] values)
        {
            if (values == null)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return null;
            }

            // Reads of 1 to 125 registers and writes of 1 to 121 registers are accepted; a null
            // write array was already rejected above.
            if ((read_len < 1) || (values.Length < 1))
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return null;
            }
            else if ((read_len > 125) || (values.Length > 121))
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return null;
            }

            ushort basic_msg_len;

            // 11 fixed bytes (unit id, function code, read address, read count, write address,
            // write count, byte count) plus two per value: 4 values gives 19.
            basic_msg_len = (ushort)(11 + (values.Length * 2));

            //building the sended message
            InitTCPUDPMasterMessage();
            send_buffer.Add((byte)ModbusCodes.READ_WRITE_MULTIPLE_REGISTERS);//add function code
            send_buffer.AddRange(GetBytes(read_start_address));
            send_buffer.AddRange(GetBytes(read_len));
            send_buffer.AddRange(GetBytes(write_start_address));
            send_buffer.AddRange(GetBytes((UInt16)values.Length));
            send_buffer.Add((byte)(values.Length * 2));

            for (int i = 0; i < values.Length; i++)
            {
                send_buffer.AddRange(GetBytes(values[i]));
            }

            Query(unit_id, basic_msg_len, 256);

            if (error == Errors.NO_ERROR)
            {
                //check function code
                if (receive_buffer[0] != (byte)ModbusCodes.READ_WRITE_MULTIPLE_REGISTERS)
                {
                    error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    return null;
                }

                // Same length rule as the other register reads, using the byte count at index 1.
                if (receive_buffer.Count < 2 + receive_buffer[1] + (receive_buffer[1] % 2))
                {
                    error = Errors.WRONG_MESSAGE_LEN;
                    return null;
                }

                List<ushort> tempArray2 = new List<ushort>();
                // The read values follow the function code and byte count; the written values are
                // not echoed in this reply.
                for (int i = 0; i < receive_buffer[1]; i += 2)
                {
                    tempArray2.Add(ToUInt16(receive_buffer.ToArray(), i + 2));
                }
                return tempArray2.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Read device identification
        /// </summary>
        /// <remarks>
        /// This function used to read device identification information.
        /// </remarks>
        /// <param name="unit_id">unit_id of slave</param>
        /// <param name="deviceIdCode">The device identification mode read access. 
        /// Valid access are:
        /// 01: request to get the basic device identification (stream access)
        /// 02: request to get the regular device identification (stream access)
        /// 03: request to get the extended device identification (stream access)
        /// 04: request to get one specific identification object (individual access)
        /// </param>
        /// <param name="objectId">The object Id defising the remaining identification objects.
        /// When deviceIdCode is not 0x04, the value is set to 0x00, device will return all 
        /// of the objects (value 0x00~0x02). When deviceIdCode is 0x04, the value is object 
        /// id that is required</param>
        /// <returns>On success, a response dictionary is returned consisting of object id and 
        /// string.On error, a listen only instance is returned ,which can be polled for the 
        /// value of the attributes</returns>
        public Dictionary<Byte, String> ReadDeviceIdentification(byte unit_id, ReadDeviceIdCode deviceIdCode, Byte objectId)
        {
            // Collects object id to text pairs over as many request rounds as the device needs.
            Dictionary<Byte, String> db_msg = new Dictionary<Byte, String>();
            ushort basicMsgLen = 5;
            // Starting with 0xFF forces the first request; the loop runs again while the reply's
            // more-follows byte is 0xFF.
            byte moreFollows = 0xFF;

            while (moreFollows == 0xFF)
            {
                InitTCPUDPMasterMessage();
                // Function code 0x2B with MEI type 0x0E is the standard Modbus Read Device
                // Identification request.
                send_buffer.Add(0x2B);//add function code
                send_buffer.Add(0x0E);//add MEI type
                send_buffer.Add((byte)deviceIdCode);//add read device id code
                send_buffer.Add(objectId);//add object id
                Query(unit_id, basicMsgLen, 256);
                if (error != Errors.NO_ERROR)
                {
                    return null;
                }
                if (receive_buffer[0] != 0x2B)//check function code
                {
                    error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    return null;
                }
                // The reply needs at least 7 bytes: function code, MEI type, id code, conformity
                // level, more-follows, next object id and object count.
                if (receive_buffer.Count < 7)
                {
                    error = Errors.WRONG_MESSAGE_LEN;
                    return null;
                }
                // The more-follows byte decides whether the loop repeats, and the next object id
                // replaces objectId for that next request.
                moreFollows = receive_buffer[4];
                objectId = receive_buffer[5];

                if (receive_buffer[6] > 0)
                {
                    // Each object is id, length, text; the step is 2 plus the length, so objects
                    // of length 3 and 5 that start at 7 are followed by ones at 12 and 19.
                    for (int i = 7; i < receive_buffer.Count(); i = i + 2 + receive_buffer[i + 1])
                    {
                        // Rejects an object whose length byte or text would run past the received
                        // bytes, before anything is copied.
                        if ((i + 2 > receive_buffer.Count) || (i + 2 + receive_buffer[i + 1] > receive_buffer.Count))
                        {
                            error = Errors.WRONG_MESSAGE_LEN;
                            return null;
                        }
                        byte[] tempArray = new byte[receive_buffer[i + 1]];
                        Array.Copy(receive_buffer.ToArray(), i + 2, tempArray, 0, receive_buffer[i + 1]);
                        // Text is decoded as code page 1252. An object id that repeats across
                        // rounds makes Dictionary.Add throw an ArgumentException.
                        db_msg.Add(receive_buffer[i], ConvertFromByteArrayToUTF8(tempArray));
                    }
                }
            }

            return db_msg;
        }

        /// <summary>
        /// Authenticate the device (read `PIN`)
        /// </summary>
        /// <remarks>
        /// This function can read PIN form the device.
        /// if PIN is NOT found,return 0.
        /// </remarks>
        /// <param name="unit_id">address or unit_id of slave </param>
        /// <param name="pin">password of device</param>
        /// <returns></returns>
        public ushort AuthenticateDevice(byte unit_id, ushort pin)
        {
            // Unit id + function code + two sub-codes + 2-byte PIN = 6 bytes.
            ushort basicMsgLen = 6;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x68);//add function code
            send_buffer.Add(0x7A);//add MEI type
            send_buffer.Add(0x01);// authenticate
            send_buffer.AddRange(GetBytes(pin));

            // 8 is passed as the expected reply size for the gap detection in Query.
            Query(unit_id, basicMsgLen, 8);
            if (unit_id != 0x00)
            {
                if (error == Errors.NO_ERROR)
                {
                    if (receive_buffer[0] != 0x68)//check function code
                    {
                        error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                        return 0;
                    }

                    send_buffer.Clear();

                    // The result is the last byte of the reply widened to ushort; a broadcast or
                    // any error gives 0.
                    return receive_buffer.ToArray().Last();
                }
            }

            return 0x00;
        }

        /// <summary>
        /// Authenticate the device (read "")
        /// </summary>
        /// <remarks>
        /// This function can write Network key for autorisation and Serialnumber from the device.
        /// </remarks>
        /// <param name="unit_id">address or unit_id of slave </param>
        /// <param name="networkkey">Network key of device</param>
        /// <param name="serialNumber">serial number can have 8 character + `\0` </param>
        /// <returns></returns>
        public ushort ZA_Authentication_UnlockWithNetworkKeySerialNumber(byte unit_id, ushort networkkey, string serialNumber)
        {
            // Serial numbers shorter than 8 characters are rejected before anything is sent; a
            // null string throws at the Length access.
            if (serialNumber.Length < 8)
            {
                error = Errors.WRONG_FORMAT_SERIAL_NUMBER;
                return 0;
            }

            byte command = 0x7A;
            byte operation = 0x03;
            // 6 fixed bytes plus the serial characters and the terminating zero: an 8-character
            // serial number gives 15.
            UInt16 basicMsgLen = (UInt16)(7 - 1 + serialNumber.Length + 1);

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x68);//add function code
            send_buffer.Add(command);//add MEI type
            send_buffer.Add(operation);//unlock with serialnumber
            send_buffer.AddRange(GetBytes(networkkey));
            // Encoding.ASCII replaces non-ASCII characters with '?', so the byte count stays equal
            // to the string length.
            send_buffer.AddRange(Encoding.ASCII.GetBytes(serialNumber));
            send_buffer.Add(0x00);

            Query(unit_id, basicMsgLen, 256);

            if (error == Errors.NO_ERROR)
            {
                if (receive_buffer[0] != 0x68)//check function code
                {
                    error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                    return 0;
                }

                // The reply must be exactly function code, command, operation and a 16-bit result,
                // 5 bytes in all.
                if (receive_buffer.Count != 5)
                {
                    error = Errors.WRONG_MESSAGE_LEN;
                    return 0;
                }

                if ((receive_buffer[1] != command) || (receive_buffer[2] != operation))
                {
                    error = Errors.WRONG_RESPONSE_SUB_FUNCTION_CODE;
                    return 0;
                }

                // A zero result is reported as AUTHENTICATION_FAILED; any non-zero value counts as
                // success, and the method returns 1.
                if (ToUInt16(receive_buffer.ToArray(), 3) == 0)
                {
                    error = Errors.AUTHENTICATION_FAILED;
                    return 0;
                }

                return 0x01;
            }
            return 0x00;
        }

        public ushort ZA_USER_CODES_AutoadressingStart()
        {
            // Starts auto-addressing at unit 1.
            return ZA_USER_CODES_AutoadressingStart(0x01);
        }

        /// <summary>
        /// Start Adressing the unit_id for standard Mobile devices
        /// </summary>
        /// <remarks>
        /// This function can response the unit_id who was sended 
        /// </remarks>
        public ushort ZA_USER_CODES_AutoadressingStart(byte startAdd)
        {
            // cyclen counts allowed misses. It starts at 2 and is never refilled, so the run ends
            // after two failed or non-matching replies in total, or when the address passes 247.
            ushort cyclen = 2;
            ushort cyclencount = 2;
            ushort unknownDevice = 0;

            // Start addresses above 247 return 0 at once, without sending the init broadcast.
            if (startAdd > 247)
                return unknownDevice;

            // If the init broadcast fails, the run stops before the end broadcast is sent.
            if (!ZA_USER_CODES_AutoadressingInit())
                return 0;

            do
            {
                ushort basicMsgLen = 8;
                InitTCPUDPMasterMessage();
                send_buffer.Add(0x67);//add function code
                send_buffer.AddRange(GetBytes(0x0040));
                send_buffer.AddRange(GetBytes(cyclencount));
                send_buffer.AddRange(GetBytes(startAdd));

                // Each request goes to the current candidate address, so it waits up to rx_timeout
                // when no device answers there.
                Query(startAdd, basicMsgLen, 256);

                if (error != Errors.NO_ERROR)
                {
                    cyclen--;
                }
                else if (receive_buffer.Count < 7)
                {
                    cyclen--;
                }
                else
                {
                    byte[] test = receive_buffer.ToArray();
                    // A reply whose byte 4 is 0x04 advances to the next address and counts one
                    // device. Example: devices answer at 1, 2 and 3 and then two misses follow, so
                    // the method returns 3.
                    if (0x04 == test[4])
                    {
                        startAdd += 1;
                        // 247 is the last address tried; stepping past it ends the loop at once.
                        if (startAdd > 247)
                        {
                            cyclen = 0;
                        }
                        unknownDevice++;
                        // A 300 ms pause follows each counted device before the next address is
                        // queried.
                        Thread.Sleep(300);
                    }
                    else
                    {
                        cyclen--;
                    }
                }
            } while (0 < cyclen);

            // The end broadcast is sent on every path that got past the init step, and its result
            // is ignored.
            ZA_USER_CODES_AutoadressingEnd();

            return unknownDevice;
        }

        /// <summary>
        /// Init Adressing standard mobile
        /// </summary>
        /// <remarks>
        /// This function start a Adressing for standard mobile devices
        /// </remarks>
        private bool ZA_USER_CODES_AutoadressingInit()
        {
            // Sends the init command twice as broadcast, with 100 ms between the two.
            for (int i = 0; i < 2; i++)
            {
                ushort basicMsgLen = 8;
                InitTCPUDPMasterMessage();
                send_buffer.Add(0x67);//add function code
                send_buffer.AddRange(GetBytes(0x0040));
                send_buffer.AddRange(GetBytes(0x0001));
                send_buffer.AddRange(GetBytes(0x0000));

                // Unit 0 is a broadcast, so Query waits 100 ms and returns without reading; the
                // error check can fail only on the external-query path.
                Query(0, basicMsgLen, 256);
                if (error != Errors.NO_ERROR)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// End Adressing standard mobile
        /// </summary>
        /// <remarks>
        /// This function stop a Adressing for standard mobile devices
        /// </remarks>
        private bool ZA_USER_CODES_AutoadressingEnd()
        {
            ushort basicMsgLen = 8;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.AddRange(GetBytes(0x0040));
            send_buffer.AddRange(GetBytes(0x0003));
            send_buffer.AddRange(GetBytes(0x0000));

            // Also a broadcast, so no reply is read; the return value only reflects the error
            // Query left.
            Query(0, basicMsgLen, 256);
            if (error != Errors.NO_ERROR)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save ParameterSetId and ParameterSetIndex
        /// </summary>
        /// <remarks>
        /// This function use for Backup for standard mobile devices
        /// </remarks>
        public void ZA_USER_CODES_SaveParameterSetIdAndIndex(byte address, UInt16 ParameterSetId, UInt16 ParameterSetIndex)
        {
            // Unit id + function code + two sub-codes + 2-byte id + 2-byte index = 8 bytes.
            ushort basicMsgLen = 8;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x55);//add MEI type
            send_buffer.Add(0x01);
            send_buffer.AddRange(GetBytes(ParameterSetId));
            send_buffer.AddRange(GetBytes(ParameterSetIndex));

            Query(address, basicMsgLen, 256);
            if (error == Errors.NO_ERROR)
            {
                // The reply echoes the id at byte 3 and the index at byte 5. A mismatch sets
                // WRONG_RESPONSE_VALUE and also throws, so callers must handle the exception.
                UInt16 tempId = ToUInt16(receive_buffer.ToArray(), 3);
                if (tempId != ParameterSetId)
                {
                    error = Errors.WRONG_RESPONSE_VALUE;
                    throw new Exception();
                }
                UInt16 tempIndex = ToUInt16(receive_buffer.ToArray(), 5);
                if (tempIndex != ParameterSetIndex)
                {
                    error = Errors.WRONG_RESPONSE_VALUE;
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Write data from file
        /// </summary>
        /// <remarks>
        /// This function initializes the file transfer with 
        /// a specified block size
        /// </remarks>
        public bool ZA_USER_CODES_InitBootloaderFile(byte address, UInt16 BlockSize)
        {
            // Only the error from Query is checked; the reply's content and function code are not
            // inspected.
            ushort basicMsgLen = 9;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x0A);//add MEI type
            send_buffer.Add(0x00);
            send_buffer.AddRange(GetBytes(0x0000));
            send_buffer.AddRange(GetBytes(BlockSize));

            Query(address, basicMsgLen, 256);
            if (error != Errors.NO_ERROR)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Write data from file
        /// </summary>
        /// <remarks>
        /// If the end of the block is reached without completing the transfer, the 
        /// complete received block is rejected again and programming continues with a new block.
        /// </remarks>
        public bool ZA_USER_CODES_WriteBootloaderFile(byte address, byte[] data)
        {
            if (data == null)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return false;
            }

            // Data must be 1 to 248 bytes; null and empty arrays are both reported as
            // ZERO_REGISTERS_REQUESTED.
            if (data.Length < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return false;
            }
            else if (data.Length > 248)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return false;
            }

            // Unit id + function code + two sub-codes = 4, plus the data; 248 bytes of data gives
            // 252.
            ushort basicMsgLen = (ushort)(4 + data.Length);

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x0A);//add MEI type
            send_buffer.Add(0x01);

            send_buffer.AddRange(data);

            Query(address, basicMsgLen, 256);
            if (error != Errors.NO_ERROR)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Write data from file
        /// </summary>
        /// <remarks>
        /// if the programming should be completed now. 
        /// If no further data block follows, the programming process can be stopped 
        /// by calling the function with fewer data words
        /// </remarks>
        public bool ZA_USER_CODES_WriteBootloaderFileFinishTransfer(byte address, byte[] data, UInt16 BlockSize)
        {
            if (data == null)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return false;
            }

            // The final block may hold 1 to 247 bytes, one fewer than a normal block.
            if (data.Length < 1)
            {
                error = Errors.ZERO_REGISTERS_REQUESTED;
                return false;
            }
            else if (data.Length > 247)
            {
                error = Errors.TOO_MANY_REGISTERS_REQUESTED;
                return false;
            }

            // Six fixed bytes include the 2-byte length prefix added below: 100 data bytes gives
            // 106.
            ushort basicMsgLen = (ushort)(6 + data.Length);

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x0A);//add MEI type
            send_buffer.Add(0x02);

            // The data length is sent as a 16-bit prefix ahead of the bytes.
            send_buffer.AddRange(GetBytes(Convert.ToUInt16(data.Length)));

            send_buffer.AddRange(data);

            Query(address, basicMsgLen, 256);
            if (error != Errors.NO_ERROR)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Test Controller
        /// </summary>
        /// <remarks>
        /// The function calculates the 16-bit sum of the data bytes transferred as payload data 
        /// and checks for transmission errors.
        /// </remarks>
        public ushort[] ZA_USER_CODES_Testcontrol(ushort[] data)
        {
            List<ushort> tempArray2 = new List<ushort>();

            // Unit id + function code + 2-byte marker = 4, plus two bytes per word; a null array
            // throws at Count().
            ushort basicMsgLen = Convert.ToUInt16(4 + data.Count() * 2);
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.AddRange(GetBytes(0x55AA));

            for (int i = 0; i < data.Count(); i++)
            {
                send_buffer.AddRange(GetBytes(data[i]));
            }

            // The request always goes to unit 247, whatever unit the instance normally talks to.
            Query(247, basicMsgLen, 256);
            if (error == Errors.NO_ERROR)
            {
                if (receive_buffer.Count > 0)
                {
                    // Words are read in pairs starting at index 3 of the reply; on error or an
                    // empty reply the result is an empty array, not null.
                    for (int i = 3; i < receive_buffer.Count(); i += 2)
                    {
                        tempArray2.Add(ToUInt16(receive_buffer.ToArray(), i));
                    }
                }
            }

            return tempArray2.ToArray();
        }

        /// <summary>
        /// Write data from file
        /// </summary>
        /// <remarks>
        /// if the programming should be completed now. 
        /// If no further data block follows, the programming process can be stopped 
        /// by calling the function with fewer data words
        /// </remarks>
        public bool ZA_USER_CODES_WriteBootloaderFileFinishCRC(byte address, byte[] data)
        {
            ushort basicMsgLen = 10;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x0A);//add MEI type
            send_buffer.Add(0x03);
            send_buffer.AddRange(GetBytes(0x0000));
            // The CRC16 is computed locally over the whole data array and sent as a 16-bit value;
            // a null array throws here.
            send_buffer.AddRange(GetBytes(DranoDor.ModbusBase.CRC16.calcCRC16(data, 0, data.Length)));

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return false;

            // Besides the error, only the function code of the reply is checked.
            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return false;
            }

            return true;
        }

        /// <summary>
        /// If the specified file is opened for read access, the function returns this "file handle" to the Client side. 
        /// This handle is required in the subsequent READ, CLOSE IL functions.
        /// </summary>
        public byte ZA_USER_CODES_FTP_OpenData(byte address, ZA_USER_CODES_FTP_Mode mode, byte driveId, string dataName)
        {
            ushort basicMsgLen = 6;

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x00);
            send_buffer.Add((byte)mode);
            send_buffer.Add(driveId);

            // The name is sent as code page 1252 bytes followed by a zero terminator; characters
            // 1252 cannot encode are replaced by the encoding's fallback character.
            byte[] temp = ConvertFromTF8toANSIByteArray(dataName);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            // Six fixed bytes plus the encoded name and its terminator: a 5-character name gives
            // 12.
            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length + 1);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return 0;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return 0;
            }

            // The file handle is reply byte 3. On error the method returns 0, so a handle value of
            // 0 cannot be told apart from a failure.
            return receive_buffer[3];
        }


        public void ZA_USER_CODES_FTP_DeleteData (byte address, string dataName)
        {
            // Five fixed bytes; the encoded name and its terminator are added below.
            ushort basicMsgLen = 5;

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x08);
            send_buffer.Add(0x00);

            byte[] temp = ConvertFromTF8toANSIByteArray(dataName);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            // Example: a 6-byte name gives 5 + 6 + 1 = 12.
            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length + 1);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return ;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return ;
            }

            return;
        }
        public void ZA_USER_CODES_FTP_StartData(byte address, string dataName)
        {
            // Same layout as delete, with a different second sub-code; only error and function
            // code are checked.
            ushort basicMsgLen = 5;

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);      //add function code
            send_buffer.Add(0x14);   //add MEI type
            send_buffer.Add(0x08);
            send_buffer.Add(0x02);
            byte[] temp = ConvertFromTF8toANSIByteArray(dataName);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length + 1);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return;
            }

            return;
        }
        public void ZA_USER_CODES_FTP_RenameData(byte address, string dataNameOld, string dataNameNew)
        {
            ushort basicMsgLen = 5;

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);      //add function code
            send_buffer.Add(0x14);   //add MEI type
            send_buffer.Add(0x08);
            send_buffer.Add(0x01);

            // Both names are encoded to code page 1252 and each is sent with its own zero
            // terminator, old name first.
            byte[] tempOld = ConvertFromTF8toANSIByteArray(dataNameOld);
            byte[] tempNew = ConvertFromTF8toANSIByteArray(dataNameNew);
            send_buffer.AddRange(tempOld);
            send_buffer.Add(0x00);
            send_buffer.AddRange(tempNew);
            send_buffer.Add(0x00);

            // The length comes from the encoded name bytes plus their NUL terminators.
            basicMsgLen = Convert.ToUInt16(basicMsgLen + (tempOld.Length + 1) + (tempNew.Length + 1));
            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return;
            }

            return;
        }
        public List<byte> ZA_USER_CODES_FTP_ReadData(byte address, byte fileHandle, byte maxByteCount)
        {
            UInt16 basicMsgLen = 6;
            List<byte> result = new List<byte>();

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x01);
            send_buffer.Add(fileHandle);
            send_buffer.Add(maxByteCount);

            // maxByteCount + 8 sets the byte count at which a gap in the reply is accepted after a
            // single extra poll.
            Query(address, basicMsgLen, Convert.ToUInt16(maxByteCount + 8));

            if (error != Errors.NO_ERROR)
                return null;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            // At least function code, two sub-codes, handle and a length byte are needed before
            // any data can be read.
            if (receive_buffer.Count < 5)
            {
                if (receive_buffer.Count < 5)
                    error = Errors.WRONG_RESPONSE_REGISTERS;

                return null;
            }

            int acount = 5;
            // Byte 4 holds the announced data length, and the data starts at index 5.
            int lenghttemp = receive_buffer[4];
            int allCount = receive_buffer.Count;

            // Copies only the announced bytes that actually arrived. Example: length 10 with a
            // 12-byte reply copies indices 5 to 11, that is 7 bytes.
            for (int i = acount; i < (5 + lenghttemp); i++)
            {
                if (i < allCount)
                    result.Add(receive_buffer[i]);
            }

            return result;
        }
        public void ZA_USER_CODES_FTP_CloseData(byte address, byte fileHandle)
        {
            // Unit id + function code + two sub-codes + handle = 5 bytes.
            ushort basicMsgLen = 5;

            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x04);
            send_buffer.Add(fileHandle);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return;
            }

            return;
        }
        public void ZA_USER_CODES_FTP_WriteData(byte address, byte fileHandle, byte[] data)
        {
            UInt16 basicMsgLen = 6;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x02);
            send_buffer.Add(fileHandle);
            // The length byte is data.Length cast to a byte, so only its low 8 bits are sent; a
            // null array throws here.
            send_buffer.Add((byte)data.Length);
            send_buffer.AddRange(data);
            // Six fixed bytes plus the data: 20 bytes gives 26.
            basicMsgLen += Convert.ToUInt16(data.Length);

            Query(address, basicMsgLen, 8);

            if (error != Errors.NO_ERROR)
                return;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return;
            }

            if (receive_buffer.Count < 5)
            {
                error = Errors.WRONG_RESPONSE_REGISTERS;
                return;
            }

            // Reply byte 4 must equal the number of bytes written; otherwise
            // EXCEPTION_SERVER_DEVICE_FAILURE is reported.
            if (receive_buffer[4] != data.Length)
                error = Errors.EXCEPTION_SERVER_DEVICE_FAILURE;

            return;
        }

        public string ZA_USER_CODES_FTP_ReadFileNames_FirstCall(byte address, string filter)
        {
            string result = "";
            UInt16 basicMsgLen = 6;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x10);
            send_buffer.Add(0x02);

            // The filter is sent as code page 1252 bytes followed by a zero byte.
            byte[] temp = ConvertFromTF8toANSIByteArray(filter);
            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return null;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            // A reply under 5 bytes sets an error but still returns the empty string, not null.
            if (receive_buffer.Count < 5)
            {
                error = Errors.WRONG_RESPONSE_REGISTERS;
            }
            else
            {
                List<byte> tempresult = new List<byte>();

                // Takes bytes from index 4 up to but not including the last byte, then decodes
                // them as code page 1252.
                for (int i = 4; i < receive_buffer.Count - 1; i++)
                {
                    tempresult.Add(receive_buffer[i]);
                }

                result = ConvertFromByteArrayToUTF8(tempresult.ToArray());
            }

            return result;

        }
        public string ZA_USER_CODES_FTP_ReadFileNames_RepeatedCall(byte address, string filter)
        {
            string result = "";
            ushort basicMsgLen = 6;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x10);
            // Same request and parsing as the first call; only this sub-code differs, and it is
            // used for the repeated reads after the first.
            send_buffer.Add(0x04);

            byte[] temp = ConvertFromTF8toANSIByteArray(filter);
            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return null;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            if (receive_buffer.Count < 5)
            {
                error = Errors.WRONG_RESPONSE_REGISTERS;
            }
            else
            {
                List<byte> tempresult = new List<byte>();

                for (int i = 4; i < receive_buffer.Count - 1; i++)
                {
                    tempresult.Add(receive_buffer[i]);
                }

                result = ConvertFromByteArrayToUTF8(tempresult.ToArray());
            }

            return result;
        }

        public string ZA_USER_CODES_FTP_ReadFileSize(byte address, string name)
        {
            string result = "";
            ushort basicMsgLen = 6;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x10);
            // Same request and parsing as the file-name reads; the size comes back as decoded
            // text, not as a number.
            send_buffer.Add(0x00);

            byte[] temp = ConvertFromTF8toANSIByteArray(name);
            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return null;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            if (receive_buffer.Count < 5)
            {
                error = Errors.WRONG_RESPONSE_REGISTERS;
            }
            else
            {
                List<byte> tempresult = new List<byte>();

                for (int i = 4; i < receive_buffer.Count - 1; i++)
                {
                    tempresult.Add(receive_buffer[i]);
                }

                result = ConvertFromByteArrayToUTF8(tempresult.ToArray());
            }

            return result;
        }
        public string ZA_USER_CODES_FTP_ReadLastModifiedTime(byte address, string name)
        {
            string result = "";
            ushort basicMsgLen = 6;
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x67);//add function code
            send_buffer.Add(0x14);//add MEI type
            send_buffer.Add(0x10);
            // Same request and parsing again; the time value is returned as decoded text.
            send_buffer.Add(0x01);

            byte[] temp = ConvertFromTF8toANSIByteArray(name);
            basicMsgLen = Convert.ToUInt16(basicMsgLen + temp.Length);
            send_buffer.AddRange(temp);
            send_buffer.Add(0x00);

            Query(address, basicMsgLen, 256);

            if (error != Errors.NO_ERROR)
                return null;

            if (receive_buffer[0] != 0x67)
            {
                error = Errors.WRONG_RESPONSE_FUNCTION_CODE;
                return null;
            }

            if (receive_buffer.Count < 5)
            {
                error = Errors.WRONG_RESPONSE_REGISTERS;
            }
            else
            {
                List<byte> tempresult = new List<byte>();

                for (int i = 4; i < receive_buffer.Count - 1; i++)
                {
                    tempresult.Add(receive_buffer[i]);
                }

                result = ConvertFromByteArrayToUTF8(tempresult.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Returns the object ID list.       
        /// </summary>
        /// <returns></returns>
        public clsObjectIdList GetObjectIdList(byte adress, ushort ObjectId, byte language)
        {
            // GetObject runs the whole multi-round request; null means the exchange failed, and
            // then no conversion is tried.
            clsResponseObject result = new clsResponseObject();
            result = GetObject(adress, ObjectId, language);
            if (result == null)
                return null;
            // The raw sub records are parsed again as an object id list, whatever object type
            // GetObject found.
            return ConvertFromResponseSubsToObjectIdList(result.ResponseSubs);
        }
        /// <summary>
        /// Returns the object menu object.       
        /// </summary>
        /// <returns></returns>
        public clsObjectMenu GetObjectMenu(byte adress, ushort ObjectId, byte language)
        {
            clsObject result = new clsObject();
            result = GetObject(adress, ObjectId, language);
            // Unlike the other wrappers, this one checks error instead of a null result; error can
            // also come from nested enum or list requests made inside GetObject.
            if (error == Errors.NO_ERROR)
                return ConvertFromResponseSubsToObjectMenu(result.ResponseSubs);
            else
                return null;
        }

        /// <summary>
        /// Returns the Object with the given Object ID.
        /// </summary>
        /// <remarks>
        /// The Objekt Header and the Subss of the Objekt are separately.
        /// </remarks>
        /// <param name="adress"></param>
        /// <param name="ObjectId"></param>
        /// <returns></returns>
        public clsObject GetObject(byte adress, ushort ObjectId, byte language)
        {
            // Gathers one object that may span several replies: each round asks for the next sub
            // id and adds the reply's sub records to rawData.
            clsResponseHeader responseHeader = new clsResponseHeader();
            List<byte> rawData = new List<byte>();
            int NumberOfObjects = 0;

            // 0xFF starts the loop and NextSubID 0 asks for the object from its first sub record.
            responseHeader.MoreFollows = 0xFF;
            responseHeader.NextSubID = 0x00;

            while (responseHeader.MoreFollows == 0xFF)
            {
                // Each round sends the NextSubID from the previous reply's header, so the device
                // continues where the previous reply stopped.
                SendMenuRequest(adress, ObjectId, responseHeader.NextSubID, language);

                if (error == Errors.NO_ERROR)
                {
                    responseHeader = GetResponseHeader();
                    // The object counts of all rounds are summed, so the parser below knows how
                    // many records rawData holds in total.
                    NumberOfObjects += responseHeader.NumberOfObjects;
                    rawData.AddRange(GetMenuResponseData());//add only Data byte - MEI type through data
                }
                else
                    responseHeader.MoreFollows = 0x00;
            }

            if (error == Errors.NO_ERROR)
            {
                clsObject responseObject = new clsObject();
                responseObject.MEI_type = responseHeader.MEI_type;
                responseObject.MoreFollows = responseHeader.MoreFollows;
                responseObject.NextSubID = responseHeader.NextSubID;
                responseObject.NumberOfObjects = responseHeader.NumberOfObjects;
                responseObject.ObjectID = responseHeader.ObjectID;
                // The header fields come from the last round's reply, and the sub records from all
                // rounds together.
                responseObject.ResponseSubs = CbyteToResponseSubs(0, rawData, NumberOfObjects);
                // A truncated record stream sets error inside the parser, and the whole object is
                // then dropped.
                if (error != Errors.NO_ERROR)
                    return null;

                // The type byte of sub record 0x01 selects which typed view is filled below.
                responseObject.ObjectType = GetObjectType(responseObject.ResponseSubs);

                switch (responseObject.ObjectType)
                {
                    case ObjectTypes.MOTyp_MenInfo:
                    case ObjectTypes.MOTyp_MenAst:
                    case ObjectTypes.MOTyp_ObjPara:
                    case ObjectTypes.MOTyp_ObjEnum:
                    case ObjectTypes.MOTyp_ObjMult:
                    case ObjectTypes.MOTyp_ObjClock:
                    case ObjectTypes.MOTyp_ObjDate:
                    case ObjectTypes.MOTyp_ObjTime16:
                    case ObjectTypes.MOTyp_ObjTime32:
                    case ObjectTypes.MOTyp_ObjDate16:
                        // Parameter-like objects get their header fields copied onto the parameter
                        // data object.
                        clsObjectHeader objHeader = GetObjectHeader(responseObject.ResponseSubs);
                        responseObject.DataObject = GetObjectData32(responseObject.ResponseSubs);

                        if (responseObject.DataObject != null)
                        {
                            responseObject.DataObject.MEI107_ObjectID = objHeader.MEI107_ObjectID;
                            responseObject.DataObject.ObjectType = objHeader.ObjectType;
                            responseObject.DataObject.ObjectVersion = objHeader.ObjectVersion;
                            responseObject.DataObject.ParameterProperties = objHeader.ParameterProperties;
                            responseObject.DataObject.MEI107_MultiPageID = objHeader.MEI107_MultiPageID;
                            responseObject.DataObject.MEI107_HelpObjectID = objHeader.MEI107_HelpObjectID;
                            responseObject.DataObject.ObjectStatus = objHeader.ObjectStatus;

                            for (int i = 0; i < responseObject.DataObject.ParameterList.Count; i++)
                            {
                                // A parameter with a non-zero enum table id and a source of at
                                // most 247 gets its enum table through a nested multi-round
                                // request to the same address; that request overwrites the shared
                                // buffers and error.
                                if (((responseObject.DataObject.ParameterList[i].IdEnumTable > 0) & (responseObject.DataObject.ParameterList[i].ParameterSource <= 247)))
                                {
                                    if (responseObject.DataObject.ParameterList[i].IdEnumTable == 32785)
                                    {
                                        responseObject.DataObject.ParameterList[i].EnumData = GetEnumDataObject(adress, responseObject.DataObject.ParameterList[i].IdEnumTable, language).EnumObjectList;
                                    }
                                    else
                                    {
                                        responseObject.DataObject.ParameterList[i].EnumData = GetEnumDataObject(adress, responseObject.DataObject.ParameterList[i].IdEnumTable, language).EnumObjectList;
                                    }
                                }
                            }
                        }

                        break;
                    case ObjectTypes.MOTyo_MenProp:
                        responseObject.ObjectMenuProperties = ConvertFromResponseSubsToMenuProperties(responseObject.ResponseSubs);
                        // A menu-properties object triggers a nested GetObject through
                        // GetObjectIdList to load its object list, so one call can issue several
                        // chains of requests.
                        responseObject.ObjectMenuProperties.ObjectList = GetObjectIdList(adress, responseObject.ObjectMenuProperties.MEI107_ID_ObjectList, language);
                        break;
                    case ObjectTypes.MOTyp_DataLID:
                        responseObject.ObjectIdList = ConvertFromResponseSubsToObjectIdList(responseObject.ResponseSubs);
                        break;
                    case ObjectTypes.MOTyp_ObjMenu:
                        responseObject.ObjectMenu = ConvertFromResponseSubsToObjectMenu(responseObject.ResponseSubs);
                        break;
                    case ObjectTypes.MOTyp_ObjText:
                        responseObject.ObjectText = ConvertFromResponseSubsToObjectText(responseObject.ResponseSubs);
                        break;
                    default:
                        break;
                }

                return responseObject;
            }
            else
                return null;
        }

        /// <summary>
        /// Scans for the first sub record with id 0x01 and reads its first byte as the type; with
        /// no such record the type is OTyp_NA.
        /// </summary>
        ObjectTypes GetObjectType(List<clsResponseSubs> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i].SubID == 0x01)
                    return (ObjectTypes)data[i].ObjectData.ToArray()[0];
            }
            return ObjectTypes.OTyp_NA;
        }

        /// <summary>
        /// Builds a parameter list from records in which ids 0x07, 0x16, 0x25 and 0x34 each start a
        /// block of 15 consecutive records.
        /// </summary>
        public clsObjectData GetObjectData(List<clsResponseSubs> data)
        {
            clsObjectData responseObjectData = new clsObjectData();

            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x06:
                        responseObjectData.NumberOfParameter = data[i].ObjectData[0];
                        break;
                    case 0x07: // 16 bit parameter-data block array
                        // The block start is passed as the list position to read from (see
                        // GetParameter).
                        responseObjectData.ParameterList.Add(GetParameter(0x07, data));
                        break;
                    case 0x16: // 16 bit parameter-data block array
                        responseObjectData.ParameterList.Add(GetParameter(0x16, data));
                        break;
                    case 0x25: // 16 bit parameter-data block array
                        responseObjectData.ParameterList.Add(GetParameter(0x25, data));
                        break;
                    case 0x34: // 16 bit parameter-data block array
                        responseObjectData.ParameterList.Add(GetParameter(0x34, data));
                        break;
                    default:
                        break;
                }
            }

            return responseObjectData;
        }

        /// <summary>
        /// 32-bit variant: 0x07 gives the assistant table id and 0x08 the parameter count, and ids
        /// 9, 17, 25 and 33 each start a block of 8 records.
        /// </summary>
        public clsObjectData GetObjectData32(List<clsResponseSubs> data)
        {
            clsObjectData responseObjectData = new clsObjectData();

            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x07:
                        // The table id is read as a 16-bit value from the start of the record.
                        responseObjectData.idAssistantTable = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x08:
                        responseObjectData.NumberOfParameter = data[i].ObjectData[0];
                        break;
                    case 9: // 32 bit package data block array
                        responseObjectData.ParameterList.Add(GetParameter32(0x09, data));
                        break;
                    case 17: // 32 bit package data block array
                        responseObjectData.ParameterList.Add(GetParameter32(0x11, data));
                        break;
                    case 25: // 32 bit package data block array
                        responseObjectData.ParameterList.Add(GetParameter32(0x19, data));
                        break;
                    case 33: // 32 bit package data block array
                        responseObjectData.ParameterList.Add(GetParameter32(0x21, data));
                        break;
                    default:
                        break;
                }
            }

            return responseObjectData;
        }

        /// <summary>
        /// Reads list positions pointer to pointer + 14 and dispatches on SubID minus pointer. It
        /// therefore expects the record with id n at list index n; fewer than pointer + 15 records
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public clsParameter GetParameter(int pointer, List<clsResponseSubs> data)
        {
            clsParameter responseObjectParameter = new clsParameter();
            for (int i = pointer; i < pointer + 0xF; i++)
            {
                switch (data[i].SubID - pointer)
                {
                    case 0x00:
                        responseObjectParameter.AccessLevel = data[i].ObjectData[0];
                        break;
                    case 0x01:
                        responseObjectParameter.MOCange_t = (MOChange_t)data[i].ObjectData[0];
                        break;
                    case 0x02:
                        // One record holds four single-byte properties: data type, source, min
                        // type and max type.
                        responseObjectParameter.ParameterPropertiesType = (MBDaten)data[i].ObjectData[0];
                        responseObjectParameter.ParameterPropertiesSource = (MSDTyp)data[i].ObjectData[1];
                        responseObjectParameter.ParameterPropertiesMin = (MSDTyp)data[i].ObjectData[2];
                        responseObjectParameter.ParameterPropertiesMax = (MSDTyp)data[i].ObjectData[3];
                        break;
                    case 0x03:
                        responseObjectParameter.ParameterSource = data[i].ObjectData[0];
                        break;
                    case 0x04:
                        responseObjectParameter.Parameter = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x05:
                        responseObjectParameter.LimitMin = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x06:
                        responseObjectParameter.LimitMax = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x07:
                        responseObjectParameter.Mask = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x08:
                        responseObjectParameter.a = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x09:
                        responseObjectParameter.b = data[i].ObjectData[0];
                        break;
                    case 0x0A:
                        responseObjectParameter.c = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x0B:
                        responseObjectParameter.d = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x0C:
                        responseObjectParameter.Description = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    case 0x0D:
                        responseObjectParameter.Unit = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    case 0x0E:
                        responseObjectParameter.IdEnumTable = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    default:
                        break;
                }
            }
            return responseObjectParameter;
        }

        /// <summary>
        /// Like GetParameter, but over 8 list positions starting at pointer, using the 32-bit
        /// record layout.
        /// </summary>
        public clsParameter GetParameter32(int pointer, List<clsResponseSubs> data)
        {
            clsParameter responseObjectParameter = new clsParameter();
            for (int i = pointer; i < (pointer + 0x8); i++)
            {
                switch (data[i].SubID - pointer)
                {
                    case 0x00:
                        responseObjectParameter.AccessLevel = data[i].ObjectData[0];
                        break;
                    case 0x01:
                        responseObjectParameter.MOCange_t = (MOChange_t)data[i].ObjectData[0];
                        break;
                    case 0x02:
                        responseObjectParameter.ParameterPropertiesType = (MBDaten)data[i].ObjectData[0];
                        responseObjectParameter.ParameterPropertiesSource = (MSDTyp)data[i].ObjectData[1];
                        responseObjectParameter.ParameterPropertiesMin = (MSDTyp)data[i].ObjectData[2];
                        responseObjectParameter.ParameterPropertiesMax = (MSDTyp)data[i].ObjectData[3];
                        break;
                    case 0x03:
                        responseObjectParameter.ParameterSource = data[i].ObjectData[0];
                        break;
                    case 0x04:
                        // Record offset 4 packs nine 4-byte values at offsets 0 to 32, so it needs
                        // 36 bytes: Parameter, LimitMin, LimitMax and Mask read unsigned, a to d
                        // read signed, and e read unsigned.
                        responseObjectParameter.Parameter = ConvertParameterValue(data[i].ObjectData.ToArray(), 0, MBDaten.MBDaten_ULong);
                        responseObjectParameter.LimitMin = ConvertParameterValue(data[i].ObjectData.ToArray(), 4, MBDaten.MBDaten_ULong);
                        responseObjectParameter.LimitMax = ConvertParameterValue(data[i].ObjectData.ToArray(), 8, MBDaten.MBDaten_ULong);
                        responseObjectParameter.Mask = ConvertParameterValue(data[i].ObjectData.ToArray(), 12, MBDaten.MBDaten_ULong);
                        responseObjectParameter.a = ConvertParameterValue(data[i].ObjectData.ToArray(), 16, MBDaten.MBDaten_SLong);
                        responseObjectParameter.b = ConvertParameterValue(data[i].ObjectData.ToArray(), 20, MBDaten.MBDaten_SLong);
                        responseObjectParameter.c = ConvertParameterValue(data[i].ObjectData.ToArray(), 24, MBDaten.MBDaten_SLong);
                        responseObjectParameter.d = ConvertParameterValue(data[i].ObjectData.ToArray(), 28, MBDaten.MBDaten_SLong);
                        responseObjectParameter.e = ConvertParameterValue(data[i].ObjectData.ToArray(), 32, MBDaten.MBDaten_ULong);
                        break;
                    case 0x05:
                        responseObjectParameter.Description = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    case 0x06:
                        responseObjectParameter.Unit = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    case 0x07:
                        responseObjectParameter.IdEnumTable = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    default:
                        break;
                }
            }
            return responseObjectParameter;
        }

        /// <summary>
        /// Fetches an enum table with the same multi-round loop as GetObject, then turns its
        /// records into value and description pairs.
        /// </summary>
        public clsEnumData GetEnumDataObject(byte adress, ushort ObjectId, byte language)
        {
            clsEnumData responseEnumData = new clsEnumData();

            clsResponseHeader responseHeader = new clsResponseHeader();
            List<byte> rawData = new List<byte>();
            int NumberOfObjects = 0;

            responseHeader.MoreFollows = 0xFF;
            responseHeader.NextSubID = 0x00;

            while (responseHeader.MoreFollows == 0xFF)
            {
                SendMenuRequest(adress, ObjectId, responseHeader.NextSubID, language);

                if (error == Errors.NO_ERROR)
                {
                    responseHeader = GetResponseHeader();
                    NumberOfObjects += responseHeader.NumberOfObjects;
                    rawData.AddRange(GetMenuResponseData());//add only Data byte - MEI type through data
                }
                else
                    responseHeader.MoreFollows = 0x00;
            }

            if (error == Errors.NO_ERROR)
            {
                List<clsResponseSubs> responseObject;
                responseObject = CbyteToResponseSubs(0, rawData, NumberOfObjects);
                // If the record stream is truncated, the table is returned empty with error set,
                // instead of null.
                if (error != Errors.NO_ERROR)
                    return responseEnumData;

                for (int i = 0; i < responseObject.Count; i++)
                {
                    switch (responseObject[i].SubID)
                    {
                        case 0x00:
                            responseEnumData.MEI107_ObjectID = ToUInt16(responseObject[i].ObjectData.ToArray(), 0);
                            break;
                        case 0x01:
                            responseEnumData.ObjectType = (ObjectTypes)responseObject[i].ObjectData[0];
                            break;
                        case 0x02:
                            responseEnumData.ObjectVersion = ToUInt16(responseObject[i].ObjectData.ToArray(), 0);
                            break;
                        case 0x03:
                            responseEnumData.NumberOfParameter = responseObject[i].ObjectData[0];
                            break;
                        default:
                            // Every record with an id above 0x03 is one entry: a signed 4-byte
                            // value followed by description text. Example: 00 00 00 05 'O' 'n'
                            // gives value 5 with the text "On".
                            if (responseObject[i].SubID > 0x03)
                            {
                                clsEnumObject enumObject = new clsEnumObject();
                                enumObject.EnumValue = Convert.ToInt32(ConvertParameterValue(responseObject[i].ObjectData.ToArray(), 0, MBDaten.MBDaten_SLong));
                                List<byte> desc = new List<byte>();
                                for (int v = 4; v < responseObject[i].ObjectData.Count; v++)
                                {
                                    desc.Add(responseObject[i].ObjectData[v]);
                                }
                                enumObject.EnumDescription = ConvertFromByteArrayToUTF8(desc.ToArray());

                                responseEnumData.EnumObjectList.Add(enumObject);
                            }
                            break;
                    }
                }

            }

            return responseEnumData;
        }

        /// <summary>
        /// Decodes bytes as Windows code page 1252 text. The detour through UTF-8 bytes gives the
        /// same string as decoding with code page 1252 directly.
        /// </summary>
        public string ConvertFromByteArrayToUTF8(byte[] data)
        {
            Encoding iso = Encoding.GetEncoding(1252);
            Encoding utf8 = Encoding.UTF8;

            byte[] utfBytes = Encoding.Convert(iso, utf8, data);

            return Encoding.UTF8.GetString(utfBytes);
        }

        /// <summary>
        /// Encodes a string to code page 1252 bytes. Characters that code page cannot represent are
        /// replaced by the encoding's fallback character, so the byte count equals the number of
        /// UTF-16 code units.
        /// </summary>
        public byte[] ConvertFromTF8toANSIByteArray(string data)
        {
            Encoding iso = Encoding.GetEncoding(1252);
            
            return Encoding.Convert(Encoding.UTF8, iso, Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// Reads a number whose most significant byte comes first and returns it widened to long;
        /// types the second switch does not list give 0.
        /// </summary>
        long ConvertParameterValue(byte[] value, int start, MBDaten type)
        {
            long result = 0;
            byte[] tempData;
            switch (type)
            {
                case MBDaten.MBDaten_UChar:
                    tempData = new byte[1];
                    Array.Copy(value, start, tempData, 0, 1);
                    break;
                case MBDaten.MBDaten_ULong:
                    goto case MBDaten.MBDaten_SLong;
                case MBDaten.MBDaten_SLong:
                    tempData = new byte[4];
                    // Reverses the four bytes so BitConverter, which reads in host order, sees
                    // them least significant first on little-endian hosts. Example: 00 00 01 2C
                    // becomes 2C 01 00 00, which reads as 300.
                    for (int i = 0; i <= 3; i++)
                    {
                        tempData[i] = value[start + 3 - i];
                    }
                    break;
                default:
                    tempData = new byte[2];
                    for (int i = 0; i <= 1; i++)
                    {
                        tempData[i] = value[start + 2 - i];
                    }
                    break;
            }

            switch (type)
            {
                case MBDaten.MBDaten_UChar:
                    result = Convert.ToInt64(tempData);
                    break;
                case MBDaten.MBDaten_Schar:
                    result = Convert.ToInt64(BitConverter.ToInt16(tempData, 0));
                    break;
                case MBDaten.MBDaten_UInt:
                    result = Convert.ToInt64(BitConverter.ToUInt16(tempData, 0));
                    break;
                case MBDaten.MBDaten_SInt:
                    result = Convert.ToInt64(BitConverter.ToInt16(tempData, 0));
                    break;
                case MBDaten.MBDaten_ULong:
                    // The unsigned read keeps FF FF FF FF as 4294967295, while the signed case
                    // below gives -1 for the same bytes.
                    result = Convert.ToInt64(BitConverter.ToUInt32(tempData, 0));
                    break;
                case MBDaten.MBDaten_SLong:
                    result = Convert.ToInt64(BitConverter.ToInt32(tempData, 0));
                    break;
            }

            return result;
        }

        clsObjectText ConvertFromResponseSubsToObjectText(List<clsResponseSubs> data)
        {
            // Fills the common header fields and then the text-specific records.
            clsObjectText td2 = new clsObjectText();
            clsObjectHeader objHeader = new clsObjectHeader();
            objHeader = GetObjectHeader(data);

            td2.MEI107_ObjectID = objHeader.MEI107_ObjectID;
            td2.ObjectType = objHeader.ObjectType;
            td2.ObjectVersion = objHeader.ObjectVersion;
            td2.ParameterProperties = objHeader.ParameterProperties;
            td2.MEI107_MultiPageID = objHeader.MEI107_MultiPageID;
            td2.MEI107_HelpObjectID = objHeader.MEI107_HelpObjectID;
            td2.ObjectStatus = objHeader.ObjectStatus;

            // Scanning starts at list index 7, past the seven header records. Each record with an
            // id above 0x09 sets AddText, so after the loop AddText holds the text of the last
            // such record.
            for (int i = 7; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x07:
                        td2.ShortText = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    case 0x08:
                        td2.picNumber = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x09:
                        td2.NumberOfTextFragments = data[i].ObjectData.ToArray()[0];
                        break;
                    default:
                        if (data[i].SubID > 0x09)
                        {
                            // Every sub above 0x09 is appended to AddText in the order received.
                            td2.AddText = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        }
                        break;
                }
            }

            return td2;
        }

        clsObjectMenuProperties ConvertFromResponseSubsToMenuProperties(List<clsResponseSubs> data)
        {
            clsObjectMenuProperties MenuProperties = new clsObjectMenuProperties();

            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x00:
                        // Only the first byte of record 0x00 is kept as the object id.
                        MenuProperties.ObjectId = data[i].ObjectData[0]; // subid
                        break;
                    case 0x01:
                        MenuProperties.ObjectType = (ObjectTypes)data[i].ObjectData[0];
                        break;
                    case 0x02:
                        MenuProperties.ObjectVersion = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x03:
                        MenuProperties.VersionMenuSystem = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    case 0x04:
                        // Record 0x04 packs nine 16-bit settings at even offsets 0 to 16, so it
                        // must be at least 18 bytes long.
                        MenuProperties.Language = ToUInt16(data[i].ObjectData.ToArray(), 0);

                        MenuProperties.View = ToUInt16(data[i].ObjectData.ToArray(), 2);
                        MenuProperties.EnableStartStop = ToUInt16(data[i].ObjectData.ToArray(), 4);
                        MenuProperties.DisplayContrast = ToUInt16(data[i].ObjectData.ToArray(), 6);
                        MenuProperties.BacklightAktiv = ToUInt16(data[i].ObjectData.ToArray(), 8);
                        MenuProperties.BacklightInaktiv = ToUInt16(data[i].ObjectData.ToArray(), 10);
                        MenuProperties.BacklightDelayTime = ToUInt16(data[i].ObjectData.ToArray(), 12);
                        MenuProperties.BacklightDimmingTime = ToUInt16(data[i].ObjectData.ToArray(), 14);
                        MenuProperties.Accesslevel = ToUInt16(data[i].ObjectData.ToArray(), 16);
                        break;
                    case 0x05:
                        MenuProperties.MEI107_Source = data[i].ObjectData[0];
                        break;
                    case 0x06:
                        MenuProperties.MainMenuID = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x07:
                        MenuProperties.MEI107_StartObjectID = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x08:
                        MenuProperties.MB_DATA_Source = data[i].ObjectData[0];
                        break;
                    case 0x09:
                        // The object list id comes either as a single byte or as a 16-bit value,
                        // depending on the record length.
                        if (data[i].ObjectData.Count == 1)
                        {
                            MenuProperties.MEI107_ID_ObjectList = data[i].ObjectData[0];
                        }
                        else
                        {
                            MenuProperties.MEI107_ID_ObjectList = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        }

                        break;
                    default:
                        break;
                }
            }

            return MenuProperties;
        }

        clsObjectIdList ConvertFromResponseSubsToObjectIdList(List<clsResponseSubs> data)
        {
            // Header records 0x00 to 0x03 are read first; the lists that follow are laid out in
            // two ways, depending on how many records there are.
            clsObjectIdList objectIdList = new clsObjectIdList();


            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x00:
                        objectIdList.MEI107_ListId = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x01:
                        objectIdList.ObjectType = (ObjectTypes)data[i].ObjectData[0];
                        break;
                    case 0x02:
                        objectIdList.ObjectVersion = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x03:
                        objectIdList.NumberOfObjects = data[i].ObjectData[0];
                        break;
                }

                // With more than 7 records, each list spans a pair of record ids (0x04/0x05 access
                // levels, 0x06/0x07 sources, 0x08/0x09 ids); otherwise ids 4, 5 and 6 each hold a
                // whole list.
                if (data.Count > 0x7)
                {
                    switch (data[i].SubID)
                    {
                        case 0x04:
                        case 0x05:
                            // Values are signed 4-byte numbers read most significant byte first at
                            // steps of 4: an 8-byte record gives entries at offsets 0 and 4.
                            for (int a = 0; a < data[i].ObjectData.Count - 1; a += 4)
                            {
                                objectIdList.AccessLevelOfObjects.Add(Convert.ToInt32(ConvertParameterValue(data[i].ObjectData.ToArray(), a, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 0x06:
                        case 0x07:
                            for (int s = 0; s < data[i].ObjectData.Count - 1; s += 4)
                            {
                                objectIdList.SourceOfObjects.Add(Convert.ToInt32(ConvertParameterValue(data[i].ObjectData.ToArray(), s, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 0x08:
                        case 0x09:
                            for (int ids = 0; ids < data[i].ObjectData.Count - 1; ids += 4)
                            {
                                objectIdList.IDs.Add(Convert.ToInt32(ConvertParameterValue(data[i].ObjectData.ToArray(), ids, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    switch (data[i].SubID)
                    {
                        case 4:
                            for (int a = 0; a < data[i].ObjectData.Count - 1; a += 4)
                            {
                                objectIdList.AccessLevelOfObjects.Add(Convert.ToInt32(ConvertParameterValue(data[i].ObjectData.ToArray(), a, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 5:
                            for (int s = 0; s < data[i].ObjectData.Count - 1; s += 4)
                            {
                                objectIdList.SourceOfObjects.Add(Convert.ToInt32(ConvertParameterValue(data[i].ObjectData.ToArray(), s, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        case 6:
                            for (int ids = 0; ids < data[i].ObjectData.Count - 1; ids += 4)
                            {
                                objectIdList.IDs.Add(Convert.ToInt32(ConvertParameterValue(data[i].ObjectData.ToArray(), ids, MBDaten.MBDaten_SLong)));
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return objectIdList;
        }

        /// <summary>
        /// Returns the object menu properties object.       
        /// </summary>
        /// <returns></returns>
        public clsObjectMenuProperties GetMenuProperties(byte adress, ushort ObjectId, byte language)
        {
            // Runs the full object request and parses the same records as menu properties,
            // whatever object type GetObject found.
            clsResponseObject result = new clsResponseObject();
            result = GetObject(adress, ObjectId, language);
            if (result == null)
                return null;
            return ConvertFromResponseSubsToMenuProperties(result.ResponseSubs);
        }

        /// <summary>
        /// Sends a Menu Request via the ModbusBase.Query(...). 
        /// The Datapakat were assembled and is sended via the Query(...) 
        /// to the slave.
        /// </summary>
        /// <remarks>
        /// this funktion will be called from the function "GetObject".
        /// The result will be checked with "error".
        /// </remarks>
        /// <param name="adress"></param>
        /// <param name="ObjectID"></param>
        /// <param name="SubID"></param>
        /// <param name="language"></param>
        void SendMenuRequest(byte adress, ushort ObjectID, byte SubID, byte language)
        {
            // The request is function code 0x6B, a 0x02 byte, the 16-bit object id, the sub id to
            // start from and the language byte.
            InitTCPUDPMasterMessage();
            send_buffer.Add(0x6B);
            send_buffer.Add(0x02);
            send_buffer.AddRange(GetBytes(ObjectID));
            send_buffer.Add(SubID);
            send_buffer.Add(language);

            // 0x06 is passed as msg_len, and 256 as the gap threshold, because replies vary in
            // length.
            Query(adress, 0x06, 256);

            // A reply shorter than the 7-byte menu header is rejected, so GetResponseHeader can
            // read indices 1 to 6 without going out of range.
            if (error == Errors.NO_ERROR && receive_buffer.Count < 7)
                error = Errors.WRONG_MESSAGE_LEN;
        }

        /// <summary>
        /// Decodes the first 7 bytes of the bytearray to the response header.
        /// There are datas(byte) for MEI type, ObjektId, MoreFollows(bool), 
        /// NextSubId and NumberOfObjects.
        /// </summary>
        /// <remarks>
        /// This function will be called from the function "GetObject".
        /// </remarks>
        /// <returns>clsResponseHeader responseHeader</returns>
        clsResponseHeader GetResponseHeader()
        {
            // Reads the header from the reply after Query has removed the framing: MEI type at 1,
            // object id at 2 and 3, more-follows at 4, next sub id at 5 and record count at 6.
            return new clsResponseHeader()
            {
                MEI_type = receive_buffer[1],
                ObjectID = ToUInt16(receive_buffer.ToArray(), 2),
                MoreFollows = receive_buffer[4],
                NextSubID = receive_buffer[5],
                NumberOfObjects = receive_buffer[6],
            };
        }

        /// <summary>
        /// Returns the receive buffer without its first 7 bytes (function code, MEI-type, 
        /// object ID, more follows, nextsubid, number of objects), 
        /// which are already in the responseHeader 
        /// </summary>
        /// This function will be called from the function "GetObject".
        ///<returns>List 'data' containing sub-id, object length and the rest
        ///of the MEI-type </returns>
        List<byte> GetMenuResponseData()
        {
            List<byte> responseData = new List<byte>();
            // Everything from index 7 on is the record stream of this round.
            for (int i = 7; i < receive_buffer.Count; i++)
            {
                responseData.Add(receive_buffer[i]);
            }

            return responseData;
        }

        /// <summary>
        /// The Data of any Subs in the receive Buffer will decodet into
        /// the responsehaeder.
        /// </summary>
        /// <param name="pointer">set the Starting point in the "data"</param>
        /// <param name="data">tacked data</param>
        /// <param name="NumberOfObjects">reads the number of subs in the data</param>
        /// <returns>List containing the ID number of a sub, the length and
        /// the data(sub-id, object length and the actual data) </returns>
        List<clsResponseSubs> CbyteToResponseSubs(int pointer, List<byte> data, int NumberOfObjects)
        {
            // Parses NumberOfObjects records of the form id, length, data. Example: 01 02 AA BB 03
            // 01 CC with count 2 gives record 1 with AA BB and record 3 with CC.
            List<clsResponseSubs> responseSubs = new List<clsResponseSubs>();
            for (int i = 0; i < NumberOfObjects; i++)
            {
                // If a record's id and length bytes would run past the data, error is set and the
                // records parsed so far are returned.
                if (pointer + 2 > data.Count)
                {
                    error = Errors.WRONG_MESSAGE_LEN;
                    break;
                }

                clsResponseSubs responseSub = new clsResponseSubs();

                responseSub.SubID = data[pointer];
                pointer += 1;

                responseSub.ObjectLength = data[pointer];
                pointer += 1;

                // The same happens when a record's data would run past the end, so a truncated
                // round never reads out of range.
                if (pointer + responseSub.ObjectLength > data.Count)
                {
                    error = Errors.WRONG_MESSAGE_LEN;
                    break;
                }

                var subdata = new List<byte>();
                for (int j = pointer; j < pointer + responseSub.ObjectLength; j++)
                {
                    subdata.Add(data[j]);
                }
                responseSub.ObjectData = subdata;
                // The pointer moves past the data, so the next record starts directly after it.
                pointer += responseSub.ObjectLength;

                responseSubs.Add(responseSub);
            }

            return responseSubs;
        }



        /// <summary>
        /// Copies header records 0x00 to 0x06 into a header object; missing records leave their
        /// fields at default values.
        /// </summary>
        clsObjectHeader GetObjectHeader(List<clsResponseSubs> data)
        {
            clsObjectHeader objHeader = new clsObjectHeader();

            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x00:
                        objHeader.MEI107_ObjectID = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x01:
                        objHeader.ObjectType = (ObjectTypes)data[i].ObjectData.ToArray()[0];
                        break;
                    case 0x02:
                        objHeader.ObjectVersion = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x03:
                        objHeader.ParameterProperties = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x04:
                        objHeader.MEI107_MultiPageID = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x05:
                        objHeader.MEI107_HelpObjectID = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x06:
                        objHeader.ObjectStatus = (MOStats)data[i].ObjectData.ToArray()[0];
                        break;
                    default:
                        break;
                }
            }

            return objHeader;
        }

        /// <summary>
        /// Combines the common header with menu records 0x07 to 0x0A: object list id, top-level
        /// source, top-level id and title text.
        /// </summary>
        clsObjectMenu ConvertFromResponseSubsToObjectMenu(List<clsResponseSubs> data)
        {
            clsObjectMenu ObjMenu = new clsObjectMenu();
            clsObjectHeader objHeader = new clsObjectHeader();
            objHeader = GetObjectHeader(data);
            ObjMenu.MEI107_ObjectID = objHeader.MEI107_ObjectID;
            ObjMenu.ObjectType = objHeader.ObjectType;
            ObjMenu.ObjectVersion = objHeader.ObjectVersion;
            ObjMenu.ParameterProperties = objHeader.ParameterProperties;
            ObjMenu.MEI107_MultiPageID = objHeader.MEI107_MultiPageID;
            ObjMenu.MEI107_HelpObjectID = objHeader.MEI107_HelpObjectID;
            ObjMenu.ObjectStatus = objHeader.ObjectStatus;

            for (int i = 0; i < data.Count; i++)
            {
                switch (data[i].SubID)
                {
                    case 0x07:
                        ObjMenu.ObjectListID = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x08:
                        ObjMenu.SourceTopLevelMenu = data[i].ObjectData.ToArray()[0];
                        break;
                    case 0x09:
                        ObjMenu.IdTopLevelMenu = ToUInt16(data[i].ObjectData.ToArray(), 0);
                        break;
                    case 0x0A:
                        ObjMenu.MenuTitle = ConvertFromByteArrayToUTF8(data[i].ObjectData.ToArray());
                        break;
                    default:
                        break;
                }
            }

            return ObjMenu;
        }
    }
}
