/*
 * Base for card responses that turns hex strings from the JSON into numbers and gives subclasses a
 * parser for four-digit times.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public abstract class ResponseCardBase
    {
        /// <summary>
        /// Parses an "HHmm" string such as "0930" into 09:30 on the current date with the local
        /// offset. Any other format throws FormatException.
        /// </summary>
        protected static DateTimeOffset ParseTime(string value)
        {
            return new DateTimeOffset(System.DateTime.ParseExact(value, "HHmm", null));
        }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "hotel_password")]
        private string hotelId { get; set; }
        [JsonProperty(PropertyName = "card_no")]
        public string cardNo { get; set; }

        /// <summary>
        /// Reads the hotel_password string as hex, so "1A" gives 26. More than eight hex digits
        /// overflows.
        /// </summary>
        public uint HotelId => Convert.ToUInt32(hotelId, 16); // base 16

        public uint CardNo => Convert.ToUInt32(cardNo, 16); // base 16
    }
}
