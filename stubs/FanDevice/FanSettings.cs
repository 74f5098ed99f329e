// Stands in for the fan's firmware (not rebuilt): the settings its answers come from.
using System;
using System.Collections.Generic;

namespace FanFirmware
{
    /// <summary>What the fan knows of itself; a test or host fills it before the fan starts.</summary>
    public class FanSettings
    {
        public byte UnitId { get; set; } = 1;

        /// <summary>Checked by the PIN unlock (0x68 0x7A 0x01).</summary>
        public ushort Pin { get; set; }

        /// <summary>Checked by the master PIN unlock (0x68 0x7A 0x04); entered in the PIN input register, it raises the access level to 3.</summary>
        public ushort MasterPin { get; set; }

        /// <summary>Checked with SerialNumber by the network key unlock (0x68 0x7A 0x03).</summary>
        public ushort NetworkKey { get; set; }

        public string SerialNumber { get; set; } = "";

        /// <summary>Device identification objects by object id (FC 43 / MEI 14): 0 vendor, 1 product code, 2 revision, ...</summary>
        public Dictionary<byte, string> Identification { get; } = new Dictionary<byte, string>();

        /// <summary>The device's files by name (file transfer 0x67 0x14); what a master writes lands here.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Menu objects by object id (FC 0x6B MEI 2), each its data by sub id.</summary>
        public Dictionary<ushort, SortedDictionary<byte, byte[]>> MenuObjects { get; } = new Dictionary<ushort, SortedDictionary<byte, byte[]>>();
    }
}
