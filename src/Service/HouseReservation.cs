/*
 * Holds one reservation read from JSON and works out from key_type which credential it uses: card,
 * mobile exchange key or PIN code. The three type flags and Extra all read TypeId, so they always
 * agree with one another, and Range pairs the check-in and check-out times into a DateRange.
 */
using System;
using Newtonsoft.Json;
using SydeLix.MultiFamily.Commons;

namespace SydeLix.MultiFamily.Service
{
    public class HouseReservation
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "key_type")]
        public string Type { get; set; }
        private const string TYPE_PINCODE = "P";
        private const string TYPE_MOBILE = "M";
        private const string TYPE_CARD = "C";

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "guest_name")]
        public string GuestName { get; set; }

        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty(PropertyName = "exchangekey")]
        public string ExchangeKey { get; set; }

        [JsonProperty(PropertyName = "pincode")]
        public string PinCode { get; set; }

        [JsonProperty(PropertyName = "guest_seq_num")]
        public int SequenceNumber { get; set; }

        [JsonProperty(PropertyName = "checkin_at")]
        public DateTime CheckIn { get; set; }

        [JsonProperty(PropertyName = "checkout_at")]
        public DateTime CheckOut { get; set; }

        /// <summary>
        /// Only the first character counts, upper-cased, so "mobile" and "M" both give "M". Null or
        /// whitespace gives an empty string, which leaves all three Is flags false.
        /// </summary>
        [JsonIgnore]
        public string TypeId => 
            String.IsNullOrWhiteSpace(Type) ? 
                String.Empty : Char.ToUpper(Type[0]).ToString();
        [JsonIgnore]
        public bool IsCard => TypeId.Equals(TYPE_CARD);
        [JsonIgnore]
        public bool IsMobile => TypeId.Equals(TYPE_MOBILE);
        [JsonIgnore]
        public bool IsPinCode => TypeId.Equals(TYPE_PINCODE);
        /// <summary>
        /// Returns the exchange key for mobile, the PIN for PIN codes, and an empty string for
        /// cards, unknown types or missing values, so it is never null.
        /// </summary>
        [JsonIgnore]
        public string Extra => TypeId switch {
            TYPE_MOBILE => ExchangeKey ?? "",
            TYPE_PINCODE => PinCode ?? "",
            _ => ""
        };
        internal DateRange Range => 
            new DateRange(CheckIn, CheckOut);
    }
}
