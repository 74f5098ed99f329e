/*
 * One issue inside an error response: the path of the field concerned, a key, and untyped params.
 * Newtonsoft fills the params with whatever JSON token arrives.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Issue
    {
        [JsonProperty("fieldPath")]
        public string FieldPath { get; set; }
        
        [JsonProperty("key")]
        public string Key { get; set; }
        
        [JsonProperty("params")]
        public object Params { get; set; }
    }
}
