using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    /// <summary>
    /// Describes where and how one value is read from a device register and scaled.
    /// </summary>
    public class SettingPublishSensor
    {
        [JsonProperty("address")]
        public byte Address { get; set; }

        /// <summary>
        /// Supported are read input register 0x04 and read holding register 0x03
        /// </summary>
        [JsonProperty("functionCode")]
        public int FunctionCode { get; set; }

        /// <summary>
        /// Custom sub function code, e.g. for Open Case device in xOM Section
        /// </summary>
        [JsonProperty("subFunctionCode")]
        public int SubFunctionCode { get; set; }

        /// <summary>
        /// A ushort, so register addresses span 0 to 65535.
        /// </summary>
        [JsonProperty("registerAddress")]
        public ushort RegisterAddress { get; set; }

        /// <summary>
        /// Max 8 character!
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// UINT16, INT16, UINT32, INT32
        /// </summary>
        [JsonProperty("dataType")]
        public DATA_TYPE DataType { get; set; }

        /// <summary>
        /// Default is 0, only used for UINT16 and INT16
        /// </summary>
        [JsonProperty("startBit")]
        public int StartBit { get; set; }

        /// <summary>
        /// Default is 15, only used for UINT16 and INT16
        /// </summary>
        [JsonProperty("stopBit")]
        public int StopBit { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// Decimals and Divisor default to 0; a Divisor of 0 must not be used to divide.
        /// </summary>
        [JsonProperty("decimals")]
        public int Decimals { get; set; }

        [JsonProperty("divisor")]
        public double Divisor { get; set; }

        /// <summary>
        /// Could be 0 if datatype is INT16 or UINT16
        /// Could be 1 for INT32, UINT32
        /// </summary>
        [JsonProperty("length")]
        public int Length { get; set; }

        /// <summary>
        /// Serialized as the enum's integer unless a string converter is configured, so the member
        /// order is part of the JSON contract.
        /// </summary>
        public enum DATA_TYPE
        {
            UINT16,
            INT16,
            UINT32,
            INT32
        }
    }
}
