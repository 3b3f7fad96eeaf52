/*
 * Packages a guest name, contact details, a description, room ids and check-in and check-out
 * strings into a booking request body for Newtonsoft.Json. The constructor stores each argument as
 * given apart from email, and overwrite stays false unless the caller passes true.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SydeLix.MultiFamily.Service
{
    public class RequestCreateBooking
    {
        [JsonProperty(PropertyName = "user_name")]
        public string userName { get; set; }
        [JsonProperty(PropertyName = "user_email")]
        public string email { get; set; }
        [JsonProperty(PropertyName = "phone_number")]
        public string phone { get; set; }
        [JsonProperty(PropertyName = "desc")]
        public string desc { get; set; }
        [JsonProperty(PropertyName = "room_ids")]
        public List<string> RoomIdList { get; set; }
        [JsonProperty(PropertyName = "checkin_at")]
        public string checkin { get; set; }
        [JsonProperty(PropertyName = "checkout_at")]
        public string checkout { get; set; }
        [JsonProperty(PropertyName = "overwrite")]
        public bool overwrite { get; set; }

        public RequestCreateBooking(string userName, string email, string phone, string desc, List<string> roomIdList, string checkin, string checkout, bool overwrite=false)
        {
            this.userName = userName;
            // An empty email becomes null, so the body carries null instead of "", or no
            // user_email key at all when the serializer ignores nulls; a whitespace-only email is
            // kept as is.
            if (email == "")
                email = null;
            this.email = email;
            this.phone = phone;
            this.desc = desc;
            this.RoomIdList = roomIdList;
            this.checkin = checkin;
            this.checkout = checkout;
            this.overwrite = overwrite;

        }

        /// <summary>
        /// Nested shape that serializes one room id as "id"; the booking's own RoomIdList holds
        /// plain id strings.
        /// </summary>
        public class Room
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            public Room(string id)
            {
                Id = id;
            }
        }

    }
}
