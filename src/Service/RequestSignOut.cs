/*
 * Wraps a password for a sign-out body; the private property is serialized only through
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestSignOut
    {
        [JsonProperty(PropertyName = "password")]
        string Password { get; }

        public RequestSignOut(string pass)
        {
            Password = pass;
        }
    }
}
