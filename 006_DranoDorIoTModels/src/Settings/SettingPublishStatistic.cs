/*
 * A named statistic set with type and mode strings, holding single statistic items and nested
 * statistic groups. Both lists start empty, while Name, Type and Mode stay null until they are
 * set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Settings
{
    public class SettingPublishStatistic
    {
        public SettingPublishStatistic()
        {
            Statistics = new List<SettingPublishStatisticItem>();
            StatisticGroups = new List<SettingPublishStatisticGroup>();
        }

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("mode")]
        public string Mode { get; set; }
        [JsonProperty("statistics")]
        public List<SettingPublishStatisticItem> Statistics { get; set; }
        [JsonProperty("statisticGroups")]
        public List<SettingPublishStatisticGroup> StatisticGroups { get; set; }
    }
}
