/*
 * Describes a key exchange request: user name and phone, whether the user is new and needs an SMS,
 * and expiry, check-in and check-out times. The times arrive as preformatted strings and are
 * copied straight through.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestExchageKey
    {
        [JsonProperty(PropertyName = "user_name")]
        public string userName { get; set; }

        [JsonProperty(PropertyName = "is_new")]
        public Boolean IsNew { get; set; }

        [JsonProperty(PropertyName = "phone_number")]
        public String Phone { get; set; }

        [JsonProperty(PropertyName = "need_sms")]
        public bool IsNeedSms { get; set; }

        [JsonProperty(PropertyName = "expired_at")]
        public string Expired { get; set; }

        [JsonProperty(PropertyName = "checkin_at")]
        public string Checkin { get; set; }

        [JsonProperty(PropertyName = "checkout_at")]
        public string Checkout { get; set; }

        
        /// <summary>
        /// Argument order differs from property order: phone comes before isNew here, so positional
        /// callers must follow this signature.
        /// </summary>
        public RequestExchageKey(string name, string phone, bool isNew, bool isSms, string expire, string checkin, string checkout)
        {
            userName = name;
            IsNew = isNew;
            Phone = phone;
            IsNeedSms = isSms;
            Expired = expire;
            Checkin = checkin;
            Checkout = checkout;

        }

    }



}
