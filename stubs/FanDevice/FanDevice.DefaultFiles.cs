// Stands in for the fan's firmware (not rebuilt): the files a fan keeps of itself, in the 020 LorneNix
// formats. Production data comes from the 020 writer; 020 only reads operation data and logs, so
// those are laid out here as 020's clsOperationData and clsProtocolData read them, little-endian,
// each block closed by its CRC16.
using System;
using DranoDor.LorneNix.Standard.FileData;
using DranoDor.LorneNix.Standard.Functions;

namespace FanFirmware
{
    public partial class FanDevice
    {
        /// <summary>The input register that holds the product code (0x0100 on the 008 fan).</summary>
        public const int ProductCodeRegister = 1;

        /// <summary>
        /// Puts the fan's own files into Settings.Files: production data (PRODDATA.201), operation
        /// data (OPDATA.100: operating hours by internal temperature band), the error and warning log
        /// (PROTOCOL.300: an error that came with a motor current record and went) and the event log
        /// (EVENTS.301: two events), for its product code and serial number.
        /// </summary>
        public void AddDefaultFiles()
        {
            ushort product = Fan.Store.InputRegisters[ProductCodeRegister];
            Settings.Files["PRODDATA.201"] = new clsFileProductionData("PD", product, 1, 1)
            {
                PartNumber = "FAN-" + product.ToString("X4"), SerialNumber = Settings.SerialNumber, DataEntryNumber = "1",
                Description = "Fan", ProductionTime = new DateTime(2020, 1, 15, 8, 30, 0)
            }.getDataWithHeader();

            // Header: type, version 3, product code (big-endian), one group, data version 1, group list from 25.
            byte[] operation = new byte[128];
            Put(operation, 0, 0x0301, 2);
            operation[3] = (byte)(product >> 8);
            operation[4] = (byte)product;
            Put(operation, 5, 0x0101, 2);
            operation[25] = 1;
            Seal(operation, 0, 64);
            // Group 1 (internal temperature), 1200 h, then the hours in each of its 9 bands.
            operation[64] = 1;
            Put(operation, 65, 1200, 4);
            uint[] bands = { 0, 100, 400, 500, 150, 50, 0, 0, 0 };
            for (int i = 0; i < bands.Length; i++)
                Put(operation, 69 + i * 4, bands[i], 4);
            Seal(operation, 64, 64);
            Settings.Files["OPDATA.100"] = operation;

            // Header version 2 with 2 entries; an entry is 16 bytes, followed by its 64-byte records.
            byte[] log = new byte[16 + 16 + 64 + 16];
            Put(log, 0, 0x0201, 2);
            Put(log, 3, product, 2);
            log[5] = 2;
            Seal(log, 0, 16);
            // Error coming (error bits 0 and 2, once, at 3600 s) with one record: motor current, 2 samples 12.5 A, 13 A.
            Put(log, 16, 0x0501, 2);
            Put(log, 21, 1, 2);
            Put(log, 23, 3600, 4);
            log[27] = 1;
            Seal(log, 16, 16);
            Put(log, 32, 0x0205, 2);
            Put(log, 34, 1, 2);
            Put(log, 36, 1250, 2);
            Put(log, 38, 1300, 2);
            // Error going at 3700 s.
            Put(log, 96, 0x0502, 2);
            Put(log, 103, 3700, 4);
            Seal(log, 96, 16);
            Settings.Files["PROTOCOL.300"] = log;

            // Header version 3, payload 1 (events), 2 entries; an event is 10 bytes.
            byte[] events = new byte[16 + 20];
            Put(events, 0, 0x0301, 2);
            Put(events, 3, product, 2);
            events[5] = 1;
            events[7] = 2;
            Seal(events, 0, 16);
            // Event 1: current high (1), error state (3), 3600 s; event 2: the same fault back to info (1), 3700 s.
            Put(events, 16, 1, 2);
            Put(events, 18, 0x0301, 2);
            Put(events, 20, 3600, 4);
            Seal(events, 16, 10);
            Put(events, 26, 2, 2);
            Put(events, 28, 0x0101, 2);
            Put(events, 30, 3700, 4);
            Seal(events, 26, 10);
            Settings.Files["EVENTS.301"] = events;
        }

        private static readonly clsByteConverter Converter = new clsByteConverter();

        private static void Put(byte[] block, int index, uint value, int length) =>
            (length == 2 ? Converter.getBytes((ushort)value, clsByteConverter.ENDIAN.LITTLE) : Converter.getBytes(value, clsByteConverter.ENDIAN.LITTLE)).CopyTo(block, index);

        /// <summary>Closes block[offset .. offset+length) with the CRC16 of all bytes before its last two.</summary>
        private static void Seal(byte[] block, int offset, int length) =>
            Put(block, offset + length - 2, CRC16.Calc(block, offset, length - 2, 0xFFFF), 2);
    }
}
