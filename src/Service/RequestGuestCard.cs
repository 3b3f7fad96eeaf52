/*
 * JSON body asking for a guest card for one stay.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestGuestCard
    {
        [JsonProperty(PropertyName = "is_new")]
        public bool IsNew { get; set; }

        /// <summary>
        /// Times are strings passed through unchanged, so the caller decides their format.
        /// </summary>
        [JsonProperty(PropertyName = "checkin_at")]
        public string CheckIn { get; set; }

        [JsonProperty(PropertyName = "checkout_at")]
        public string CheckOut { get; set; }

        [JsonProperty(PropertyName = "user_name")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "phone_number")]
        public string Phone { get; set; }

        public RequestGuestCard(string userName, string phone, bool isnew, string checkin, string checkout)
        {
            UserName = userName;
            Phone = phone;
            IsNew = isnew;
            CheckIn = checkin;
            CheckOut = checkout;
        }
    }
}
