/*
 * Sends one ModbusData request to the ModbusMaster call chosen by its FunctionCode, stores any
 * read result back into that same object and returns it. Callers set Address, StartAdress, Count
 * and the arrays to write before calling.
 */
using DranoDor.ModbusBase.Universal.Extensions;

namespace DranoDor.ModbusBase.Universal
{
    public static class ModbusMasterUniversal
    {
        public static ModbusData query(this ModbusMaster master, ModbusData data)
        {
            // The int is cast without a range check, so a value matching no named case reaches the
            // default branch and throws.
            ModbusCodes type = (ModbusCodes)data.FunctionCode;
            switch (type)
            {
                case ModbusCodes.WritePDU:
                    data.PDU = master.writePDU(data.Address, data.PDU);
                    break;
                case ModbusCodes.ReadCoils:
                    data.Coils = master.readCoils(data.Address, data.StartAdress, data.Count);
                    break;
                case ModbusCodes.ReadDiscreteInputs:
                    data.Coils = master.readDiscreteInputs(data.Address, data.StartAdress, data.Count);
                    break;
                case ModbusCodes.ReadHoldingRegisters:
                    data.Values = master.readHoldingRegisters(data.Address, data.StartAdress, data.Count);
                    break;
                case ModbusCodes.ReadInputRegisters:
                    data.Values = master.readInputRegisters(data.Address, data.StartAdress, data.Count);
                    break;
                case ModbusCodes.WriteSingleCoil:
                    // Only the first element is sent. An empty Coils array, which a freshly
                    // constructed ModbusData has, throws IndexOutOfRangeException here.
                    master.writeSingleCoil(data.Address, data.StartAdress, data.Coils[0]);
                    break;
                case ModbusCodes.WriteSingleRegister:
                    // Likewise only Values[0] is written, and an empty array throws.
                    master.writeSingleRegister(data.Address, data.StartAdress, data.Values[0]);
                    break;
                case ModbusCodes.WriteMultipleCoils:
                    // Nothing is stored back from these writes, so data returns holding the values
                    // it was sent with.
                    master.writeMultipleCoils(data.Address, data.StartAdress, data.Coils);
                    break;
                case ModbusCodes.WriteMultipleRegisters:
                    master.writeMultipleRegisters(data.Address, data.StartAdress, data.Values);
                    break;
                case ModbusCodes.ReadWriteMultipleRegisters:
                    // StartAdress is used as both the read start and the write start. Values is
                    // then replaced by the registers read, so the written values are gone from
                    // data afterwards.
                    data.Values = master.readWriteMultipleRegisters(data.Address, data.StartAdress, data.Count, data.StartAdress, data.Values);
                    break;
                case ModbusCodes.EncapsulatedInterfaceTransport:
                    // ReadDeviceIdCode is cast the same unchecked way, and the returned dictionary
                    // replaces RDI.
                    ReadDeviceIdCode code = (ReadDeviceIdCode)data.ReadDeviceIdCode;
                    data.RDI = master.readDeviceIdentification(data.Address, code, data.ObjectId);
                    break;
                // These named codes are listed only to show they are known; any code not handled
                // above throws.
                case ModbusCodes.ReadFIFOQueue:
                case ModbusCodes.MaskWriteRegister:
                case ModbusCodes.ReadDeviceIdentification:
                case ModbusCodes.ReadExceptionStatus:
                case ModbusCodes.Diagnostic:
                case ModbusCodes.GetCommEventCounter:
                case ModbusCodes.GetCommEventLog:
                case ModbusCodes.Undefined:
                case ModbusCodes.ReadFileRecord:
                default:
                    throw new System.InvalidOperationException("Not supported function " + type.ToString());
            }
            // The same instance is returned, so callers may chain the call or ignore the result.
            return data;
        }
    }
}
