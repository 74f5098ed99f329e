/*
 * Turns a raw protocol record into a header plus either data entries or fault events.
 * getDataFromBytes first lets clsProtocolHeader parse and check the start of the record. It then
 * picks one of three layouts by HeaderVersion: version 1 reads Entries from 64-byte blocks,
 * version 2 reads Entries from CRC-checked 16-byte entry headers followed by 64-byte item blocks,
 * and every other version reads Events from 10-byte records. All multi-byte fields are read
 * little-endian through getValue. Entries and Events are only appended to and never cleared here,
 * so a second call on the same instance adds to the first result.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolData
    {
        /// <summary>
        /// Starts with an empty header and empty lists so the layout parsers can append straight
        /// away.
        /// </summary>
        public clsProtocolData()
        {
            this.Header = new clsProtocolHeader();
            Entries = new List<clsProtocolDataEntry>();
            Events = new List<clsProtocolDataEvent>();
        }
        #region Porpertes
        public clsProtocolHeader Header { get; set; }
        public List<clsProtocolDataEntry> Entries { get; set; }
        public List<clsProtocolDataEvent> Events { get; set; }
        #endregion

        /// <summary>
        /// Parses value into this instance and returns the same instance. hasErros is reset and
        /// errorList is replaced by a new empty list before the header is parsed. A record whose
        /// header CRC fails throws instead of reporting through these parameters, and
        /// notificationList is not touched.
        /// </summary>
        public clsProtocolData getDataFromBytes(byte[] value, ref bool hasErros, ref List<String> errorList, ref List<String> notificationList)
        {
            hasErros = false;
            errorList = new List<String>();
            this.Header.getDataFromBytes(value, ref hasErros, ref errorList);

            // Versions 1 and 2 select their own layouts. Any other value, including 0 and 3 and
            // above, goes to the event layout, which reads nothing unless PayloadType is 1.
            switch (this.Header.HeaderVersion)
            {
                case 1:
                    this.setDataFromByteVersion1(value);
                    break;
                case 2:
                    this.setDataFromByteVersion2(value);
                    break;
                default:
                    this.setDataFromByteVersion3(value);
                    break;
            }


            return this;
        }

        /// <summary>
        /// Layout 1: the first 64-byte block holds the record start. Each of the EntryCount entries
        /// follows as one descriptor block, one 64-byte sample block per descriptor pair and one
        /// error block, so an entry takes (LogCount + 2) * 64 bytes. Example: with LogCount 2 the
        /// first entry uses blocks at 64, 128, 192 and 256, and the next entry starts at 320.
        /// </summary>
        private void setDataFromByteVersion1(byte[] value)
        {
            int offset = 0;
            for (int i = 0; i < this.Header.EntryCount; i++)
            {
                // offset is advanced before reading, so the first entry starts at 64, past the
                // block that holds the record start.
                offset += 64; //Protokollenteres
                clsProtocolDataEntry Entry = new clsProtocolDataEntry();
                Entry.Type = (PROTOCOL_ENTRY_TYPE)value[offset]; //Datentype
                Entry.Name = clsProtocolEntryTypeConverter.getEnumCultureString(Entry.Type); //Datentype
                // Descriptor block: type at +0, warning code at +1..+4, operating seconds at
                // +5..+8, pair count at +9, then pairs of (item type, sample count) from +10.
                Entry.WarningCode = (UInt32)(getValue(value, offset + 1, 4)); //Warning pos 0x01
                Entry.OperatingSeconds = (UInt32)(getValue(value, offset + 5, 4)); //Operating Seconds pos 0x05
                Entry.LogCount = (int)(getValue(value, offset + 9, 1)); //Lognumber pos 0x09
                // Kept so the second loop can look up each pair again after offset has moved on to
                // the sample blocks.
                int descriptorOffset = offset + 10;
                for (int j = offset + 10; j < offset + 10 + (Entry.LogCount * 2); j += 2) //suche nach opendentyps
                {
                    // Pairs with item type 0 get no item, so Entrys can hold fewer items than
                    // LogCount.
                    if (getValue(value, j, 1) > 0)
                    {
                        clsProtocolEntryItem entityItem = new clsProtocolEntryItem();
                        entityItem.Type = (PROTOCOL_ITEM_TYPE)((int)(getValue(value, j, 1)));
                        entityItem.Name = clsProtocolItemTypeConverter.getEnumCultureString(entityItem.Type);
                        entityItem.SampleCount = (int)(getValue(value, j + 1, 1));
                        Entry.Entrys.Add(entityItem);
                    }
                }
                // item counts only the accepted pairs, so Entrys[item] matches the j-th pair even
                // when earlier pairs were passed over.
                for (int j = 0, item = 0; j < Entry.LogCount; j++)
                {
                    offset += 64; //Protokollenteres
                    // Each descriptor pair has its own sample block; blocks of type 0 pairs are
                    // passed over.
                    if (getValue(value, descriptorOffset + (j * 2), 1) <= 0) continue;
                    clsProtocolEntryItem entityItem = Entry.Entrys[item++];
                    // Samples are 2-byte little-endian values read from the start of the block and
                    // converted according to the item type.
                    for (int k = 0; k < entityItem.SampleCount; k += 1)
                    {
                        entityItem.Values.Add(clsProtocolItemTypeConverter.getFormatedValue(entityItem.Type, getValue(value, offset + (k * 2), 2)));
                    }
                }
                // Error block: ten 4-byte slots (40 of its 64 bytes), each a 2-byte code followed
                // by a 2-byte reference. All ten slots are stored, including zero slots.
                offset += 64; //Protokollenteres
                for (int k = offset; k < (offset + 40); k += 4)
                {
                    clsProtocolEntryError Error = new clsProtocolEntryError();
                    Error.ErrorCode = (int)getValue(value, k + 0, 2); //Errorcode
                    Error.ErrorReference = (int)getValue(value, k + 2, 2); //Errorreference
                    Entry.ErrorLog.Add(Error);
                }
                this.Entries.Add(Entry);
            }
        }

        /// <summary>
        /// Layout 2: the record start takes 16 bytes. Up to EntryMax entries follow, each a 16-byte
        /// entry header plus LogCount 64-byte item blocks. Example: LogCount 3 makes an entry 16 +
        /// 3 * 64 = 208 bytes long.
        /// </summary>
        private void setDataFromByteVersion2(byte[] value)
        {
            int offset = 16;
            for (int i = 0; i < this.Header.EntryMax; i++)
            {
                // An entry header is used only when the CRC-16 (start value 0xFFFF) over its 16
                // bytes, including the stored checksum at +14, comes out 0. offset moves on only
                // inside this branch.
                if (CRC16.Calc(value, offset, 0x10, 0xFFFF) == 0)
                {
                    clsProtocolDataEntry Entry = new clsProtocolDataEntry();
                    Entry.Type = (PROTOCOL_ENTRY_TYPE)value[offset]; //Datentype
                    Entry.Name = clsProtocolEntryTypeConverter.getEnumCultureString(Entry.Type); //Datentype
                    Entry.ErrorCode = (UInt32)(getValue(value, offset + 1, 4)); //error pos 0x01
                    Entry.ErrorCount = (UInt16)(getValue(value, offset + 5, 2)); //Error pos 0x05
                    Entry.OperatingSeconds = (UInt32)(getValue(value, offset + 7, 4)); //Operating Seconds pos 0x07
                    Entry.LogCount = (int)(getValue(value, offset + 11, 1)); //Lognumber pos 0x0B
                    Entry.Checksum = (UInt16)(getValue(value, offset + 14, 2)); //Checksum pos 0x0E
                    // Item blocks start right after the 16-byte entry header.
                    offset += 0x10;
                    for (int j = 0; j < Entry.LogCount; j++)
                    {
                        clsProtocolEntryItem entityItem = new clsProtocolEntryItem();
                        // Item block: type at +0, sample count at +1, sample time at +2..+3, then
                        // 2-byte samples from +4.
                        entityItem.Type = (PROTOCOL_ITEM_TYPE)((int)(getValue(value, offset, 1)));
                        entityItem.Name = clsProtocolItemTypeConverter.getEnumCultureString(entityItem.Type);
                        entityItem.SampleCount = (int)getValue(value, offset + 1, 1); //Samplecount
                        entityItem.SampleTime = (int)getValue(value, offset + 2, 2); //Samplefrequenz

                        for (int k = 0; k < entityItem.SampleCount; k++)
                        {
                            entityItem.Values.Add(clsProtocolItemTypeConverter.getFormatedValue(entityItem.Type, getValue(value, offset + 4 + (k * 2), 2)));
                        }
                        Entry.Entrys.Add(entityItem);
                        // Each item takes a full 64-byte block, whatever its sample count.
                        offset += 0x40;
                    }
                    this.Entries.Add(Entry);
                }
            }
        }

        /// <summary>
        /// Layout 3 reads only event records (PayloadType 1). For any other payload type, Entries
        /// and Events stay as they were.
        /// </summary>
        private void setDataFromByteVersion3(byte[] value)
        {
            if (this.Header.PayloadType == 0x01) //Events
            {
                int offset = 16;
                // Records are 10 bytes long and start at offset 16. The loop ends after EntryMax
                // records or when a record's last byte, offset + 9, would fall past the array.
                // Unlike layout 2, offset advances on every pass, so a record that fails its CRC
                // is simply skipped.
                for (int i = 0; i < this.Header.EntryMax && offset + 9 < value.Length; i++, offset += 0x0A)
                {
                    if (CRC16.Calc(value, offset, 0x0A, 0xFFFF) == 0)
                    {
                        clsProtocolDataEvent Entry = new clsProtocolDataEvent();
                        // Event record: number at +0..+1, fault type at +2, fault state at +3,
                        // operating seconds at +4..+7, checksum at +8..+9.
                        Entry.EventNumber = (UInt16)(getValue(value, offset + 0x00, 2)); //error pos 0x00
                        Entry.FaultType = (PROTOCOL_FAULT_TYPE)((int)(getValue(value, offset + 0x02, 1))); //FaultType pos 0x02
                        Entry.FaultState = (PROTOCOL_FAULT_STATE)((int)(getValue(value, offset + 0x03, 1))); //FaultState pos 0x03
                        Entry.OperatingSeconds = (UInt32)(getValue(value, offset + 0x04, 4)); //Operating Seconds pos 0x04

                        Entry.Checksum = (UInt16)(getValue(value, offset + 0x08, 2)); //checksum pos 0x08
                        this.Events.Add(Entry);
                    }
                }
            }
        }

        /// <summary>
        /// Reads objectLength bytes little-endian as an unsigned number: bytes 0x34 0x12 give 0x34
        /// + 0x12 * 256 = 4660. When index is at or past the end of data, it returns index itself
        /// instead of data. Only the first index is checked, so a field that runs off the end
        /// throws IndexOutOfRangeException.
        /// </summary>
        private double getValue(byte[] data, int index, int objectLength)
        {
            if (index < data.Length)
            {
                double result = data[index];
                for (int i = 1; i < objectLength; i++)
                {
                    result += data[index + i] * Math.Pow(256, i);
                }
                return result;
            }
            else
            {
                return index;
            }
        }
    }
}
