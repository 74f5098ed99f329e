using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Protocol;
using Xunit;

namespace QuabeTro.Tests.LorneNix
{
    public class ProtocolDataTests
    {
        static clsProtocolData Parse(byte[] log)
        {
            bool hasErrors = false;
            List<string> errors = null, notes = new List<string>();
            return new clsProtocolData().getDataFromBytes(log, ref hasErrors, ref errors, ref notes);
        }

        [Fact]
        public void Version3EventsWithGoodCrcAreRead()
        {
            byte[] log = new byte[36];
            log[1] = 3; log[5] = 1; log[7] = 2;                       // version 3, events, EntryMax 2
            Block.Seal(log, 0, 16);
            log[16] = 7; log[18] = 0x01; log[19] = 3; log[20] = 100;  // event 7, current high, error, 100 s
            Block.Seal(log, 16, 10);
            // Only the sealed slot must come back as an event; the unsealed one is skipped without
            // raising an error.
            log[26] = 8; log[28] = 0x02;                              // second slot, CRC left wrong

            clsProtocolData data = Parse(log);

            clsProtocolDataEvent ev = Assert.Single(data.Events);
            Assert.Equal(7, ev.EventNumber);
            Assert.Equal(PROTOCOL_FAULT_TYPE.MCAPP_FAULTID_CURRENT_HIGH, ev.FaultType);
            Assert.Equal(100u, ev.OperatingSeconds);
            Assert.Equal("Current high", clsProtocolFaultTypeConverter.getEnumCultureString(ev.FaultType));
            Assert.Equal("Error", clsProtocolFaultStateConverter.getEnumCultureString(ev.FaultState));
        }

        [Fact]
        public void Version2EntryReadsItsSampleBlock()
        {
            // The log is a 16-byte header, one 16-byte entry and its 64-byte sample block.
            byte[] log = new byte[16 + 16 + 64];
            log[1] = 2; log[5] = 1;                                   // version 2, EntryMax 1
            Block.Seal(log, 0, 16);
            log[16] = 0x01; log[17] = 0x05; log[23] = 60; log[27] = 1; // error coming, bits 0+2, 60 s, one block
            Block.Seal(log, 16, 16);
            // The sample block is not sealed, yet it is still read.
            log[32] = 0x01; log[33] = 2; log[36] = 0xC5; log[37] = 0x01; log[38] = 200; // ambient temp: 453, 200

            clsProtocolDataEntry entry = Assert.Single(Parse(log).Entries);

            Assert.Equal("Error coming", entry.Name);
            Assert.Equal(60u, entry.OperatingSeconds);
            // 0x01C5 is 453 tenths, giving 45.3; 200 gives 20.0.
            Assert.Equal(new List<double> { 45.3, 20.0 }, Assert.Single(entry.Entrys).Values);
            // ErrorCode 0x05 has bits 0 and 2 set.
            Assert.Equal(new List<string> { "Error bit 0", "Error bit 2" }, clsProtocolEntryErrorCodeConverter.getErrorCodeCultureStrings((int)entry.ErrorCode));
        }

        [Fact]
        public void LegacyVersion1EntryReadsSamplesAndErrorLog()
        {
            byte[] log = new byte[256];
            // Nothing is sealed in this legacy log.
            log[0] = 0xAA; log[1] = 0xAA; log[2] = 1; log[12] = 1;    // legacy header, version 1, one entry
            log[64] = 0x04; log[69] = 30; log[73] = 1; log[74] = 0x05; log[75] = 1; // warning coming, 30 s, motor current x1
            log[128] = 0xE2; log[129] = 0x04;                         // 1250 -> 12.5 A
            log[192] = 9; log[194] = 3;                               // error 9, reference 3

            clsProtocolDataEntry entry = Assert.Single(Parse(log).Entries);

            Assert.Equal(PROTOCOL_ENTRY_TYPE.WARNING_COMING, entry.Type);
            Assert.Equal(12.5, Assert.Single(Assert.Single(entry.Entrys).Values));
            Assert.Equal(9, entry.ErrorLog[0].ErrorCode);
            Assert.Equal(3, entry.ErrorLog[0].ErrorReference);
        }

        [Fact]
        public void LegacyVersion1EntryPassesOverTheSampleBlockOfAnUnusedSlot()
        {
            byte[] log = new byte[320];
            log[0] = 0xAA; log[1] = 0xAA; log[2] = 1; log[12] = 1;    // legacy header, version 1, one entry
            // The layout is entries at 64, the unused slot's block at 128, the second slot's block
            // at 192 and the error log at 256.
            log[64] = 0x04; log[73] = 2; log[76] = 0x05; log[77] = 1; // warning coming, unused slot, then motor current x1
            log[192] = 0xE2; log[193] = 0x04;                         // second slot's block: 1250 -> 12.5 A
            // The error log sits after both slot blocks, which shows that the unused slot still
            // takes up its 64 bytes.
            log[256] = 9;                                             // error 9

            clsProtocolDataEntry entry = Assert.Single(Parse(log).Entries);

            Assert.Equal(12.5, Assert.Single(Assert.Single(entry.Entrys).Values));
            Assert.Equal(9, entry.ErrorLog[0].ErrorCode);
        }

        [Fact]
        public void BadHeaderCrcThrows()
        {
            byte[] log = new byte[32];
            log[1] = 3;
            // The header is all zeros apart from the version, so its CRC does not match and
            // parsing throws.
            Assert.Throws<Exception>(() => Parse(log));
        }
    }
}
