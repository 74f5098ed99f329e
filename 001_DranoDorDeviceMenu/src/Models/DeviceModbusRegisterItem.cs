using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{
    /// <summary>
    /// Location of one value on the device. It contributes no text ids.
    /// </summary>
    public class DeviceModbusRegisterItem:Base
    {

        /// <summary>
        /// The defaults describe one whole 16-bit register: bits 0 to 15, one word. A random ID is
        /// set here, so a register loaded from JSON without an ID gets a new one on every load.
        /// </summary>
        public DeviceModbusRegisterItem()
        {
            ID = Guid.NewGuid(); 
            BitStart = 0;
            BitStop = 15;
            RegisterLength = 1;
        }

        public DeviceModbusRegisterItem(System.Guid id, REGISTER_TYPE registerType, int registerAddress)
            :this()
        {
            ID = id;
            DataType = DATA_TYPE.UINT16;
            RegisterType = registerType;
            RegisterAddress = registerAddress;
        }


        /// <summary>
        /// RegisterLength is not derived from dataType, so a 32-bit type needs 2 passed in to span
        /// two words.
        /// </summary>
        public DeviceModbusRegisterItem(System.Guid id, REGISTER_TYPE registerType, int registerAddress, DATA_TYPE dataType, int registerLength, int bitStart, int bitStop) :this(id, registerType, registerAddress)
        {
            DataType = dataType;
            RegisterLength = registerLength;
            BitStart = bitStart;
            BitStop = bitStop;
        }

        /// <summary>
        /// unique ID
        /// </summary>
        public System.Guid ID { get; set; }
        /// <summary>
        /// Defines the max allowed value at this register
        /// </summary>
        public DATA_TYPE DataType { get; set; }
        /// <summary>
        /// Defines the register type read from or write to device
        /// </summary>
        public REGISTER_TYPE RegisterType { get; set; }
        /// <summary>
        /// Defines the LSB register address
        /// </summary>
        public int RegisterAddress { get; set; }
        /// <summary>
        /// Length of the Value in Words(16 Bit values)
        /// </summary>
        public int RegisterLength { get; set; }
        /// <summary>
        /// The first bit defining this values
        /// </summary>
        public int BitStart { get; set; }
        /// <summary>
        /// The last position of the bit defining this values
        /// </summary>
        public int BitStop { get; set; }

        public override List<Guid?> getTextIds(bool withDrescription)
        {
            List<Guid?> list = new List<Guid?>();

            return list;
        }
    }
}
