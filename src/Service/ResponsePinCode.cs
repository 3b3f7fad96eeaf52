/*
 * Response holding an issued PIN code and its index, both as strings.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponsePinCode
    {
        [JsonProperty(PropertyName = "pincode")]
        public string PinCode { get; set; }

        [JsonProperty(PropertyName = "index")]
        public string Index { get; set; }
    }
}
