/*
 * One Modbus read block: function code, first address and register count, as built by
 * getListOfModbusFunctions. It references no text ids.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{
    public class ModbusFunction:Base
    {
        public byte FunctionCode { get; set; }
        public int StartAddress { get; set; }
        public int RegisterCount { get; set; }

        public override List<Guid?> getTextIds(bool withDrescription)
        {
            return new List<Guid?>();
        }
    }
}
