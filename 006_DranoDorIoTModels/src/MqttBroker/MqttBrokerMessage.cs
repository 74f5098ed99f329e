using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.MqttBroker
{
    /// <summary>
    /// A message of the MQTT broker tunnel: a header and text fields such as error code and message.
    /// </summary>
    public class MqttBrokerMessage
    {
        [JsonProperty("header")]
        public MqttBrokerMessageHeader Header { get; set; }

        [JsonProperty("content")]
        public Dictionary<string, string> Content { get; set; }
    }

    public class MqttBrokerMessageHeader
    {
        /// <summary>
        /// Name of a MESSAGE_FUNCTIONS member.
        /// </summary>
        [JsonProperty("function")]
        public string Function { get; set; }

        [JsonProperty("publisher")]
        public string Publisher { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}
