/*
 * Carries the JSON body that asks for a phone verification code, each value set once by the
 * constructor.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestVerifyCode
    {
        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; }

        [JsonProperty(PropertyName = "need_signedup")]
        public bool NeedSignedup { get; }

        [JsonProperty(PropertyName = "expired_at")]
        public string ExpiredAt { get; }

        [JsonProperty(PropertyName = "is_test_mode")]
        public bool IsTest { get; }

        /// <summary>
        /// The arguments come in a different order than the JSON fields: expired_at comes before
        /// isTest, and needSignedup comes last.
        /// </summary>
        public RequestVerifyCode(string phoneNumber, string expired_at, bool isTest, bool needSignedup)
        {
            PhoneNumber = phoneNumber;
            ExpiredAt = expired_at;
            IsTest = isTest;
            NeedSignedup = needSignedup;
        }
    }
}
