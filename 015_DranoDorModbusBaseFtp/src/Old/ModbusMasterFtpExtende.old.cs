using System;
using System.Collections.Generic;

namespace DranoDor.ModbusBase.Ftp.Old
{
    /// <summary>
    /// Same wire format as the Ftp namespace class, with ZA_USER_CODES_FTP_ method names. The
    /// checks are chained with else-if, but the results are identical.
    /// </summary>
    public static class ModbusMasterFtp
    {
        /// <summary>
        /// Returns the handle from reply index 3. It also returns 0 on query failure or on a reply
        /// not starting with 0x67.
        /// </summary>
        public static byte ZA_USER_CODES_FTP_OpenData(this ModbusMaster master, byte unit_id, ZA_USER_CODES_FTP_Mode mode, byte driveId, string dataName)
        {
            // Base count of 6 covers 0x67, 0x14, 0x00, mode, driveId and the unit ID. The name
            // bytes and terminator are added below.
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x00);    // příkaz: zahájení přenosu souboru
            master.addSendBuffer((byte)mode);    // mód otevření souboru
            master.addSendBuffer(driveId);    // ID logické jednotky
            byte[] usbByteArray = master.convertFromUTF8toANSIByteArray(dataName);
            master.addRangeSendBuffer(usbByteArray);    // název souboru
            master.addSendBuffer(0x00);   // terminátor (string)

            // Worked example: a 4-byte name gives 6 + 4 + 1 = 11. Convert.ToUInt16 throws if the
            // total passes 65535.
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
        /// Deletes a file or directory. Failure is visible only through master.Error.
        /// </summary>
        public static void ZA_USER_CODES_FTP_DeleteData(this ModbusMaster master, byte unit_id, string dataName)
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
        /// Starts the named file, using sub-operation 0x02 under command 0x08.
        /// </summary>
        public static void ZA_USER_CODES_FTP_StartData(this ModbusMaster master, byte unit_id, string dataName)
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
        /// Renames a file or directory. The request carries the old name then the new name, each
        /// zero-terminated.
        /// </summary>
        public static void ZA_USER_CODES_FTP_RenameData(this ModbusMaster master, byte unit_id, string dataNameOld, string dataNameNew)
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
            // The count is taken from the converted byte arrays that are actually queued.
            // Example: "x" to "yy" gives 10.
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
        /// Reads up to maxByteCount bytes from a handle. It returns null on error, and otherwise
        /// the bytes the device reports at index 4.
        /// </summary>
        public static List<byte> ZA_USER_CODES_FTP_ReadData(this ModbusMaster master, byte unit_id, byte fileHandle, byte maxByteCount)
        {
            // The request has no variable part, so the count stays at 6: the five command bytes
            // plus the unit ID.
            ushort sendBufferLength = 6;
            List<byte> returnList = new List<byte>();
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x01);    // příkaz: ReadData
            master.addSendBuffer(fileHandle);    // file handle
            master.addSendBuffer(maxByteCount);    // maximální počet bajtů co se ještě vejdou do bufferu

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            else if (master.getReceiveBuffer.Length < 5)
            {    // příliš krátká odpověď
                if (master.getReceiveBuffer.Length < 5)
                {
                    master.Error = Errors.DATALENGTH;
                }
                return null;
            }

            // Takes byte 4 as the payload count starting at index 5. Example: a count of 2 reads
            // indices 5 and 6.
            for (int i = 5; i < 5 + master.getReceiveBuffer[4]; i++)
            {
                returnList.Add(master.getReceiveBuffer[i]);
            }

            return returnList;
        }

        /// <summary>
        /// Releases a handle. A length of 5 covers the four command bytes plus the unit ID.
        /// </summary>
        public static void ZA_USER_CODES_FTP_CloseData(this ModbusMaster master, byte unit_id, byte fileHandle)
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
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
            }
        }

        /// <summary>
        /// Writes a block to a handle and checks the echoed count at reply index 4.
        /// </summary>
        public static void ZA_USER_CODES_FTP_WriteData(this ModbusMaster master, byte unit_id, byte fileHandle, byte[] data)
        {
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x02);    // příkaz: Write Data
            master.addSendBuffer(fileHandle);    // file handle
            // A single-byte count means lengths above 255 wrap here, even though every data byte
            // is queued.
            master.addSendBuffer((byte)data.Length);    // byte count
            master.addRangeSendBuffer(data);    // data
            // Worked example: 20 data bytes gives 6 + 20 = 26.
            sendBufferLength += Convert.ToUInt16(data.Length);     // délka dat PDU včetně ID jednotky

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
            else if (master.getReceiveBuffer.Length < 5)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
                return;
            }
            else if (master.getReceiveBuffer[4] != data.Length)
            {
                master.Error = Errors.ADDRESS;
            }
        }

        /// <summary>
        /// Begins a listing (sub-operation 0x02). Later entries come from the RepeatedCall method.
        /// </summary>
        public static string ZA_USER_CODES_FTP_ReadFileNames_FirstCall(this ModbusMaster master, byte unit_id, string filter)
        {
            string returnString = "";
            ushort sendBufferLength = 6;
            master.InitTCPUDPMasterMessage();
            master.addSendBuffer(0x67);    // jednoznačný identifikátor funkčního kódu
            master.addSendBuffer(0x14);    // příkaz: operace se souborem
            master.addSendBuffer(0x10);    // příkaz: Čtení informace o souboru/adresáři
            master.addSendBuffer(0x02);    // čtení seznamu souborů/adresářů (první volání)
            byte[] b = master.convertFromUTF8toANSIByteArray(filter);
            // No +1 is added for the terminator because the base of 6 already counts it. Example:
            // a 5-byte filter gives 11.
            sendBufferLength = Convert.ToUInt16(sendBufferLength + b.Length);     // délka dat PDU včetně ID jednotky
            master.addRangeSendBuffer(b);
            master.addSendBuffer(0x00);    // terminátor (string)	

            master.query(unit_id, sendBufferLength);

            if (master.Error != Errors.OK)
            {
                return null;
            }
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            else if (master.getReceiveBuffer.Length < 4 + 1)
            {    // příliš krátká odpověď
                master.Error = Errors.DATALENGTH;
            }
            else
            {
                List<byte> tmpList = new List<byte>();
                // Stops one byte before the end, so the reply's final byte is excluded from the
                // string.
                for (int i = 4; i < master.getReceiveBuffer.Length - 1; i++)
                {
                    tmpList.Add(master.getReceiveBuffer[i]);
                }
                returnString = master.convertFromByteArrayToUTF8(tmpList.ToArray());
            }
            return returnString;
        }

        /// <summary>
        /// Fetches the next listing entry, using sub-operation 0x04 with the same framing as the
        /// first call.
        /// </summary>
        public static string ZA_USER_CODES_FTP_ReadFileNames_RepeatedCall(this ModbusMaster master, byte unit_id, string filter)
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
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            else if (master.getReceiveBuffer.Length < 4 + 1)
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
        /// Asks for the file size (sub-operation 0x00) and returns the reply bytes from index 4 as
        /// a string.
        /// </summary>
        public static string ZA_USER_CODES_FTP_ReadFileSize(this ModbusMaster master, byte unit_id, string name)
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
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            else if (master.getReceiveBuffer.Length < 4 + 1)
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
        /// Asks for the last write time (sub-operation 0x01). The result is text, or null on a
        /// query or protocol error.
        /// </summary>
        public static string ZA_USER_CODES_FTP_ReadLastModifiedTime(this ModbusMaster master, byte unit_id, string name)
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
            else if (master.getReceiveBuffer[0] != 0x67)
            {    // chyba, nepřišla odpověď v očekávaném formátu
                master.Error = Errors.PROTO;
                return null;
            }
            else if (master.getReceiveBuffer.Length < 4 + 1)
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
