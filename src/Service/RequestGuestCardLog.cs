/*
 * Maps one guest card log entry to JSON: card number and id, action, creation time, guest, stay
 * dates, room, staff and common-room bits. Room and Staff are nested objects, each written as an
 * id and a name. HotelId is carried on the object but is not serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestGuestCardLog
    {
        [JsonProperty(PropertyName = "card_no")]
        public string CardNumber { get; set; }
        [JsonProperty(PropertyName = "card_id")]
        public string CardId { get; set; }
        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreateTime { get; set; }

        [JsonProperty(PropertyName = "guest_name")]
        public string GuestName { get; set; }
        [JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; set; }
        [JsonProperty(PropertyName = "checkin_at")]
        public DateTime CheckIn { get; set; }
        [JsonProperty(PropertyName = "checkout_at")]
        public DateTime CheckOut { get; set; }

        /// <summary>
        /// These property names already match the JSON keys, but the attributes still decide the
        /// output, so renaming a property will not change the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "hotel_password")]
        public string hotel_password { get; set; }

        [JsonProperty(PropertyName = "staff")]
        public Staff staff { get; set; }

        [JsonProperty(PropertyName = "room")]
        public Room room { get; set; }

        [JsonProperty(PropertyName = "commonroom_bits")]
        public List<int> commonroom_bits { get; set; }

        [JsonProperty(PropertyName = "guest_seq_num")]
        public int guest_seq_num { get; set; }

        /// <summary>
        /// Excluded from JSON, so only code holding the object sees it.
        /// </summary>
        [JsonIgnore]
        public string HotelId { get; set; }

        public class Room
        {
            [JsonProperty(PropertyName = "id")]
            public string RoomId { get; set; }

            [JsonProperty(PropertyName = "name")]
            public string RoomName { get; set; }
        }

        public class Staff
        {
            [JsonProperty(PropertyName = "id")]
            public string StaffId { get; set; }

            [JsonProperty(PropertyName = "name")]
            public string StaffName { get; set; }
        }
    }
}
