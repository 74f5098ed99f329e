using System;

namespace DranoDor.ModbusBase.Extension.Internal {
    /// <summary>
    /// Each method builds one request (function code, subfunction, sub-subfunction, then payload)
    /// and calls query. On failure it leaves the reason in master.Error, where (Errors)0 means no
    /// error.
    /// </summary>
    public static class ModbusMasterInternal {
        /// <summary>
        /// Returns 0 on every failure path, so a 0 result can only be told apart from a device
        /// reply of 0 by checking master.Error.
        /// </summary>
        public static ushort zaAuthenticateDevice(this ModbusMaster master, byte unit_id, ushort pin) {

            // Define the query size
            var qSize = (ushort)(4 + 2);

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1);
            master.addSendBuffer((byte)SUBFUNCTIONS_CRYPTOGRAPHY.AUTHENTICATION);
            master.addSendBuffer((byte)AUTHENTICATION_SUBFUNCTIONS.CHECK_PIN);
            master.addRangeSendBuffer(master.getBytes(pin));
            master.query(unit_id, qSize);
            //Read authentication state if no error occured
            if (unit_id != 0) {
                if (master.Error != 0) {
                    return 0;
                }
                if (master.getReceiveBuffer[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1) {
                    master.Error = Errors.WRONG_RECV_FCT;
                    return 0;
                } else {
                    master.clearSendBuffer();
                return master.getReceiveBuffer[master.getReceiveBufferLength - 1];
                }
            } else {
                return 0;
            }

        }

        /// <summary>
        /// A failed query returns quietly with master.Error set. A reply that does not echo the
        /// values sets the error and also throws, so callers must handle both outcomes.
        /// </summary>
        public static void zaSaveParameterSetIdAndIndex(this ModbusMaster master, byte unit_id, ushort parameterSetId, ushort parameterSetIndex) {

            // Define the query size
            var qSize = (ushort)(4 + 4);

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_PARAMETERSPACE.USER_CODES_AND_SEG_INDEX);
            master.addSendBuffer((byte)ZA_USER_CODES.ID_AND_INDEX);
            master.addRangeSendBuffer(master.getBytes(parameterSetId));
            master.addRangeSendBuffer(master.getBytes(parameterSetIndex));
            master.query(unit_id, qSize);
            // The reply echoes the id at offset 3 and the index at offset 5. A mismatch in either
            // one is reported as VALIDATION_USER_CODE_ID.
            if (master.Error == 0) {
                // is correct ID and Subindex
                if (master.toUInt16(master.getReceiveBuffer, 3) != parameterSetId) {
                    master.Error = Errors.VALIDATION_USER_CODE_ID;
                    throw new Exception();
                }
                if (master.toUInt16(master.getReceiveBuffer, 5) != parameterSetIndex) {
                    master.Error = Errors.VALIDATION_USER_CODE_ID;
                    throw new Exception();
                }
            }

        }

        /// <summary>
        /// Returns the ushort at offset 3 of the reply. Since 0 is also the failure result, check
        /// master.Error.
        /// </summary>
        public static ushort zaBootloaderCommand(this ModbusMaster master, byte unit_id, ushort command) {

            // Define the query size
            byte SUBFUNCTION_SW_DOWNLOAD = 0x55;
            byte SUBFUNCTION_SW_DOWNLOAD_REQ_DOWNLOAD = 0xA0;

            ushort qSize = 9;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer(SUBFUNCTION_SW_DOWNLOAD);
            master.addSendBuffer(SUBFUNCTION_SW_DOWNLOAD_REQ_DOWNLOAD);

            master.addRangeSendBuffer(master.getBytes(command));

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return 0;
            }
            // Reply bytes 1 and 2 must echo the two subfunction bytes that were sent.
            if (master.getReceiveBuffer[1] != SUBFUNCTION_SW_DOWNLOAD || master.getReceiveBuffer[2] != SUBFUNCTION_SW_DOWNLOAD_REQ_DOWNLOAD) {
                master.Error = Errors.OFFSET_OUT_OF_RANGE;
                return 0;
            }
            return master.toUInt16(master.getReceiveBuffer, 3);
        }

        /// <summary>
        /// Opens a firmware download. All steps share the BEGIN_DOWNLOAD subfunction and are told
        /// apart by the step byte: 0 init, 1 data chunk, 2 size, 3 CRC, sent in that order.
        /// </summary>
        public static bool zaInitBootloaderFile(this ModbusMaster master, byte unit_id, ushort blockSize) {

            // Define the query size
            ushort qSize = 9;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_FILE_TRANSFER.BEGIN_DOWNLOAD);
            // Step byte 0 selects the init step.
            master.addSendBuffer(0);
            master.addRangeSendBuffer(master.getBytes(0)); //SYSTEM ID
            master.addRangeSendBuffer(master.getBytes(blockSize)); //Block Size

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one chunk of 1 to 248 bytes. Null or empty data sets DATA_IS_EMPTY and sends
        /// nothing.
        /// </summary>
        public static bool zaWriteBootloaderFile(this ModbusMaster master, byte unit_id, byte[] data) {
            if (data == null) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            if (data.Length < 1) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            // qSize below is 4 plus the chunk length, so a full 248-byte chunk gives 252.
            if (data.Length > 248) {
                master.Error = Errors.DATA_IS_TOO_BIG;
                return false;
            }

            // Define the query size
            ushort qSize = (ushort)(4 + data.Length);

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_FILE_TRANSFER.BEGIN_DOWNLOAD);
            master.addSendBuffer(1); //DATACHUNK
            master.addRangeSendBuffer(data); //DATA

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the byte count followed by the data itself. Data must hold 1 to 247 bytes.
        /// </summary>
        public static bool zaWriteBootloaderFileFinishTransfer(this ModbusMaster master, byte unit_id, byte[] data, ushort blockSize) {
            if (data == null) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            if (data.Length < 1) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            // With this cap, qSize is at most 6 + 247 = 253, and Convert.ToUInt16 on the length
            // cannot overflow.
            if (data.Length > 247) {
                master.Error = Errors.DATA_IS_TOO_BIG;
                return false;
            }

            // Define the query size
            ushort qSize = (ushort)(6 + data.Length);

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_FILE_TRANSFER.BEGIN_DOWNLOAD);
            master.addSendBuffer(2); //DATASIZE
            // A two-byte length goes ahead of the data. For 100 bytes this is getBytes(100).
            master.addRangeSendBuffer(master.getBytes(Convert.ToUInt16(data.Length)));
            master.addRangeSendBuffer(data); //DATA

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Final step, and the only download step that checks the function code of the reply.
        /// </summary>
        public static bool zaWriteBootloaderFileFinishCRC(this ModbusMaster master, byte unit_id, byte[] data) {

            // Define the query size
            ushort qSize = 10;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_FILE_TRANSFER.BEGIN_DOWNLOAD);
            master.addSendBuffer(3);
            master.addRangeSendBuffer(master.getBytes(0)); //Write Protection Code
            // The CRC16 covers every byte of data, from offset 0 to its full length.
            master.addRangeSendBuffer(master.getBytes(CRC16.calcCRC16(data, 0, data.Length)));

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return false;
            }
            if (master.getReceiveBuffer[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3) {
                master.Error = Errors.WRONG_RECV_FCT;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Authentication access control
        /// </summary>
        /// <param name="unit_id">device ID/unitId, if unitId is 0 the message is sent as broadcast.</param>
        /// <param name="pin">the pin is an ushort value</param>
        public static ushort zaAuthenticationUnlockWithPin(this ModbusMaster master, byte unit_id, ushort pin) {

            // Define the query size
            const byte SUBFUNCTION_ACTION = 0x7A;
            // Sub-sub function 1 unlocks with the PIN. The master-PIN unlock uses 4 under the same
            // 0x7A subfunction.
            const byte SUBFUNCTION_UNLOCK_PIN = 1; //Sub-sub function

            ushort qSize = 6;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1);
            master.addSendBuffer(SUBFUNCTION_ACTION);
            master.addSendBuffer(SUBFUNCTION_UNLOCK_PIN);
            master.addRangeSendBuffer(master.getBytes(pin));

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return 0;
            }
            if (master.Error == 0) {
                if (master.getReceiveBuffer[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1) {
                    master.Error = Errors.WRONG_RECV_FCT;
                    return 0;
                }
                // A valid reply is exactly 5 bytes: function code, the two echoed subfunction
                // bytes, and a two-byte status.
                if (master.getReceiveBuffer.Length != 4 + 1) {
                    master.Error = Errors.INVALID_DATA;
                    return 0;
                }
                if (master.getReceiveBuffer[1] != SUBFUNCTION_ACTION || master.getReceiveBuffer[2] != SUBFUNCTION_UNLOCK_PIN) {
                    master.Error = Errors.OFFSET_OUT_OF_RANGE;
                    return 0;
                }
                // A zero status counts as a refused unlock. Any non-zero status passes and yields
                // 1.
                if (master.toUInt16(master.getReceiveBuffer, 3) == 0) {
                    master.Error = Errors.DATA_IS_ZERO;
                    return 0;
                }
            }
            return 1; //PASSED
        }

        /// <summary>
        /// Authentication access control
        /// </summary>
        /// <param name="unit_id">device ID/unitId, if unitId is 0 the message is sent as broadcast.</param>
        /// <param name="pin">the pin is an ushort value</param>
        public static ushort zaAuthenticationUnlockWithMasterPin(this ModbusMaster master, byte unit_id, ushort pin) {

            // Define the query size
            const byte SUBFUNCTION_ACTION = 0x7A;
            // Sub-sub function 4 selects the master PIN. The rest of the exchange matches the
            // plain PIN unlock.
            const byte SUBFUNCTION_UNLOCK_MASTER_PIN = 4; //Sub-sub function

            ushort qSize = 6;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1);
            master.addSendBuffer(SUBFUNCTION_ACTION);
            master.addSendBuffer(SUBFUNCTION_UNLOCK_MASTER_PIN);
            master.addRangeSendBuffer(master.getBytes(pin));

            master.query(unit_id, qSize);
            if (master.Error != 0) {
                return 0;
            }
            if (master.Error == 0) {
                if (master.getReceiveBuffer[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1) {
                    master.Error = Errors.WRONG_RECV_FCT;
                    return 0;
                }
                // Same 5-byte reply layout as the PIN unlock, and the status at offset 3 must be
                // non-zero.
                if (master.getReceiveBuffer.Length != 4 + 1) {
                    master.Error = Errors.INVALID_DATA;
                    return 0;
                }
                if (master.getReceiveBuffer[1] != SUBFUNCTION_ACTION || master.getReceiveBuffer[2] != SUBFUNCTION_UNLOCK_MASTER_PIN) {
                    master.Error = Errors.OFFSET_OUT_OF_RANGE;
                    return 0;
                }
                if (master.toUInt16(master.getReceiveBuffer, 3) == 0) {
                    master.Error = Errors.DATA_IS_ZERO;
                    return 0;
                }
            }
            return 1; //PASSED
        }
    }
}
