/*
 * Error response body with a list of field issues, a key, a message, the HTTP method and path,
 * free-form params, and the time.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.Shared
{
    public class ResponseError
    {
        [JsonProperty("issues")]
        public List<Issue> Issues { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// Params keys and values are typed as object, so no particular shape is assumed.
        /// </summary>
        [JsonProperty("params")]
        public Dictionary<object, object> Params { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Kept as a string; no date parsing happens here.
        /// </summary>
        [JsonProperty("time")]
        public string Time { get; set; }
    }
}
