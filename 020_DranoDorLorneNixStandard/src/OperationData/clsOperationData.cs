/*
 * Parses an operation-data byte image made of a 64-byte header followed by consecutive 64-byte
 * records, each tagged by a user-data group type. The header parser runs first and checks its own
 * CRC. It also fills the reference values that fillRange later uses for each item. Each record
 * whose type is 1 to 30 is CRC-checked, has its operating hours and objects decoded little-endian,
 * and is added to Entries. Bad CRCs go to the error list, and zero or out-of-range types go to the
 * notification list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Functions;

namespace DranoDor.LorneNix.Standard.OperationData
{
    public class clsOperationData:clsByteConverter
    {

        public List<clsOperationDataEntry> Entries { get; set; } = new List<clsOperationDataEntry>();
        public clsOperationDataHeader Header{ get; set; } = new clsOperationDataHeader();

        public int getDataFromBytes(byte[] value, ref bool hasErros, ref List<string> errorList, ref List<string> notificationList)
        {
            hasErros = false;
            errorList = new List<string>();

            // The header returns 64, so the first record starts right after it.
            int startIndex = Header.getDataFromBytes(value, ref hasErros, ref errorList);

            // Steps in whole 64-byte records and never reads a tail shorter than 64 bytes; a
            // 200-byte image yields records at 64 and 128 only.
            for (int i = startIndex; i <= value.Count() - 64; i += 64)
            {
                clsOperationDataEntry entry = new clsOperationDataEntry();

                entry.UserDataGroupType = (clsUserDataGroups.USER_DATA_GROUPS)value[0 + i];

				if (entry.UserDataGroupType != 0 && (byte)entry.UserDataGroupType < 31)
				{
					entry.CRC = getUShort(value, 62 + i, ENDIAN.LITTLE);

					// The record CRC covers record bytes 0 to 61 and is stored little-endian in
					// bytes 62 and 63; a mismatch skips the record.
					if (CRC16.Calc(value, i, 62, 0xFFFF) != entry.CRC)
					{
						hasErros = true;
						errorList.Add("Error when opening the file\r\n\r\nIncorrect data CRC at index " + i);
						continue;
					}

					entry.OperatingHours = (uint)getValue(value, 1 + i, 4);

					var groupClass = new clsUserDataGroups(entry.UserDataGroupType);
					entry.IoTSensorName = groupClass.getIoTSensorName();

					int count = 0;
					for (int trnCnt = 0; trnCnt < groupClass.getObjectCount; trnCnt++)
					{
						clsOperationDataEntryItem item = new clsOperationDataEntryItem();

						// Objects are packed back to back from record byte 5; with an object
						// length of 4, the third object (trnCnt 2) starts at i + 13.
						item.Value = getValue(value, 5 + i + trnCnt * groupClass.getObjectLength, groupClass.getObjectLength);
						item.ObjectID = groupClass.getStartObjectId + count;
						item.ValueUnit = groupClass.getObjectUnit(item.ObjectID);

						item = groupClass.fillRange(item, item.ObjectID, this.Header);

						entry.UserData.Add(item);

						count++;
					}

					Entries.Add(entry);
				}
				else
				{
					if ((byte)entry.UserDataGroupType >= 31)
						notificationList.Add("Invalid type at Index " + i + ": User data group type = " + (byte)entry.UserDataGroupType);

					if (entry.UserDataGroupType == 0)
						notificationList.Add("Unavailable type at Index " + i);
				}
			}


            return value.Length;
        }

		/// <summary>
		/// Reads objectLength bytes as an unsigned little-endian number: bytes 0x34, 0x12 give 52 +
		/// 18 * 256 = 4660.
		/// </summary>
		private double getValue(byte[] data, int index, int objectLength)
		{
			double result = data[index];

			for (int i = 1; i < objectLength; i++)
			{
				result += (data[index + i] * Math.Pow(256.0, i));
			}

			return result;

		}
 
    }
}
