using Newtonsoft.Json;
using System;

namespace ralnoTia.Common
{
    /// <summary>
    /// Single Response Model
    /// </summary>
    public class CloudApiSingleResponse<T>
    {
        /// <summary>
        /// The Message
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// The Code
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// The Data
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
