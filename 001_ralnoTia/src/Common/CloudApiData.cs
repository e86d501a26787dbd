using Newtonsoft.Json;
using System.Collections.Generic;

namespace ralnoTia.Common
{
    /// <summary>
    /// Page of cloud API results: List holds one page and Total holds the full count, so Total can
    /// exceed List.Count.
    /// </summary>
    public class CloudApiData<T>
    {
        /// <summary>
        /// The Data
        /// </summary>
        [JsonProperty("list")]
        public List<T> List { get; set; }

        /// <summary>
        /// Total count
        /// </summary>
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
