/*
 * Holds one card log entry read from JSON, with snake_case keys mapped onto the properties and an
 * optional nested room. Equals compares two entries field by field and passes the room part to the
 * nested Room type's own Equals, so two entries deserialized separately with the same content
 * count as equal.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class CardLog : IEquatable<CardLog>
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "card_no")]
        public string CardId { get; set; }
        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "seq_num")]
        public int CardIndex { get; set; }
        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreateTime { get; set; }
        [JsonProperty(PropertyName = "fromdatetime")]
        public DateTime? FromDate { get; set; }
        [JsonProperty(PropertyName = "untildatetime")]
        public DateTime? ToDate { get; set; }
        [JsonProperty(PropertyName = "guest_name")]
        public String Guest { get; set; }
        /// <summary>
        /// May be absent from the JSON and stay null; Equals chooses which fields to compare by
        /// whether this is null on one or both sides.
        /// </summary>
        [JsonProperty(PropertyName = "room")]
        public Room _room { get; set; }
        [JsonProperty(PropertyName = "checkin_at")]
        public DateTime? CheckIn { get; set; }
        [JsonProperty(PropertyName = "checkout_at")]
        public DateTime? CheckOut { get; set; }

        /// <summary>
        /// Null or a different runtime type gives false, and the same reference gives true. When
        /// this entry has a room, Id through Guest must match and the rooms must be equal, with
        /// CheckIn and CheckOut ignored. When both rooms are null, the same fields plus CheckIn and
        /// CheckOut must match. ToDate takes part in neither case.
        /// </summary>
        public bool Equals(CardLog other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // If only one side has a room, Room.Equals(null) fails here or the else-if fails
            // below, so the result is false.
            if (this.Id == other.Id
                && this.CardId == other.CardId
                && this.Action == other.Action
                && this.Type == other.Type
                && this.CardIndex == other.CardIndex
                && this.CreateTime == other.CreateTime
                && this.FromDate == other.FromDate
                && this.Guest == other.Guest
                && this._room != null
                && this._room.Equals(other._room)
                )
            {
                return true;
            } else if(this._room==null && other._room == null)
            {
                if (this.Id == other.Id
                    && this.CardId == other.CardId
                    && this.Action == other.Action
                    && this.Type == other.Type
                    && this.CardIndex == other.CardIndex
                    && this.CreateTime == other.CreateTime
                    && this.FromDate == other.FromDate
                    && this.Guest == other.Guest
                    && this.CheckIn ==other.CheckIn
                    && this.CheckOut == other.CheckOut
                    )
                {
                    return true;
                }
            }


            return false;
        }
        /// <summary>
        /// Two rooms are equal when both Id and Name match by string ==, so two null Ids also count
        /// as a match.
        /// </summary>
        public class Room: IEquatable<Room>
        {
            [JsonProperty(PropertyName = "id")]
            public String Id { get; set; }
            [JsonProperty(PropertyName = "name")]
            public String Name { get; set; }

            public bool Equals(Room other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                if (GetType() != other.GetType())
                {
                    return false;
                }

                if (this.Id == other.Id
                    && this.Name == other.Name
                    )
                {
                    return true;
                }


                return false;
            }
        }
    }
}
