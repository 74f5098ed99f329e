using System;

namespace DranoDor.ModbusBase.Extension.Internal.Old {
    /// <summary>
    /// Extension methods that each frame one request and send it with query. A failure is reported
    /// through master.Error, where (Errors)0 means success.
    /// </summary>
    public static class ModbusMasterInternal {
        /// <summary>
        /// A result of 0 also stands for failure, so read master.Error before trusting it.
        /// </summary>
        public static ushort AuthenticateDevice(this ModbusMaster master, byte unit_id, ushort pin) {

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
                if (master.Error != (Errors)0) {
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
        /// On a query error it returns with master.Error set. On a wrong echo it sets the error and
        /// throws a plain Exception.
        /// </summary>
        public static void ZA_USER_CODES_SaveParameterSetIdAndIndex(this ModbusMaster master, byte unit_id, ushort ParameterSetId, ushort ParameterSetIndex) {

            // Define the query size
            var qSize = (ushort)(4 + 4);

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_PARAMETERSPACE.USER_CODES_AND_SEG_INDEX);
            master.addSendBuffer((byte)ZA_USER_CODES.ID_AND_INDEX);
            master.addRangeSendBuffer(master.getBytes(ParameterSetId));
            master.addRangeSendBuffer(master.getBytes(ParameterSetIndex));
            master.query(unit_id, qSize);
            // The id is echoed at reply offset 3 and the index at offset 5. Both mismatches set
            // VALIDATION_USER_CODE_ID.
            if (master.Error == (Errors)0) {
                // is correct ID and Subindex
                if (master.toUInt16(master.getReceiveBuffer, 3) != ParameterSetId) {
                    master.Error = Errors.VALIDATION_USER_CODE_ID;
                    throw new Exception();
                }
                if (master.toUInt16(master.getReceiveBuffer, 5) != ParameterSetIndex) {
                    master.Error = Errors.VALIDATION_USER_CODE_ID;
                    throw new Exception();
                }
            }

        }

        /// <summary>
        /// Yields the ushort at reply offset 3, or 0 on failure with master.Error set.
        /// </summary>
        public static ushort ZA_USER_CODES_BootloaderCommand(this ModbusMaster master, byte unit_id, ushort command) {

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
            if (master.Error != (Errors)0) {
                return 0;
            }
            // Bytes 1 and 2 of the reply must repeat the subfunction pair that was sent.
            if (master.getReceiveBuffer[1] != SUBFUNCTION_SW_DOWNLOAD || master.getReceiveBuffer[2] != SUBFUNCTION_SW_DOWNLOAD_REQ_DOWNLOAD) {
                master.Error = Errors.OFFSET_OUT_OF_RANGE;
                return 0;
            }
            return master.toUInt16(master.getReceiveBuffer, 3);
        }

        /// <summary>
        /// Step 0 of the download sequence. Chunks (1), size (2) and CRC (3) follow under the same
        /// BEGIN_DOWNLOAD subfunction.
        /// </summary>
        public static bool ZA_USER_CODES_InitBootloaderFile(this ModbusMaster master, byte unit_id, ushort BlockSize) {

            // Define the query size
            ushort qSize = 9;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_FILE_TRANSFER.BEGIN_DOWNLOAD);
            // Step byte 0 marks the init request.
            master.addSendBuffer((byte)0);
            master.addRangeSendBuffer(master.getBytes((ushort)0)); //SYSTEM ID
            master.addRangeSendBuffer(master.getBytes(BlockSize)); //Block Size

            master.query(unit_id, qSize);
            if (master.Error != (Errors)0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts 1 to 248 bytes. Null or empty data sets DATA_IS_EMPTY and nothing goes out.
        /// </summary>
        public static bool ZA_USER_CODES_WriteBootloaderFile(this ModbusMaster master, byte unit_id, byte[] data) {
            if (data == null) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            if (data.Length < 1) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            // qSize below becomes 4 plus the length, so 248 bytes give 252.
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
            if (master.Error != (Errors)0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the data length as a ushort, then the data. Data is limited to 1 to 247 bytes.
        /// </summary>
        public static bool ZA_USER_CODES_WriteBootloaderFileFinishTransfer(this ModbusMaster master, byte unit_id, byte[] data, ushort BlockSize) {
            if (data == null) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            if (data.Length < 1) {
                master.Error = Errors.DATA_IS_EMPTY;
                return false;
            }
            // The cap keeps qSize at most 6 + 247 = 253 and keeps the Convert.ToUInt16 of the
            // length in range.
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
            // A 50-byte array is preceded by getBytes(50).
            master.addRangeSendBuffer(master.getBytes(Convert.ToUInt16(data.Length)));
            master.addRangeSendBuffer(data); //DATA

            master.query(unit_id, qSize);
            if (master.Error != (Errors)0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the download. Only this step verifies the function code in the reply.
        /// </summary>
        public static bool ZA_USER_CODES_WriteBootloaderFileFinishCRC(this ModbusMaster master, byte unit_id, byte[] data) {

            // Define the query size
            ushort qSize = 10;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_3);
            master.addSendBuffer((byte)SUBFUNCTIONS_FILE_TRANSFER.BEGIN_DOWNLOAD);
            master.addSendBuffer(3);
            master.addRangeSendBuffer(master.getBytes((ushort)0)); //Write Protection Code
            // The CRC16 is taken over all of data, offset 0 through its length.
            master.addRangeSendBuffer(master.getBytes(CRC16.calcCRC16(data, 0, data.Length)));

            master.query(unit_id, qSize);
            if (master.Error != (Errors)0) {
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
        public static ushort ZA_Authentication_UnlockWithPin(this ModbusMaster master, byte unit_id, ushort pin) {

            // Define the query size
            const byte SUBFUNCTION_ACTION = 0x7A;
            // Sub-sub function 1 means the PIN. The master-PIN unlock sends 4 under the same 0x7A
            // subfunction.
            const byte SUBFUNCTION_UNLOCK_PIN = 1; //Sub-sub function

            ushort qSize = 6;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1);
            master.addSendBuffer((byte)SUBFUNCTION_ACTION);
            master.addSendBuffer((byte)SUBFUNCTION_UNLOCK_PIN);
            master.addRangeSendBuffer(master.getBytes(pin));

            master.query(unit_id, qSize);
            if (master.Error != (Errors)0) {
                return 0;
            }
            if (master.Error == (Errors)0) {
                if (master.getReceiveBuffer[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1) {
                    master.Error = Errors.WRONG_RECV_FCT;
                    return 0;
                }
                // The reply must be exactly 5 bytes: function code, two echoed subfunction bytes
                // and a two-byte status.
                if (master.getReceiveBuffer.Length != 4 + 1) {
                    master.Error = Errors.INVALID_DATA;
                    return 0;
                }
                if (master.getReceiveBuffer[1] != SUBFUNCTION_ACTION || master.getReceiveBuffer[2] != SUBFUNCTION_UNLOCK_PIN) {
                    master.Error = Errors.OFFSET_OUT_OF_RANGE;
                    return 0;
                }
                // A zero status means the unlock was refused. A non-zero status passes and returns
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
        public static ushort ZA_Authentication_UnlockWithMasterPin(this ModbusMaster master, byte unit_id, ushort pin) {

            // Define the query size
            const byte SUBFUNCTION_ACTION = 0x7A;
            // Sub-sub function 4 selects the master PIN. The remaining exchange matches the plain
            // PIN unlock.
            const byte SUBFUNCTION_UNLOCK_MASTER_PIN = 4; //Sub-sub function

            ushort qSize = 6;

            // Initialize message
            master.InitTCPUDPMasterMessage();

            // Generate the query
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1);
            master.addSendBuffer((byte)SUBFUNCTION_ACTION);
            master.addSendBuffer((byte)SUBFUNCTION_UNLOCK_MASTER_PIN);
            master.addRangeSendBuffer(master.getBytes(pin));

            master.query(unit_id, qSize);
            if (master.Error != (Errors)0) {
                return 0;
            }
            if (master.Error == (Errors)0) {
                if (master.getReceiveBuffer[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1) {
                    master.Error = Errors.WRONG_RECV_FCT;
                    return 0;
                }
                // Same 5-byte reply as the PIN unlock, and a non-zero status at offset 3 is
                // required.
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
