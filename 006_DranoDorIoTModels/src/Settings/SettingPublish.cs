/*
 * Groups what gets published: data items, statistics and the ports with their devices. Only Ports
 * is created up front. PublishList and StatisticList stay null, and serialize as null, until they
 * are assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DranoDor.IoT.Models.Shared;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublish
    {
        public SettingPublish()
        {
            Ports = new List<SettingPublishPort>();
        }

        [JsonProperty("publishList")]
        public List<SettingPublishItem> PublishList { get; set; }
        [JsonProperty("statisticList")]
        public List<SettingPublishStatistic> StatisticList { get; set; }
        [JsonProperty("ports")]
        public List<SettingPublishPort> Ports { get; set; }
    }
}
