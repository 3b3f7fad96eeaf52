/*
 * Maps a guest card response from JSON, keeping list-shaped fields as received and computing byte
 * encodings each time they are read. Bit-position lists become bitmasks by summing powers of two,
 * and the building index string is parsed into a byte.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace SydeLix.MultiFamily.Service
{
    public class ResponseGuestCard:ResponseCardBase
    {
        [JsonProperty(PropertyName = "building_index")]
        public string BuildingIndex { get; set; }
        [JsonProperty(PropertyName = "power_control_bits")]
        public List<int> powerControlBits { get; set; }
        [JsonProperty(PropertyName = "rooms")]
        public List<Room> Rooms { get; set; }
        [JsonProperty(PropertyName = "commonroom_bits")]
        public List<Byte> CommonroomBits { get; set; }
        [JsonProperty(PropertyName = "checkin_at")]
        public DateTime CheckIn { get; set; }
        [JsonProperty(PropertyName = "checkout_at")]
        public DateTime CheckOut { get; set; }
        [JsonProperty(PropertyName = "user_name")]
        public string UserName { get; set; }
        [JsonProperty(PropertyName = "phone_number")]
        public string Phone { get; set; }
        [JsonProperty(PropertyName = "card_id")]
        public string CardId { get; set; }
        /// <summary>
        /// Every listed position adds 2^position, so [0, 2] gives 1 + 4 = 5. An empty list gives 0,
        /// and a null list throws at the foreach. A repeated position is added twice, so [1, 1]
        /// gives 4 rather than 2.
        /// </summary>
        [JsonIgnore]
        public Byte PowerControlBits
        {
            get
            {
                Byte value = 0;
                foreach (int bit in powerControlBits)
                {
                    value += (Byte)Math.Pow(2, bit);
                }

                return value;
            }

        }
        /// <summary>
        /// Parses the decimal string, so "12" gives 12. A null string gives 0, non-numeric text
        /// throws FormatException, and values over 255 throw OverflowException.
        /// </summary>
        public Byte BuildingId {
            get {
                return Convert.ToByte(BuildingIndex);
            }
        }

        public class Room
        {
            [JsonProperty(PropertyName = "building_index")]
            public string BuildingIndex { get; set; }
            [JsonProperty(PropertyName = "floor_index")]
            public string FloorIndex { get; set; }
            [JsonProperty(PropertyName = "corridor_bits")]
            public List<int> CorridorBits { get; set; }
            [JsonProperty(PropertyName = "room_index")]
            public string RoomIndex { get; set; }
            [JsonProperty(PropertyName = "subroom_bits")]
            public List<int> subRoomBits { get; set; }
            [JsonProperty(PropertyName = "guest_seq_num")]
            public int GuestSeq { get; set; }
            /// <summary>
            /// Uses the same power-of-two sum over subRoomBits, so [1, 3] gives 2 + 8 = 10.
            /// </summary>
            [JsonIgnore]
            public Byte SubRoomBits
            {
                get
                {
                    Byte value = 0;
                    foreach (int bit in subRoomBits)
                    {
                        value += (Byte)Math.Pow(2, bit);
                    }

                    return value;
                }

            }
        }
    }
}
