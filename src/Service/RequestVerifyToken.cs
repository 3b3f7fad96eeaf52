/*
 * Carries the phone number, the expiry string and the verification code to be checked, all fixed
 * by the constructor, as a JSON request body.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestVerifyToken
    {
        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; }

        [JsonProperty(PropertyName = "expired_at")]
        public string ExpiredAt { get; }

        [JsonProperty(PropertyName = "verification_code")]
        public string Code { get; }

        public RequestVerifyToken(string phoneNumber, string expired_at, string code)
        {
            PhoneNumber = phoneNumber;
            ExpiredAt = expired_at;
            Code = code;
        }
    }
}
