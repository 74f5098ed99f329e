/*
 * Holds one logged channel of an entry: its item type and display name, its sample count, the
 * sample time (read only in layout 2) and the samples converted for that type.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.LorneNix.Standard.Protocol
{
    public class clsProtocolEntryItem
    {
        public clsProtocolEntryItem()
        {
            this.Values = new List<double>();
        }
        public clsProtocolEntryItem(PROTOCOL_ITEM_TYPE type) : this()
        {
            this.Type = type;
        }
        /// <summary>
        /// Replaces the empty list with the caller's list object instead of copying its values.
        /// </summary>
        public clsProtocolEntryItem(PROTOCOL_ITEM_TYPE type, List<double> values) : this(type)
        {
            this.Values = values;
        }

        public PROTOCOL_ITEM_TYPE Type { get; set; }
        public Int32 SampleCount { get; set; }
        public Int32 SampleTime { get; set; }
        public List<double> Values { get; set; }

        public String Name { get; set; }

    }
}
