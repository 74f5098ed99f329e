using System;
using System.Collections.Generic;

namespace DranoDor.IoT.Gateway.Models
{
    /// <summary>
    /// Saved statistics of one handler. Items starts as an empty list, so a new instance can be
    /// appended to without a null check, but the public setter can still replace it with null. Name
    /// has no default and stays null until assigned.
    /// </summary>
    public class HandlerStatisticSaveItem
    {
        #region Properties

        /// <summary>
        /// Handler name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Statistic Values for Day
        /// </summary>
        public List<HandlerStatisticSaveItemStatistic> Items { get; set; } = new List<HandlerStatisticSaveItemStatistic>();

        #endregion // Properties
    }

    /// <summary>
    /// Represent one statistic record
    /// </summary>
    public class HandlerStatisticSaveItemStatistic
    {
        #region Properties

        /// <summary>
        /// Name of the statistic item
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Saved values of the item's sensors and categories
        /// </summary>
        public List<HandlerSensorValue> Sensors { get; set; } = new List<HandlerSensorValue>();

        /// <summary>
        /// Statistic Time Stamp
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Count Processed Request
        /// </summary>
        public long CountRequests { get; set; }

        /// <summary>
        /// Count Processed Data (if applicable)
        /// </summary>
        public long CountData { get; set; }

        /// <summary>
        /// Min Execution Time
        /// </summary>
        public long MinExecutionTime { get; set; }

        /// <summary>
        /// Max Execution Time
        /// </summary>
        public long MaxExecutionTime { get; set; }

        /// <summary>
        /// Average Execution Time
        /// </summary>
        public long AverageExecutionTime { get; set; }

        #endregion // Properties
    }
}
