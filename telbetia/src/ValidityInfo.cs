using Newtonsoft.Json;

namespace telbetia
{
    /// <summary>
    /// A missing "valid_to" leaves ValidTo null; a missing "count" leaves Count zero.
    /// </summary>
    internal sealed class ValidityInfo
    {
        /// <summary>"valid_to" value of the key.</summary>
        [JsonProperty("valid_to")]
        public long? ValidTo { get; set; }

        /// <summary>"count" value of the key.</summary>
        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
