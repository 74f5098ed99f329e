/*
 * Sort state flags for a page; Empty, Sorted and Unsorted are independent booleans, and none is
 * derived from another.
 */
using Newtonsoft.Json;

namespace DranoDor.IoT.Models.Shared
{
    public class Sort
    {
        [JsonProperty("empty")]
        public bool Empty { get; set; }
        [JsonProperty("sorted")]
        public bool Sorted { get; set; }
        [JsonProperty("unsorted")]
        public bool Unsorted { get; set; }
    }
}
