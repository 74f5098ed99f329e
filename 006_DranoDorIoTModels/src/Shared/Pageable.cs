/*
 * Paging metadata for list responses. Pageable describes the requested page and its sort.
 * PageWithTotalInfo<T> wraps the items of one page, of any type, with flags for the empty, first
 * and last page.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DranoDor.IoT.Models.Shared
{
    public class Pageable
    {
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("paged")]
        public bool Paged { get; set; }

        /// <summary>
        /// Nested sort state; null unless the JSON supplies "sort".
        /// </summary>
        [JsonProperty("sort")]
        public Sort Sort { get; set; }

        [JsonProperty("unpaged")]
        public bool Unpaged { get; set; }
    }

    /// <summary>
    /// Carries the current page's index and element count, but no field for total elements or total
    /// pages.
    /// </summary>
    public class PageWithTotalInfo<T>
    {
        [JsonProperty("content")]
        public List<T> Content { get; set; }

        /// <summary>
        /// Include has no effect on bool properties; these flags are always written and read as
        /// false when absent.
        /// </summary>
        [JsonProperty("empty", NullValueHandling = NullValueHandling.Include)]
        public bool Empty { get; set; }

        [JsonProperty("first", NullValueHandling = NullValueHandling.Include)]
        public bool First { get; set; }

        [JsonProperty("last", NullValueHandling = NullValueHandling.Include)]
        public bool Last { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("numberOfElements")]
        public int NumberOfElements { get; set; }

        [JsonProperty("pageable")]
        public Pageable Pageable { get; set; }
    }
}
