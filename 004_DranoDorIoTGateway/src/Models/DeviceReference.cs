/*
 * Plain holder for four integer reference values of a device: power, input voltage, DC-link
 * voltage and speed.
 */
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Gateway.Models
{
    public class DeviceReference
    {
        public int ReferencePower { get; set; }
        public int ReferenceInputVoltage { get; set; }
        public int ReferenceDcLinkVoltage { get; set; }
        public int ReferenceSpeed { get; set; }
    }
}
