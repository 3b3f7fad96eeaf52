/*
 * JSON body to issue a given PIN code to a guest in one room of one hotel. The identity fields are
 * private and read-only: the constructor fixes them, and their JsonProperty attributes write them
 * out. Code in the same assembly sets the SMS flag and stay times after construction.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestIssuePinCode
    {
        [JsonProperty(PropertyName = "hotel_id")]
        private string HotelId { get; }

        /// <summary>
        /// HouseId is sent under the key room_id.
        /// </summary>
        [JsonProperty(PropertyName = "room_id")]
        private string HouseId { get; }

        [JsonProperty(PropertyName = "guest_name")]
        private string GuestName { get; }

        [JsonProperty(PropertyName = "phone_number")]
        private string PhoneNumber { get; }

        [JsonProperty(PropertyName = "pincode")]
        private string PinCode { get; }

        [JsonProperty(PropertyName = "need_sms")]
        internal bool SendSms { get; set; }

        [JsonProperty(PropertyName = "checkin_at")]
        internal System.DateTime CheckIn { get; set; }

        [JsonProperty(PropertyName = "checkout_at")]
        internal System.DateTime CheckOut { get; set; }

        public RequestIssuePinCode(
            string hotelId,
            string houseId,
            string gusetName,
            string phoneNumber,
            string pinCode
        )
        {
            HotelId = hotelId;
            HouseId = houseId;
            PinCode = pinCode;
            GuestName = gusetName;
            PhoneNumber = phoneNumber;
        }
    }
}
