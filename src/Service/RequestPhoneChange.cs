/*
 * Pairs a phone number with a verification token for a phone change body; the constructor sets
 * both once and the setters are private.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
   public class RequestPhoneChange
    {
        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; private set; }
        [JsonProperty(PropertyName = "verification_token")]
        public string Token { get; private set; }

        public RequestPhoneChange(string pn, string token)
        {
            PhoneNumber = pn;
            Token = token;
        }
    }
}
