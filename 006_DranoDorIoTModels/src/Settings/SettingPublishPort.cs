/*
 * Extends the shared SettingPort with the list of devices on that port; the constructor creates
 * the list empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishPort : SettingPort
    {
        public SettingPublishPort()
        {
            Devices = new List<SettingPublishDevice>();
        }
        [JsonProperty("devices")]
        public List<SettingPublishDevice> Devices { get; set; }
    }
}
