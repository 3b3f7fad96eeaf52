/*
 * Builds a JSON body for an exchange key request, whose private read-only members are set only in
 * the constructors and reach the JSON through their JsonProperty attributes.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestExchangeKey
    {
        [JsonProperty(PropertyName = "exchangekey")]
        private string ExchangeKey { get; }

        [JsonProperty(PropertyName = "room_id")]
        private string RoomId { get; }

        [JsonProperty(PropertyName = "user_name")]
        private string GuestName { get; }

        [JsonProperty(PropertyName = "phone_number")]
        private string PhoneNumber { get; }

        [JsonProperty(PropertyName = "need_sms")]
        internal bool SendSms { get; set; }

        [JsonProperty(PropertyName = "checkin_at")]
        internal DateTime CheckIn { get; set; }

        [JsonProperty(PropertyName = "checkout_at")]
        internal DateTime CheckOut { get; set; }

        /// <summary>
        /// Sets only the exchange key and leaves room, guest name and phone null.
        /// </summary>
        public RequestExchangeKey(string exchangeKey)
        {
            ExchangeKey = exchangeKey;
        }

        /// <summary>
        /// Sets room, guest and phone but leaves the exchange key null. The SMS flag and stay times
        /// are assigned afterwards by code in the same assembly.
        /// </summary>
        public RequestExchangeKey(string roomId, string guestName, string phoneNumber)
        {
            RoomId = roomId;
            GuestName = guestName;
            PhoneNumber = phoneNumber;
        }
    }
}
