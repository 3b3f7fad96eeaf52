/*
 * Response holding an issued exchange key and the time it expires.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseExchangeKey
    {
        [JsonProperty(PropertyName = "exchangekey")]
        public string ExchangeKey { get; set; }

        [JsonProperty(PropertyName = "expired_at")]
        public DateTime Expire { get; set; }
    }
}
