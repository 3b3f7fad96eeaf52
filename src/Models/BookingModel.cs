/*
 * Maps the server's booking JSON to objects through Newtonsoft.Json. Each property names its JSON
 * field, so a C# property can be renamed freely, but changing a PropertyName changes which field
 * is read. The three key kinds (cards, mobile keys, PIN codes) are nested subclasses of KeyBase,
 * and RoomInfo, BuildingInfo and User hold the referenced entities. JsonIgnore members are
 * computed views that are neither read from nor written to JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    /// <summary>
    /// A booking of one room. checkin_at and checkout_at are UTC; CheckIn and CheckOut are local.
    /// </summary>
    public class BookingModel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "room")]
        public RoomInfo Room { get; set; }
        [JsonProperty(PropertyName = "building")]
        public BuildingInfo Building { get; set; }
        [JsonProperty(PropertyName = "user")]
        public User user { get; set; }
        [JsonProperty(PropertyName = "desc")]
        public string Desc { get; set; }
        [JsonProperty(PropertyName = "checkin_at")]
        public DateTime checkin_at { get; set; }
        [JsonProperty(PropertyName = "checkout_at")]
        public DateTime checkout_at { get; set; }
        [JsonProperty(PropertyName = "created_at")]
        public DateTime Created { get; set; }
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime Updated { get; set; }
        /// <summary>
        /// The four key and door lists start empty, so code can iterate them when the JSON leaves
        /// the field out.
        /// </summary>
        [JsonProperty(PropertyName = "commonrooms")]
        public List<CommonDoorModel> CommonRooms { get; set; } = new List<CommonDoorModel>();
        [JsonProperty(PropertyName = "cards")]
        public List<CardKey> Cards { get; set; } = new List<CardKey>();
        [JsonProperty(PropertyName = "mobilekeys")]
        public List<MobileKey> MobileKeys { get; set; } = new List<MobileKey>();
        [JsonProperty(PropertyName = "pincodes")]
        public List<PincodeKey> Pincodes { get; set; } = new List<PincodeKey>();

        /// <summary>
        /// ToLocalTime returns a Local-kind value unchanged and treats an Unspecified one as UTC,
        /// so the result depends on the Kind the deserializer gives checkin_at.
        /// </summary>
        [JsonIgnore]
        public DateTime CheckIn => checkin_at.ToLocalTime();
        [JsonIgnore]
        public DateTime CheckOut => checkout_at.ToLocalTime();
        /// <summary>
        /// The guest's request text, kept as "demand" in the local database.
        /// </summary>
        [JsonIgnore]
        public string DetailString => Desc;

        /// <summary>
        /// What every key of a booking has: its guest, its period and when it was issued (UTC).
        /// </summary>
        public abstract class KeyBase
        {
            /// <summary>
            /// Shared by all three key kinds, so each object inside cards, mobilekeys and pincodes
            /// is read with these field names too.
            /// </summary>
            [JsonProperty(PropertyName = "user_id")]
            public string UserId { get; set; }
            [JsonProperty(PropertyName = "seq_num")]
            public int Sequence { get; set; }
            [JsonProperty(PropertyName = "checkin_at")]
            public DateTime CheckIn { get; set; }
            [JsonProperty(PropertyName = "checkout_at")]
            public DateTime CheckOut { get; set; }
            [JsonProperty(PropertyName = "created_at")]
            public DateTime Created { get; set; }

            /// <summary>
            /// Local-time views of the three stored times, converted the same way as the booking's
            /// own CheckIn.
            /// </summary>
            [JsonIgnore]
            public DateTime CheckInLocatTime => CheckIn.ToLocalTime();
            [JsonIgnore]
            public DateTime CheckOutdLocatTime => CheckOut.ToLocalTime();
            [JsonIgnore]
            public DateTime CreatedLocatTime => Created.ToLocalTime();
        }

        /// <summary>
        /// A card key. It carries its own guest name, phone and email, read from the same field
        /// names that MobileKey and PincodeKey use.
        /// </summary>
        public class CardKey : KeyBase
        {
            [JsonProperty(PropertyName = "card_no")]
            public string CardNo { get; set; }
            [JsonProperty(PropertyName = "user_name")]
            public string UserName { get; set; }
            [JsonProperty(PropertyName = "phone_number")]
            public string PhoneNumber { get; set; }
            [JsonProperty(PropertyName = "user_email")]
            public string UserEmail { get; set; }
        }

        /// <summary>
        /// A mobile key. Expired is nullable: it stays null when expired_at is missing or null in
        /// the JSON.
        /// </summary>
        public class MobileKey : KeyBase
        {
            [JsonProperty(PropertyName = "exchangekey")]
            public string Exchangekey { get; set; }
            [JsonProperty(PropertyName = "user_name")]
            public string Name { get; set; }
            [JsonProperty(PropertyName = "phone_number")]
            public string Phone { get; set; }
            [JsonProperty(PropertyName = "user_email")]
            public string Email { get; set; }
            [JsonProperty(PropertyName = "expired_at")]
            public DateTime? Expired { get; set; }
        }

        /// <summary>
        /// A PIN code key. It has its own id, which KeyBase does not have.
        /// </summary>
        public class PincodeKey : KeyBase
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }
            [JsonProperty(PropertyName = "pincode")]
            public string Pincode { get; set; }
            [JsonProperty(PropertyName = "user_name")]
            public string UserName { get; set; }
            [JsonProperty(PropertyName = "phone_number")]
            public string Phone { get; set; }
            [JsonProperty(PropertyName = "user_email")]
            public string UserEmail { get; set; }
        }
    }

    /// <summary>
    /// The room a booking refers to, given by id and name.
    /// </summary>
    public class RoomInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public class BuildingInfo
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The booking's guest. Phone reads phone_number, the same field name the key classes map.
    /// </summary>
    public class User
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }
        [JsonProperty(PropertyName = "phone_number")]
        public string Phone { get; set; }
    }
}
