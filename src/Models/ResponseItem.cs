/*
 * Generic page of results: a total, a next-page token and the items. The constructor sets zero, no
 * token and an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    class ResponseItem<T> {
        [JsonProperty(PropertyName = "total")]
        public uint Total;

        [JsonProperty(PropertyName = "next_token")]
        public string NextToken;

        [JsonProperty(PropertyName = "items")]
        public List<T> Items;

        public ResponseItem()
        {
            Total = 0;
            NextToken = null;
            Items = new List<T>();
        }
    }
}
