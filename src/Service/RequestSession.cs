/*
 * Login body pairing an id with a password. The id is sent under the key phone_number.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestSession
    {
        [JsonProperty(PropertyName = "phone_number")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string password { get; set; }

        public RequestSession(string id, string password)
        {
            Id = id;
            this.password = password;
        }
    }
}
