/*
 * Maps a room's reservations from JSON: the room_id key fills HouseId, and each entry under keys
 * becomes one HouseReservation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseReservation
    {
        [JsonProperty(PropertyName = "room_id")]
        public string HouseId { get; set; }
        [JsonProperty(PropertyName = "keys")]
        public List<HouseReservation> Reservations { get; set; }
    }
}
