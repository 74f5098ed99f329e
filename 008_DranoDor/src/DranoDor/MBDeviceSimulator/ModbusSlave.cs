using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ElbeVex.ModbusConnection;
using CRC16 = DranoDor.ModbusBase.CRC16;
using Datastore = DranoDor.ModbusBase.Datastore;
using Encryption = DranoDor.ModbusBase.Encryption.Encryption;

namespace DranoDor.MBDeviceSimulator
{
    /// <summary>
    /// Modbus slave over the Datastore of each unit id. Answers MBAP frames, plain or encrypted as
    /// ModbusMaster sends them, for FC 1-6, 15, 16 and 23; other functions go to OtherRequests or get
    /// exception 01, addresses outside a table 02, bad counts or lengths 03. Requests for a unit id it
    /// has no store for get no reply.
    /// </summary>
    public abstract class ModbusSlave : ElbeVex.ModbusConnection.ModbusBase
    {
        protected volatile bool run;
        protected Thread gest_request;
        private readonly Dictionary<byte, Datastore> stores;

        /// <summary>
        /// Answers the function codes this slave does not serve (a device's own requests): gets the
        /// unit's store and the request PDU and returns the reply PDU, or null for exception 01.
        /// </summary>
        public Func<Datastore, byte[], byte[]> OtherRequests { get; set; }

        /// <summary>The reply to the last request handed over in-process, or null if none is sent.</summary>
        public byte[] SimulatedSendBuffer { get; private set; }

        protected ModbusSlave(Datastore[] modbus_db)
        {
            device_type = DeviceType.SLAVE;
            stores = modbus_db.ToDictionary(store => store.UnitId);
        }

        protected abstract void GestRequests();
        public abstract void StartListen();
        public abstract void StopListen();

        public void IncomingMessagePolling(byte[] request)
        {
            SimulatedSendBuffer = Reply(request);
        }

        /// <summary>Reads a waiting request, up to the first pause, and writes the reply.</summary>
        protected void IncomingMessagePolling(NetworkStream ns)
        {
            var request = new List<byte>();
            while (ns.DataAvailable)
            {
                while (ns.DataAvailable)
                    request.Add((byte)ns.ReadByte());
                Thread.Sleep(interframe_delay);
            }
            byte[] reply = request.Count > 0 ? Reply(request.ToArray()) : null;
            if (reply != null)
                ns.Write(reply, 0, reply.Length);
        }

        private byte[] Reply(byte[] frame)
        {
            if (frame.Length < 8 || ToUInt16(frame, 2) != 0)
                return null;
            // An encrypted frame has the cipher length (whole AES blocks) in byte 5 and the cipher after
            // the clear unit id. The menu request (FC 0x6B) counts one byte less than it sends.
            bool encrypted = frame.Length != 6 + ToUInt16(frame, 4) && frame.Length == 7 + frame[5] && frame[5] % 16 == 0;
            byte unit = frame[6];
            byte[] pdu = frame.Skip(7).ToArray();
            if (encrypted)
            {
                // Decrypted: 0, length (unit id copy, PDU and CRC), unit id copy, PDU, CRC over unit id and PDU.
                byte[] plain = Encryption.decrypt(pdu);
                if (plain.Length < 6 || plain[1] < 4 || plain[1] + 2 > plain.Length
                    || BitConverter.ToUInt16(plain, plain[1]) != CRC16.calcCRC16(plain, 2, plain[1] - 2))
                    return null;
                pdu = plain.Skip(3).Take(plain[1] - 3).ToArray();
            }
            if (!stores.TryGetValue(unit, out Datastore store))
                return null;
            byte[] answer = Answer(store, pdu);
            if (encrypted)
            {
                var block = new List<byte> { unit };
                block.AddRange(answer);
                block.AddRange(BitConverter.GetBytes(CRC16.calcCRC16(block.ToArray(), 0, block.Count)));
                block.InsertRange(0, new byte[] { 0, (byte)block.Count });
                answer = Encryption.encrypt(block.ToArray());
            }
            // MBAP: the request's transaction and protocol id, length, unit id.
            ushort length = (ushort)(encrypted ? answer.Length : answer.Length + 1);
            return frame.Take(4).Concat(GetBytes(length)).Append(unit).Concat(answer).ToArray();
        }

        /// <summary>Exception code of a refused request.</summary>
        private sealed class Refused : Exception
        {
            public readonly byte Code;
            public Refused(byte code) { Code = code; }
        }

        private static void Check(int tableLength, ushort address, ushort count, int maxCount)
        {
            if (count < 1 || count > maxCount)
                throw new Refused(3);
            if (address + count > tableLength)
                throw new Refused(2);
        }

        private static byte[] Registers(byte fc, ushort[] table, ushort address, ushort count)
        {
            return new[] { fc, (byte)(count * 2) }.Concat(table.Skip(address).Take(count).SelectMany(GetBytes)).ToArray();
        }

        private static void Written(Datastore store, ModbusDBTables table, ushort address)
        {
            store.NewModBusValues?.Invoke(store.UnitId, table, address);
        }

        private static void WriteRegisters(Datastore store, byte[] pdu, int offset, ushort address, ushort count)
        {
            if (pdu[offset] != count * 2 || pdu.Length < offset + 1 + count * 2)
                throw new Refused(3);
            for (int i = 0; i < count; i++)
                store.HoldingRegisters[address + i] = ToUInt16(pdu, offset + 1 + i * 2);
            Written(store, ModbusDBTables.HOLDING_REGISTERS, address);
        }

        private static readonly byte[] Served = { 1, 2, 3, 4, 5, 6, 15, 16, 23 };

        /// <summary>The reply PDU to a request PDU.</summary>
        private byte[] Answer(Datastore store, byte[] pdu)
        {
            byte fc = pdu[0];
            try
            {
                if (Array.IndexOf(Served, fc) < 0)
                    return OtherRequests?.Invoke(store, pdu) ?? throw new Refused(1);
                ushort address = ToUInt16(pdu, 1);
                ushort count = ToUInt16(pdu, 3);
                switch (fc)
                {
                    case 1:
                    case 2:
                        bool[] bits = fc == 1 ? store.Coils : store.DiscreteInputs;
                        Check(bits.Length, address, count, 2000);
                        byte[] packed = new byte[(count + 7) / 8];
                        new BitArray(bits.Skip(address).Take(count).ToArray()).CopyTo(packed, 0);
                        return new[] { fc, (byte)packed.Length }.Concat(packed).ToArray();
                    case 3:
                    case 4:
                        ushort[] registers = fc == 3 ? store.HoldingRegisters : store.InputRegisters;
                        Check(registers.Length, address, count, 125);
                        return Registers(fc, registers, address, count);
                    case 5:
                        // count holds the value here: 0xFF00 is on, 0x0000 off.
                        if (count != 0xFF00 && count != 0)
                            throw new Refused(3);
                        Check(store.Coils.Length, address, 1, 1);
                        store.Coils[address] = count == 0xFF00;
                        Written(store, ModbusDBTables.COIL_REGISTERS, address);
                        return pdu.Take(5).ToArray();
                    case 6:
                        Check(store.HoldingRegisters.Length, address, 1, 1);
                        store.HoldingRegisters[address] = count;
                        Written(store, ModbusDBTables.HOLDING_REGISTERS, address);
                        return pdu.Take(5).ToArray();
                    case 15:
                        Check(store.Coils.Length, address, count, 1968);
                        if (pdu[5] != (count + 7) / 8 || pdu.Length < 6 + pdu[5])
                            throw new Refused(3);
                        var values = new BitArray(pdu.Skip(6).Take(pdu[5]).ToArray());
                        for (int i = 0; i < count; i++)
                            store.Coils[address + i] = values[i];
                        Written(store, ModbusDBTables.COIL_REGISTERS, address);
                        return pdu.Take(5).ToArray();
                    case 16:
                        Check(store.HoldingRegisters.Length, address, count, 123);
                        WriteRegisters(store, pdu, 5, address, count);
                        return pdu.Take(5).ToArray();
                    case 23:
                        ushort writeAddress = ToUInt16(pdu, 5);
                        ushort writeCount = ToUInt16(pdu, 7);
                        Check(store.HoldingRegisters.Length, address, count, 125);
                        Check(store.HoldingRegisters.Length, writeAddress, writeCount, 121);
                        // The write goes first, so the read returns the new values.
                        WriteRegisters(store, pdu, 9, writeAddress, writeCount);
                        return Registers(fc, store.HoldingRegisters, address, count);
                }
                throw new Refused(1);
            }
            catch (Refused refused)
            {
                return new byte[] { (byte)(fc | 0x80), refused.Code };
            }
            catch (IndexOutOfRangeException)
            {
                // A request too short for its function.
                return new byte[] { (byte)(fc | 0x80), 3 };
            }
        }
    }
}
