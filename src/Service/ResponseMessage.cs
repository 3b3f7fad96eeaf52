/*
 * Response carrying a code and a message, both as strings.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseMessage
    {
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
