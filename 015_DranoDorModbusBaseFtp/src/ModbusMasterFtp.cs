using System;
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Ftp
{
    /// <summary>
    /// Extension methods that wrap file operations in one vendor function code (0x67) with
    /// sub-command 0x14. Each method builds a fresh request, runs one query and signals failure
    /// through master.Error, so callers must check Error after every call.
    /// </summary>
    public static class ModbusMasterFtp
    {
        /// <summary>
        /// Opens a file on the given drive and returns the handle byte that the device replies with
        /// at index 3. It returns 0 when the query fails or the reply does not start with 0x67, so
        /// 0 is also the value seen on error.
        /// </summary>
        public static byte ftpOpenData(this ModbusMaster master, byte unit_id, ZA_USER_CODES_FTP_Mode mode, byte driveId, string dataName)
        {
            // Base count of 6 covers the fixed bytes before the name (0x67, 0x14, 0x00, mode,
            // driveId) plus the unit ID. The name bytes and its terminator are added below.
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x00);    // příkaz: zahájení přenosu souboru
            master.addSendBuffer((byte)mode);    // mód otevření souboru
            master.addSendBuffer(driveId);    // ID logické jednotky
            // The name is sent as converted ANSI bytes, so the byte count can differ from the
            // string length. The length below uses the array length for that reason.
            byte[] usbByteArray = master.convertFromUTF8toANSIByteArray(dataName);
            master.addRangeSendBuffer(usbByteArray);    // název souboru
            master.addSendBuffer(0x00);   // terminátor (string)

            // Worked example: a 7-byte name gives 6 + 7 + 1 = 14. Convert.ToUInt16 throws
            // OverflowException if the sum exceeds 65535.
            sendBufferLength = Convert.ToUInt16(sendBufferLength + usbByteArray.Length + 1);    // délka dat PDU včetně ID jednotky

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return 0;
            }
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return 0;
            }
            // vše OK, čti data
            return master.getReceiveBuffer[3];
        }

        /// <summary>
        /// Deletes a file or directory by name. The only result is master.Error.
        /// </summary>
        public static void ftpDeleteData(this ModbusMaster master, byte unit_id, string dataName)
        {
            // Base count of 5 covers 0x67, 0x14, 0x08, the 0x00 sub-operation and the unit ID.
            ushort sendBufferLength = 5;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x08);    // příkaz: operace se souborem/adresářem
            master.addSendBuffer(0x00);    // smazání souboru/adresáře
            byte[] usbByteArray = master.convertFromUTF8toANSIByteArray(dataName);
            master.addRangeSendBuffer(usbByteArray);    // název zdrojového souboru/adresáře
            master.addSendBuffer(0x00);   // terminátor (string)
            // Worked example: "a.txt" as 5 bytes gives 5 + 5 + 1 = 11.
            sendBufferLength = Convert.ToUInt16(sendBufferLength + usbByteArray.Length + 1);    // délka dat PDU včetně ID jednotky

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return;
            }
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return;
            }
        }

        /// <summary>
        /// Runs (starts) the named file on the device, using the same framing as delete with
        /// sub-operation 0x02.
        /// </summary>
        public static void ftpStartData(this ModbusMaster master, byte unit_id, string dataName)
        {
            ushort sendBufferLength = 5;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x08);    // příkaz: operace se souborem/adresářem
            master.addSendBuffer(0x02);    // spuštění souboru
            byte[] usbByteArray = master.convertFromUTF8toANSIByteArray(dataName);
            master.addRangeSendBuffer(usbByteArray);    // název zdrojového souboru/adresáře
            master.addSendBuffer(0x00);   // terminátor (string)
            sendBufferLength = Convert.ToUInt16(sendBufferLength + usbByteArray.Length + 1);    // délka dat PDU včetně ID jednotky

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return;
            }
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return;
            }
        }

        /// <summary>
        /// Renames a file or directory. Both names are sent one after the other, each with its own
        /// zero terminator.
        /// </summary>
        public static void ftpRenameData(this ModbusMaster master, byte unit_id, string dataNameOld, string dataNameNew)
        {
            ushort sendBufferLength = 5;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x08);    // příkaz: operace se souborem/adresářem
            master.addSendBuffer(0x01);    // rename souboru/adresáře
            byte[] usbByteArrayOld = master.convertFromUTF8toANSIByteArray(dataNameOld);
            byte[] usbByteArrayNew = master.convertFromUTF8toANSIByteArray(dataNameNew);
            master.addRangeSendBuffer(usbByteArrayOld);    // název zdrojového souboru/adresáře
            master.addSendBuffer(0x00);   // terminátor (string)
            master.addRangeSendBuffer(usbByteArrayNew);    // název výstupního souboru/adresáře
            master.addSendBuffer(0x00);   // terminátor (string)
            // This length uses the converted byte-array lengths, so it matches the bytes queued
            // even when conversion changes the byte count.
            // Example: "a" to "bb" gives 5 + 2 + 3 = 10.
            sendBufferLength = Convert.ToUInt16(sendBufferLength + (usbByteArrayOld.Length + 1) + (usbByteArrayNew.Length + 1));    // délka dat PDU včetně ID jednotky

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return;
            }
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return;
            }
        }

        /// <summary>
        /// Reads up to maxByteCount bytes from an open handle. It returns null on any error, and
        /// otherwise a list that may be empty when the device reports a count of 0.
        /// </summary>
        public static List<byte> ftpReadData(this ModbusMaster master, byte unit_id, byte fileHandle, byte maxByteCount)
        {
            // The length is fixed at 6 because the request carries no variable part: 0x67, 0x14,
            // 0x01, handle, count, unit ID.
            ushort sendBufferLength = 6;
            List<byte> returnList = new List<byte>();
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x01);    // příkaz: Read Data
            master.addSendBuffer(fileHandle);    // file handle
            master.addSendBuffer(maxByteCount);    // maximální počet bajtů co se ještě vejdou do bufferu

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }

            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            // The reply needs at least 5 bytes so that the count byte at index 4 exists.
            if (master.getReceiveBuffer.Length < 5)
            {    // příliš krátká odpověď
                if (master.getReceiveBuffer.Length < 5)
                {
                    master.Error = Errors.DATALENGTH;
                }
                return null;
            }

            // Payload starts at index 5 and its length is taken from byte 4. Example: byte 4 = 3
            // copies indices 5, 6 and 7. The loop does not compare that count with the buffer
            // length.
            for (int i = 5; i < 5 + master.getReceiveBuffer[4]; i++)
            {
                returnList.Add(master.getReceiveBuffer[i]);
            }

            return returnList;
        }

        /// <summary>
        /// Closes a handle obtained from ftpOpenData. A length of 5 covers the four command bytes
        /// plus the unit ID.
        /// </summary>
        public static void ftpCloseData(this ModbusMaster master, byte unit_id, byte fileHandle)
        {
            ushort sendBufferLength = 5;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x04);    // příkaz: Close Data
            master.addSendBuffer(fileHandle);    // file handle

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return;
            }

            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return;
            }
        }

        /// <summary>
        /// Writes one block to an open handle and expects the device to echo back the number of
        /// bytes written.
        /// </summary>
        public static void ftpWriteData(this ModbusMaster master, byte unit_id, byte fileHandle, byte[] data)
        {
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x02);    // příkaz: Write Data
            master.addSendBuffer(fileHandle);    // file handle
            // The byte count is cast to a single byte, so it wraps for data longer than 255 bytes
            // while the full array is still queued.
            master.addSendBuffer((byte)data.Length);    // byte count
            master.addRangeSendBuffer(data);    // data
            // Worked example: 10 data bytes gives 6 + 10 = 16. The 6 covers 0x67, 0x14, 0x02,
            // handle, count and unit ID.
            sendBufferLength += Convert.ToUInt16(data.Length);     // délka dat PDU včetně ID jednotky

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return;
            }
            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return;
            }
            if (master.getReceiveBuffer.Length < 5)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
                return;
            }
            // A mismatched echo count is reported as Errors.ADDRESS, so callers must treat that
            // code as a partial or failed write here.
            if (master.getReceiveBuffer[4] != data.Length)
            {
                master.Error = Errors.ADDRESS;
            }
        }

        /// <summary>
        /// Starts a directory listing with sub-operation 0x02 and the given filter. Use
        /// ftpReadFileNamesRepeatedCall for the following entries.
        /// </summary>
        public static string ftpReadFileNamesFirstCall(this ModbusMaster master, byte unit_id, string filter)
        {
            string returnString = "";
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x10);    // příkaz: Čtení informace o souboru/adresáři
            master.addSendBuffer(0x02);    // čtení seznamu souborů/adresářů (první volání)
            byte[] b = master.convertFromUTF8toANSIByteArray(filter);
            // Unlike open or delete, the count adds no +1 for the terminator, because the base of
            // 6 already includes it together with the four command bytes and the unit ID. Example:
            // a 3-byte filter gives 9.
            sendBufferLength = Convert.ToUInt16(sendBufferLength + b.Length);     // délka dat PDU včetně ID jednotky
            master.addRangeSendBuffer(b);
            master.addSendBuffer(0x00);    // terminátor (string)

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }
            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            // On a short reply Error is set, but the method still returns the empty string, not
            // null.
            if (master.getReceiveBuffer.Length < 4 + 1)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
            }
            else
            {
                List<byte> tmpList = new List<byte>();
                // Copies from index 4 up to, but not including, the last byte, which drops the
                // reply's final byte (the string terminator position).
                for (int i = 4; i < master.getReceiveBuffer.Length - 1; i++)
                {
                    tmpList.Add(master.getReceiveBuffer[i]);
                }
                returnString = master.convertFromByteArrayToUTF8(tmpList.ToArray());
            }
            return returnString;
        }

        /// <summary>
        /// Continues a listing started by ftpReadFileNamesFirstCall, using sub-operation 0x04.
        /// Framing and parsing match the first call.
        /// </summary>
        public static string ftpReadFileNamesRepeatedCall(this ModbusMaster master, byte unit_id, string filter)
        {
            string returnString = "";
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x10);    // příkaz: Čtení informace o souboru/adresáři
            master.addSendBuffer(0x04);    // čtení seznamu souborů/adresářů (druhé a další volání)
            byte[] b = master.convertFromUTF8toANSIByteArray(filter);
            sendBufferLength = Convert.ToUInt16(sendBufferLength + b.Length);     // délka dat PDU včetně ID jednotky
            master.addRangeSendBuffer(b);
            master.addSendBuffer(0x00);    // terminátor (string)
            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }
            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            if (master.getReceiveBuffer.Length < 4 + 1)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
            }
            else
            {
                List<byte> tmpList = new List<byte>();
                for (int i = 4; i < master.getReceiveBuffer.Length - 1; i++)
                {
                    tmpList.Add(master.getReceiveBuffer[i]);
                }
                returnString = master.convertFromByteArrayToUTF8(tmpList.ToArray());
            }
            return returnString;
        }

        /// <summary>
        /// Requests the file size (sub-operation 0x00). The device's answer is returned as text,
        /// not as a number.
        /// </summary>
        public static string ftpReadFileSize(this ModbusMaster master, byte unit_id, string name)
        {
            string returnString = "";
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x10);    // příkaz: Čtení informace o souboru/adresáři
            master.addSendBuffer(0x00);    // čtení velikosti souboru
            byte[] b = master.convertFromUTF8toANSIByteArray(name);
            sendBufferLength = Convert.ToUInt16(sendBufferLength + b.Length);     // délka dat PDU včetně ID jednotky
            master.addRangeSendBuffer(b);
            master.addSendBuffer(0x00);    // terminátor (string)

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }
            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            if (master.getReceiveBuffer.Length < 4 + 1)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
            }
            else
            {
                List<byte> tmpList = new List<byte>();
                for (int i = 4; i < master.getReceiveBuffer.Length - 1; i++)
                {
                    tmpList.Add(master.getReceiveBuffer[i]);
                }
                returnString = master.convertFromByteArrayToUTF8(tmpList.ToArray());
            }
            return returnString;
        }

        /// <summary>
        /// Requests the last write time of a file or directory (sub-operation 0x01). The answer is
        /// returned as a text string converted from bytes 4 to length-2.
        /// </summary>
        public static string ftpReadLastModifiedTime(this ModbusMaster master, byte unit_id, string name)
        {
            string returnString = "";
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x10);    // příkaz: Čtení informace o souboru/adresáři
            master.addSendBuffer(0x01);    // čtení času posledního zápisu do souboru/adresáře
            byte[] b = master.convertFromUTF8toANSIByteArray(name);
            sendBufferLength = Convert.ToUInt16(sendBufferLength + b.Length);     // délka dat PDU včetně ID jednotky
            master.addRangeSendBuffer(b);
            master.addSendBuffer(0x00);    // terminátor (string)

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }
            if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            if (master.getReceiveBuffer.Length < 4 + 1)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
            }
            else
            {
                List<byte> tmpList = new List<byte>();
                for (int i = 4; i < master.getReceiveBuffer.Length - 1; i++)
                {
                    tmpList.Add(master.getReceiveBuffer[i]);
                }
                returnString = master.convertFromByteArrayToUTF8(tmpList.ToArray());
            }
            return returnString;
        }

    }
}
