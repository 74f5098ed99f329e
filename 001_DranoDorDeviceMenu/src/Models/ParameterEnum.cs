using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{
    public class ParameterEnum:Base
    {
        /// <summary>
        /// Holds the value of the enum parameter value
        /// </summary>
        public int Value { get; set; }
        /// <summary>
        /// The text reference
        /// </summary>
        public Guid Name { get; set; }

        /// <summary>
        /// The name is returned whatever the flag, because an enum entry has no description.
        /// </summary>
        public override List<Guid?> getTextIds(bool withDrescription)
        {
            return new List<Guid?>() { Name };
        }
    }
}
