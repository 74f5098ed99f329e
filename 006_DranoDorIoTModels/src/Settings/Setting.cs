/*
 * Root of the publish settings. Publish is created in the constructor, so callers can fill it
 * straight away.
 */
using Newtonsoft.Json;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.Settings
{
    public class Setting
    {
        public Setting()
        {
            Publish = new SettingPublish();
        }

        [JsonProperty("publish")]
        public SettingPublish Publish { get; set; }
    }
}
