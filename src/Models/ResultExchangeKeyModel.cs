/*
 * Plain carrier, without change notification, for a key exchange result read from JSON. It holds
 * booking, pincode and user ids, the user's name and phone number, the exchange key, the pincode
 * with its type, a QR URL, and check-in, check-out and expiry times.
 */
using Newtonsoft.Json;
using System;

namespace SydeLix.MultiFamily.Models
{
    public class ResultExchangeKeyModel
    {
        [JsonProperty(PropertyName = "booking_id")]
        public string BookingId
        {
            get; set;
        }

        [JsonProperty(PropertyName = "pincode_id")]
        public string PinCodeId
        {
            get; set;
        }

        [JsonProperty(PropertyName = "user_id")]
        public string UserId
        {
            get; set;
        }

        [JsonProperty(PropertyName = "user_name")]
        public string UserName
        {
            get; set;
        }

        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber
        {
            get; set;
        }

        [JsonProperty(PropertyName = "exchangekey")]
        public string Exchangekey
        {
            get; set;
        }

        [JsonProperty(PropertyName = "pincode")]
        public string Pincode
        {
            get; set;
        }

        [JsonProperty(PropertyName = "type")]
        public string PincodeType
        {
            get; set;
        }


        [JsonProperty(PropertyName = "qr_url")]
        public string QrCodeUrl
        {
            get; set;
        }

        /// <summary>
        /// These three times are non-nullable DateTime, so a field absent from the JSON stays
        /// default(DateTime).
        /// </summary>
        [JsonProperty(PropertyName = "checkin_at")]
        public DateTime CheckIn
        {
            get; set;
        }

        [JsonProperty(PropertyName = "checkout_at")]
        public DateTime CheckOut
        {
            get; set;
        }

        [JsonProperty(PropertyName = "expired_at")]
        public DateTime Expired
        {
            get; set;
        }
    }
}
