/*
 * Holds one decoded object of a record, with its raw value, units and range fields. Description
 * looks up a resource key built from ObjectID in at least two uppercase hex digits, so 10 gives
 * OP_DATA_0x0A and 300 gives OP_DATA_0x12C.
 */
using System;
using DranoDor.LorneNix.Standard.Protocol;

namespace DranoDor.LorneNix.Standard.OperationData
{
    public class clsOperationDataEntryItem
    {

        public int ObjectID { get; set; }

        public double RangeOf { get; set; }
        public double RangeUp { get; set; }

        public double BaseRangeOf { get; set; }
        public double BaseRangeUp { get; set; }

        public string RangeUnit { get; set; }

        public double Value { get; set; }

        public string IoTSensorName { get; set; }

        public string ValueUnit { get; set; }

		public string Description
		{
			get
			{
				try
				{
					return Language.ResourceManager.GetString("OP_DATA_0x" + this.ObjectID.ToString("X2"));
				}
				catch (Exception)
				{
					return "";
				}

			}
		} 
    }
}
