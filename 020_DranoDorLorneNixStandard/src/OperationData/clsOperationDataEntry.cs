/*
 * Holds one decoded 64-byte record: its group type, operating hours, stored CRC, sensor name and
 * item list. Description looks up a localized text by the group type's enum name and returns an
 * empty string if the lookup throws.
 */
using System;
using System.Collections.Generic;
using DranoDor.LorneNix.Standard.Protocol;

namespace DranoDor.LorneNix.Standard.OperationData
{
    public class clsOperationDataEntry
    {
        public clsUserDataGroups.USER_DATA_GROUPS UserDataGroupType { get; set; }
        public uint OperatingHours { get; set; }
        public ushort CRC { get; set; }

        public string IoTSensorName { get; set; }

		public string Description
		{
			get
			{
				try
				{
					return Language.ResourceManager.GetString(this.UserDataGroupType.ToString());
				}
				catch (Exception)
				{
					return "";
				}
			}
		} 


		public List<clsOperationDataEntryItem> UserData { get; set; } = new List<clsOperationDataEntryItem>();


    }
}
