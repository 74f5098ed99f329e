using Newtonsoft.Json;

namespace DranoDor.IoT.Models.DirectMethods
{
    /// <summary>
    /// A direct method call; Payload is itself a JSON text.
    /// </summary>
    public class DirectMethod
    {
        [JsonProperty("methodName")]
        public string MethodName { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    /// <summary>
    /// Where and as whom to join the MQTT broker, and the topic of the tunnel.
    /// </summary>
    public class DirectMethodMqttBrokerPayload
    {
        [JsonProperty("connectionString")]
        public string ConnectionString { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("pwd")]
        public string Pwd { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; }
    }

    /// <summary>
    /// Reply to a broker direct method: a DIRECT_METHOD_STATUS code and the topic in use.
    /// </summary>
    public class DirectMethodMqttBrokerResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; }
    }
}
