/*
 * A named group of statistic items that can also hold further groups, so statistics form a tree
 * under SettingPublishStatistic. The constructor creates both lists empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishStatisticGroup
    {
        public SettingPublishStatisticGroup()
        {
            StatisticGroups = new List<SettingPublishStatisticGroup>();
            Statistics = new List<SettingPublishStatisticItem>();
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("statisticGroups")]
        public List<SettingPublishStatisticGroup> StatisticGroups { get; set; }
        [JsonProperty("statistics")]
        public List<SettingPublishStatisticItem> Statistics { get; set; }
    }
}
