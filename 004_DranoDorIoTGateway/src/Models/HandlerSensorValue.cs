using System;
using System.Collections.Generic;

namespace DranoDor.IoT.Gateway.Models
{
    /// <summary>
    /// A named value, stamped with the time it was made.
    /// </summary>
    public class HandlerSensorValue
    {
        public HandlerSensorValue(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public double Value { get; set; }
        public DateTime TimeStampUtc { get; set; } = DateTime.UtcNow;
    }

    /// <summary>
    /// A device's statistics as saved in Devices/&lt;device id&gt;.json, to resume after a restart.
    /// </summary>
    public class HandlerStatisticSave
    {
        public string Name { get; set; }
        public List<HandlerStatisticSaveItem> Statistic { get; set; } = new List<HandlerStatisticSaveItem>();
    }
}
