/*
 * Holds one Modbus request and, once a query runs, its result. Address fields select the target,
 * and the array properties carry values to write or receive what was read. Dictionary views key
 * those arrays by register number.
 */
using System;
using System.Collections.Generic;
using DranoDor.ModbusBase.Universal.Extensions;

namespace DranoDor.ModbusBase.Universal
{
    public class ModbusData
    {
        public ModbusData()
        {
            ID = Guid.NewGuid();
            // -1 is ModbusCodes.PDU (WritePDU): an unfilled object sends its PDU as it is.
            FunctionCode = -1;
            Values = new ushort[] { };
            Data = new byte[] { };
            PDU = new byte[] { };
            Coils = new bool[] { };
            RDI = new Dictionary<byte, string>();
        }

        public Guid ID { get; set; }
        public byte Address { get; set; }
        public int FunctionCode { get; set; }
        public int SubFunctionCode { get; set; }
        public UInt16 StartAdress { get; set; }
        public UInt16 Count { get; set; }
        public bool Polling { get; set; }

        #region RDI
        public int ReadDeviceIdCode { get; set; }
        public byte ObjectId { get; set; }
        public byte[] PDU { get; set; }
        #endregion

        public byte[] Data { get; set; }
        public ushort[] Values { get; set; }

        /// <summary>
        /// Builds a new dictionary on each get, mapping StartAdress+i to Values[i]; for example,
        /// StartAdress 100 with Values {7,9} gives {100:7, 101:9}. Edits to the dictionary do not
        /// change Values.
        /// </summary>
        public Dictionary<int, ushort> ValuesDictionary
        {
            get
            {
                var result = new Dictionary<int, ushort>();
                if (Values != null)
                    result.addRange(StartAdress, Values);

                return result;
            }
        }

        public bool[] Coils { get; set; }

        /// <summary>
        /// Same mapping for Coils. A null array yields an empty dictionary instead of throwing.
        /// </summary>
        public Dictionary<int, bool> CoilsDictionary
        {
            get
            {
                var result = new Dictionary<int, bool>();
                if (Coils != null)
                    result.addRange(StartAdress, Coils);

                return result;
            }
        }

        public Dictionary<byte, string> RDI { get; set; }
    }
}
