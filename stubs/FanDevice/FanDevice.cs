// Stands in for the fan's firmware (not rebuilt): the 008 simulated fan, plus the answers to the
// vendor requests that the firmware gives (authentication, user codes, auto-addressing, bootloader
// download, device identification, menu objects, file transfer), from its settings.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using DranoDor.MBDeviceSimulator;
using DranoDor.ModbusBase;

namespace FanFirmware
{
    /// <summary>
    /// A fan device: in-process behind ModbusMasterSimulator (InProcessMaster), on TCP behind
    /// ModbusSlaveTCP (StartTcp, as a WiFi device), or on a line of its own (FrameAnswer: BLE, a gateway's bus).
    /// </summary>
    public partial class FanDevice
    {
        private static readonly Encoding Text;
        private ModbusSlaveTCP slave;
        private List<byte> download = new List<byte>();

        static FanDevice()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Text = Encoding.GetEncoding(1252);
        }

        public FanDevice(FanSettings settings)
        {
            Settings = settings;
            busAddress = settings.UnitId;
            Fan = new DeviceFan(settings.UnitId, 19200, Parity.Even, StopBits.One, 8);
            var written = Fan.Store.NewModBusValues;
            Fan.Store.NewModBusValues = (unit, table, address) =>
            {
                written?.Invoke(unit, table, address);
                // A PIN entered in the PIN input: the master PIN (when set) gives access level 3.
                if (table == ElbeVex.ModbusConnection.ModbusDBTables.HOLDING_REGISTERS && (ushort)address == PinInputRegister
                    && Settings.MasterPin != 0 && Fan.Store.HoldingRegisters[PinInputRegister] == Settings.MasterPin)
                    Fan.Store.InputRegisters[AccessLevelRegister] = 3;
            };
        }

        /// <summary>The holding register a PIN is entered in, and the input register of the access level (as product 0100's menu names them).</summary>
        public const int PinInputRegister = 0, AccessLevelRegister = 49;

        public FanSettings Settings { get; }

        /// <summary>The simulated fan whose registers the slave serves.</summary>
        public DeviceFan Fan { get; }

        /// <summary>Set by a PIN, master PIN or network key unlock, cleared by the lock request.</summary>
        public bool Unlocked { get; private set; }

        public ushort ParameterSetId { get; private set; }
        public ushort ParameterSetIndex { get; private set; }

        /// <summary>The last firmware download whose CRC matched, or the file the bootloader last started.</summary>
        public byte[] Firmware { get; private set; }

        /// <summary>From the start-bootloader command until the bootloader starts a file (0x67 0x14 0x08 2).</summary>
        public bool InBootloader { get; private set; }

        private ushort productCode;

        /// <summary>The unit id the fan answers at on its line: its own until auto-addressing gives it another.</summary>
        private byte busAddress;

        /// <summary>From auto-addressing's start broadcast to its end; taken once the fan took an address since the start.</summary>
        private bool addressing, taken;

        /// <summary>A connected master that reaches this fan in-process.</summary>
        public ModbusMasterSimulator InProcessMaster()
        {
            var master = new ModbusMasterSimulator(new Dictionary<byte, Datastore> { { Settings.UnitId, Fan.Store } });
            master.SimulatedSlaveDevice.Slave.OtherRequests = Answer;
            master.connect();
            return master;
        }

        /// <summary>Listens on address and port (0: a free one); returns the port.</summary>
        public int StartTcp(string address, int port = 0)
        {
            slave = new ModbusSlaveTCP(new[] { Fan.Store }, address, port) { OtherRequests = Answer };
            slave.StartListen();
            return slave.Port;
        }

        public void Stop() => slave?.StopListen();

        /// <summary>
        /// Answers one Modbus TCP frame on the fan's line in-process and gives the reply frame, or null when none
        /// is sent: a BLE fan's answer to a GATT write (Plugin.BluetoothLE's SimulatedDevice), or a fan on a
        /// gateway's bus. The fan hears a broadcast (unit 0, no reply) and a frame to its address; between
        /// auto-addressing's start and end broadcasts (0x67 0x0040 phase 1 and 3), the first step (phase 2) it
        /// hears gives it the step's unit as its address.
        /// </summary>
        public Func<byte[], byte[]> FrameAnswer()
        {
            var frameSlave = new ModbusSlaveTCP(new[] { Fan.Store }) { OtherRequests = Answer };
            return frame =>
            {
                lock (this)
                {
                    byte unit = frame[6];
                    if (frame.Length >= 12 && frame[7] == 0x67 && Word(frame, 8) == 0x0040)
                    {
                        switch (Word(frame, 10))
                        {
                            case 1 when unit == 0: addressing = true; taken = false; break;
                            case 2 when unit != 0 && addressing && !taken: busAddress = unit; taken = true; break;
                            case 3 when unit == 0: addressing = false; break;
                        }
                    }
                    if (unit != 0 && unit != busAddress)
                        return null;
                    byte[] own = (byte[])frame.Clone();
                    own[6] = Settings.UnitId;
                    frameSlave.IncomingMessagePolling(own);
                    byte[] reply = unit == 0 ? null : frameSlave.SimulatedSendBuffer;
                    if (reply != null)
                        reply[6] = unit;
                    return reply;
                }
            };
        }

        /// <summary>The reply PDU to a vendor request, or null (exception 01) for one the fan does not know.</summary>
        private byte[] Answer(Datastore store, byte[] pdu)
        {
            lock (this)
            {
                switch (pdu[0], pdu[1])
                {
                    case (0x2B, 0x0E): return Identification(pdu);
                    case (0x6B, 0x02): return MenuObject(pdu);
                    case (0x68, 0x7A): return Authentication(pdu);
                    case (0x67, 0x14): return FileTransfer(pdu);
                    case (0x67, 0x0A): return Download(pdu);
                    case (0x67, 0x55): return ParameterSpace(pdu);
                    case (0x67, 0x00) when pdu[2] == 0x40 && Word(pdu, 3) == 2 && addressing && taken:
                        // Auto-addressing's step to the address the fan took: status 4.
                        return new byte[] { 0x67, 0x00, 0x40, 0x00, 0x04, pdu[5], pdu[6] };
                }
                return null;
            }
        }

        private static byte[] Refuse(byte[] pdu, byte code) => new[] { (byte)(pdu[0] | 0x80), code };

        private static ushort Word(byte[] pdu, int index) => (ushort)(pdu[index] << 8 | pdu[index + 1]);

        private static byte[] Bytes(ushort value) => new[] { (byte)(value >> 8), (byte)value };

        /// <summary>The zero-terminated text at index; end is the index after its terminator.</summary>
        private static string Read(byte[] pdu, int index, out int end)
        {
            end = Array.IndexOf(pdu, (byte)0, index);
            if (end < 0)
                end = pdu.Length;
            return Text.GetString(pdu, index, end++ - index);
        }

        /// <summary>0x68 0x7A: operation 1 PIN, 2 lock, 3 network key and serial number, 4 master PIN.</summary>
        private byte[] Authentication(byte[] pdu)
        {
            bool passed;
            switch (pdu[2])
            {
                case 1: passed = Word(pdu, 3) == Settings.Pin; break;
                case 4: passed = Word(pdu, 3) == Settings.MasterPin; break;
                case 3: passed = Word(pdu, 3) == Settings.NetworkKey && Read(pdu, 5, out _) == Settings.SerialNumber; break;
                case 2: Unlocked = false; return new byte[] { 0x68, 0x7A, 2, 0, 1 };
                default: return null;
            }
            Unlocked |= passed;
            return new byte[] { 0x68, 0x7A, pdu[2], 0, (byte)(passed ? 1 : 0) };
        }

        /// <summary>0x67 0x55: 0x01 save parameter-set id and index, 0xA0 bootloader command, 0xAA test control.</summary>
        private byte[] ParameterSpace(byte[] pdu)
        {
            switch (pdu[2])
            {
                case 0x01:
                    ParameterSetId = Word(pdu, 3);
                    ParameterSetIndex = Word(pdu, 5);
                    return pdu.Take(7).ToArray();
                case 0xA0:
                    if (Word(pdu, 3) == BootloaderCommands.BL_CMD_START_BOOTLOADER && !InBootloader)
                    {
                        // The bootloader runs instead of the application and reports no product code.
                        InBootloader = true;
                        productCode = Fan.Store.InputRegisters[ProductCodeRegister];
                        Fan.Store.InputRegisters[ProductCodeRegister] = 0;
                    }
                    return pdu.Take(5).ToArray();
                case 0xAA:
                    // The 16-bit sum of the payload bytes, for the master to check the line.
                    return pdu.Take(3).Concat(Bytes((ushort)pdu.Skip(3).Sum(b => b))).ToArray();
            }
            return null;
        }

        /// <summary>0x67 0x0A firmware download: step 0 start, 1 block, 2 last block with its length, 3 CRC16 of the image.</summary>
        private byte[] Download(byte[] pdu)
        {
            switch (pdu[2])
            {
                case 0: download = new List<byte>(); break;
                case 1: download.AddRange(pdu.Skip(3)); break;
                case 2: download.AddRange(pdu.Skip(5).Take(Word(pdu, 3))); break;
                case 3:
                    byte[] image = download.ToArray();
                    if (Word(pdu, 5) != CRC16.calcCRC16(image, 0, image.Length))
                        return Refuse(pdu, 0x43);
                    Firmware = image;
                    break;
                default: return null;
            }
            return pdu.Take(3).ToArray();
        }

        /// <summary>FC 43 / MEI 14: the objects of the category asked for, from the object id asked for.</summary>
        private byte[] Identification(byte[] pdu)
        {
            byte code = pdu[2], first = pdu[3];
            if (code == 4)
                return Settings.Identification.ContainsKey(first)
                    ? Page(pdu.Take(3).Append((byte)0x83).ToArray(), Objects(first, first))
                    : Refuse(pdu, 2);
            byte last = code == 1 ? (byte)2 : code == 2 ? (byte)0x7F : (byte)0xFF;
            return Page(pdu.Take(3).Append((byte)0x83).ToArray(), Objects(first, last));
        }

        private IEnumerable<KeyValuePair<byte, byte[]>> Objects(byte first, byte last) =>
            Settings.Identification.Where(o => o.Key >= first && o.Key <= last).OrderBy(o => o.Key)
                .Select(o => new KeyValuePair<byte, byte[]>(o.Key, Text.GetBytes(o.Value)));

        /// <summary>FC 0x6B MEI 2: object id, start sub id, language; the object's subs from the start sub id.</summary>
        private byte[] MenuObject(byte[] pdu)
        {
            if (!Settings.MenuObjects.TryGetValue(Word(pdu, 2), out var subs))
                return Refuse(pdu, 2);
            return Page(pdu.Take(4).ToArray(), subs.Where(s => s.Key >= pdu[4]));
        }

        /// <summary>
        /// The header, more-follows (0xFF or 0), next id, count, then as many (id, length, data)
        /// entries as fit in one PDU of 253 bytes.
        /// </summary>
        private static byte[] Page(byte[] header, IEnumerable<KeyValuePair<byte, byte[]>> entries)
        {
            var body = new List<byte>();
            byte more = 0, next = 0, count = 0;
            foreach (var entry in entries)
            {
                if (header.Length + 3 + body.Count + 2 + entry.Value.Length > 253)
                {
                    more = 0xFF;
                    next = entry.Key;
                    break;
                }
                body.Add(entry.Key);
                body.Add((byte)entry.Value.Length);
                body.AddRange(entry.Value);
                count++;
            }
            return header.Concat(new[] { more, next, count }).Concat(body).ToArray();
        }
    }
}
