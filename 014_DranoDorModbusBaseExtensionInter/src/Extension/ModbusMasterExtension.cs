using System.Collections.Generic;

namespace DranoDor.ModbusBase.Extension
{
    /// <summary>
    /// What a device tells of itself before it is unlocked: its basic identification objects
    /// (FC 43 / MEI 14; 0 vendor, 1 product code, 2 revision).
    /// </summary>
    public class AuthenticationRdiInfo
    {
        public Dictionary<byte, string> Objects { get; set; }
    }

    /// <summary>
    /// The lowercase names of the vendor requests that the ElbeVex master already sends:
    /// auto-addressing, test control and authentication. Failures are left in master.Error.
    /// </summary>
    public static class ModbusMasterExtension
    {
        /// <summary>Addresses the devices on the bus from unit 1 on; returns how many took an address.</summary>
        public static ushort zaAutoadressingStart(this ModbusMaster master) => master.ZA_USER_CODES_AutoadressingStart();

        public static ushort zaAutoadressingStart(this ModbusMaster master, byte startAdd) => master.ZA_USER_CODES_AutoadressingStart(startAdd);

        public static ushort[] zaTestcontrol(this ModbusMaster master, ushort[] data) => master.ZA_USER_CODES_Testcontrol(data);

        public static ushort zaAuthenticationUnlockWithNetworkKeySerialNumber(this ModbusMaster master, byte unit_id, ushort networkkey, string serialNumber)
            => master.ZA_Authentication_UnlockWithNetworkKeySerialNumber(unit_id, networkkey, serialNumber);

        /// <summary>Reads the basic identification objects; null on error.</summary>
        public static AuthenticationRdiInfo zaAuthenticationReadDeviceIdentification(this ModbusMaster master, byte unit_id)
        {
            Dictionary<byte, string> objects = master.readDeviceIdentification(unit_id, ReadDeviceIdCode.basicDevice, 0);
            return objects == null ? null : new AuthenticationRdiInfo { Objects = objects };
        }

        /// <summary>
        /// Locks the device again: the authentication request (0x68 0x7A) with operation 2, between
        /// the PIN unlock (1) and the network key unlock (3). The reply echoes the three bytes and a
        /// non-zero status.
        /// </summary>
        public static void zaAuthenticationLockDevice(this ModbusMaster master, byte unit_id)
        {
            const byte LOCK = 2;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer((byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1);
            master.addSendBuffer((byte)SUBFUNCTIONS_CRYPTOGRAPHY.AUTHENTICATION);
            master.addSendBuffer(LOCK);
            master.query(unit_id, 4);
            if (master.Error != Errors.OK || unit_id == 0)
                return;
            byte[] reply = master.getReceiveBuffer;
            if (reply[0] != (byte)FUNCTION_CODES.CUSTOM_FUNCTION_CODE_1)
                master.Error = Errors.WRONG_RECV_FCT;
            else if (reply.Length != 5)
                master.Error = Errors.INVALID_DATA;
            else if (reply[1] != (byte)SUBFUNCTIONS_CRYPTOGRAPHY.AUTHENTICATION || reply[2] != LOCK)
                master.Error = Errors.OFFSET_OUT_OF_RANGE;
            else if (master.toUInt16(reply, 3) == 0)
                master.Error = Errors.DATA_IS_ZERO;
        }
    }
}
