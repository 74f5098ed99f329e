using System;

namespace DranoDor.ModbusBase
{
    /// <summary>
    /// The four Modbus tables of one simulated unit id, served by ModbusSlave.
    /// </summary>
    public class Datastore
    {
        public Datastore(byte unit_id, int discreteInputs, int coils, int inputRegisters, int holdingRegisters)
        {
            UnitId = unit_id;
            DiscreteInputs = new bool[discreteInputs];
            Coils = new bool[coils];
            InputRegisters = new ushort[inputRegisters];
            HoldingRegisters = new ushort[holdingRegisters];
        }

        public byte UnitId { get; }
        public bool[] DiscreteInputs { get; }
        public bool[] Coils { get; }
        public ushort[] InputRegisters { get; }
        public ushort[] HoldingRegisters { get; }

        /// <summary>
        /// Called after a master wrote into the store: unit id, table, and the address of the first
        /// value written.
        /// </summary>
        public Action<byte, ElbeVex.ModbusConnection.ModbusDBTables, object> NewModBusValues { get; set; }
    }
}
