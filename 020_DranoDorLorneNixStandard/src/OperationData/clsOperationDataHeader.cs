/*
 * Reads and writes the 64-byte header of an operation-data image. The reader checks the header
 * CRC, takes the identity bytes, turns fixed offsets into reference values keyed by group type,
 * and collects the listed group types. The writer lays the same fields out at the same offsets and
 * appends a fresh CRC. The reference dictionary is the shared state: the reader fills it, item
 * decoding reads it, and the writer turns it back into bytes.
 */
using System;
using System.Linq;
using System.Text;
using DranoDor.LorneNix.Standard.Functions;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DranoDor.LorneNix.Standard.OperationData
{
	public class clsOperationDataHeader : clsByteConverter
	{
		private byte RecordAttributes { get; set; } //File version, attributes
		public byte HeaderVersion { get; set; } = 3;
		public byte HeaderType { get; set; }
		public byte FileDataVersion { get; set; } = 1;
		public ushort ProductCodeDevice { get; set; } //Device group code
		public byte UserGroupCount { get; set; }
		public Dictionary<clsUserDataGroups.USER_DATA_GROUPS, double> UserDataReferenceValueForType { get; set; } = new Dictionary<clsUserDataGroups.USER_DATA_GROUPS, double>();
		public List<clsUserDataGroups.USER_DATA_GROUPS> UserDataGroupTypes { get; set; } = new List<clsUserDataGroups.USER_DATA_GROUPS>();
		public ushort UserDataGroups { get; set; }
		public ushort CRC { get; set; } //CRC x0000 and CRC at position 62


		/// <summary>
		/// Must run once per instance, because a second call throws on the dictionary's duplicate
		/// keys and appends the group types again; it returns 64, the offset of the first record.
		/// </summary>
		public int getDataFromBytes(byte[] value, ref bool hasErros, ref List<string> errorList)
		{
			CRC = getUShort(value, 62, ENDIAN.LITTLE);

			// A CRC mismatch over bytes 0 to 61 throws instead of adding to errorList, so no
			// record is parsed.
			if (CRC16.Calc(value, 0, 62, 0xFFFF) != CRC)
				throw new Exception("Fehler bei öffnen der Datei\r\n\r\nFalsche Header CRC");


			HeaderType = value[0];
			HeaderVersion = value[1];
			this.RecordAttributes = value[2];
			ProductCodeDevice = getUShort(value, 3, ENDIAN.BIG);
			UserDataGroups = value[5];
			if (HeaderVersion > 1)
				FileDataVersion = value[6];

			// Types 6 and 7 share the 32-bit value at offset 8, so after reading they are equal
			// and pass the writer's pair check.
			UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)6, getUInt32(value, 8, ENDIAN.LITTLE));
			UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)7, getUInt32(value, 8, ENDIAN.LITTLE));

			UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)11, getUShort(value, 12, ENDIAN.LITTLE));
			UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)15, getUShort(value, 14, ENDIAN.LITTLE));
			// Type 26 is stored in hundredths: a raw 2550 becomes 25.5, and the writer multiplies
			// by 100 to restore it.
			UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)26, getUShort(value, 16, ENDIAN.LITTLE)*0.01);

			// Headers before version 3 have no separate slot for type 10, which takes the same
			// offset 12 value as type 11.
			if (HeaderVersion < 3)
			{
				UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)10, getUShort(value, 12, ENDIAN.LITTLE));
			}
			else
			{
				UserDataReferenceValueForType.Add((clsUserDataGroups.USER_DATA_GROUPS)(byte)10, getUShort(value, 18, ENDIAN.LITTLE));
			}

			// Group type bytes sit at offsets 25 to 54; only values 1 to 30 are kept, in header
			// order, and zeros are skipped.
			for (byte cnt = 1; cnt <= 30; cnt++)
			{
				try
				{
					clsUserDataGroups.USER_DATA_GROUPS type = (clsUserDataGroups.USER_DATA_GROUPS)value[24 + (cnt)];

					if ((byte)type < 31 && type != 0)
						this.UserDataGroupTypes.Add(type);

				}
				catch (Exception ex)
				{
					hasErros = true;
					errorList.Add(ex.Message);
				}
			}

			return 64;
		}

		/// <summary>
		/// Rebuilds a 64-byte header and returns the CRC as four hex digits. The product code is
		/// written big-endian and the references little-endian; the CRC is appended with
		/// BitConverter, which is little-endian on common platforms, matching how the reader
		/// expects it at offset 62.
		/// </summary>
		public byte[] getHeaderWithCRC(ref string CRC)
		{
			List<byte> Data = new List<byte>();

			Data.Add(HeaderType);
			Data.Add(HeaderVersion);
			Data.Add(RecordAttributes);
			Data.AddRange(getBytes(ProductCodeDevice, ENDIAN.BIG));
			Data.Add(UserGroupCount);
			Data.Add(FileDataVersion);
			Data.Add(0x00);

			Data.AddRange(getBytesForUserDataReferenceType((clsUserDataGroups.USER_DATA_GROUPS)(byte)6, (clsUserDataGroups.USER_DATA_GROUPS)(byte)7, TypeCode.UInt32));
			// Before version 3, offset 12 holds the shared value of types 10 and 11; from version
			// 3 it holds type 11 alone, and type 10 moves to offset 18.
			Data.AddRange(HeaderVersion < 3 ? getBytesForUserDataReferenceType((clsUserDataGroups.USER_DATA_GROUPS)(byte)10, (clsUserDataGroups.USER_DATA_GROUPS)(byte)11, TypeCode.UInt16) : getBytesForUserDataReferenceType((clsUserDataGroups.USER_DATA_GROUPS)(byte)11, TypeCode.UInt16));
			Data.AddRange(getBytesForUserDataReferenceType((clsUserDataGroups.USER_DATA_GROUPS)(byte)15, TypeCode.UInt16));
			// Convert.ToUInt16 rounds 25.5 * 100 back to 2550 and throws if the scaled value falls
			// outside 0 to 65535.
			Data.AddRange(getBytes(Convert.ToUInt16(UserDataReferenceValueForType.ContainsKey((clsUserDataGroups.USER_DATA_GROUPS)(byte)26) ? UserDataReferenceValueForType[(clsUserDataGroups.USER_DATA_GROUPS)(byte)26] * 100 : 0), ENDIAN.LITTLE));
			Data.AddRange(HeaderVersion < 3 ? new byte[2] : getBytesForUserDataReferenceType((clsUserDataGroups.USER_DATA_GROUPS)(byte)10, TypeCode.UInt16));


			// The two padding loops only add zeros; the counter values are not written.
			for (byte cnt = 0x14; cnt <= 0x18; cnt++)
				Data.Add(0x00);

			// Group type bytes at offsets 25 to 54, zero when unused.
			for (int cnt = 0; cnt < 30; cnt++)
				Data.Add(cnt < UserDataGroupTypes.Count ? (byte)UserDataGroupTypes[cnt] : (byte)0x00);

			for (int cnt = 0x37; cnt <= 0x3D; cnt++)
				Data.Add(0x00);

			// The CRC covers the 62 bytes laid out so far, offsets 0 to 61.
			ushort crcValue = CRC16.Calc(Data.ToArray(), 0, Data.Count, 0xFFFF);

			CRC = crcValue.ToString("X4");

			Data.AddRange(BitConverter.GetBytes(crcValue));

			return Data.ToArray();
		}

		private byte[] getBytesForUserDataReferenceType(clsUserDataGroups.USER_DATA_GROUPS type1, TypeCode type)
		{
			return getBytesForUserDataReferenceType(type1, type1, type);
		}

		private byte[] getBytesForUserDataReferenceType(clsUserDataGroups.USER_DATA_GROUPS type1, clsUserDataGroups.USER_DATA_GROUPS type2, TypeCode type)
		{
			// ChangeType yields a boxed value of the requested type, so the unboxing casts below
			// match; if type1 is missing, zero is written.
			object value = Convert.ChangeType(0, type);

			if (UserDataReferenceValueForType.ContainsKey(type1))
			{
				value = Convert.ChangeType(UserDataReferenceValueForType[type1], type);

				// When both types are present they share one slot, so their values must be equal;
				// a differing pair throws.
				if (UserDataReferenceValueForType.ContainsKey(type2) && UserDataReferenceValueForType[type1] != UserDataReferenceValueForType[type2])
					throw new Exception(string.Format("User data reference type {0} and {1} must be the same", type1, type2));
			}

			switch (type)
			{
				case TypeCode.UInt16:
					return getBytes((UInt16)value, ENDIAN.LITTLE);
				case TypeCode.UInt32:
					return getBytes((UInt32)value, ENDIAN.LITTLE);
				default:
					throw new Exception("Unknown TypeCode");
			}
		}

	}
}
