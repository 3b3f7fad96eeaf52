/*
 * Holds a request body for prohibiting tenant cards in a building. HotelId stays with the caller
 * but is left out of the JSON, while the building, the optional start and end times, the action
 * and the card numbers are serialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SydeLix.MultiFamily.Service
{
    internal class RequestTenantProhibit
    {
        [JsonIgnore]
        internal string HotelId;

        [JsonProperty(PropertyName = "building_id")]
        internal string BuildingId;

        [JsonProperty(PropertyName = "start_at")]
        internal DateTime? Start { get; set; }

        [JsonProperty(PropertyName = "end_at")]
        internal DateTime? End { get; set; }

        [JsonProperty(PropertyName = "action")]
        internal uint Action { get; }

        [JsonProperty(PropertyName = "prohibit_card_nos")]
        internal List<string> TenantCardNumbers { get; }

        public RequestTenantProhibit(string hotelId)
        {
            HotelId = hotelId;
            // The card list starts empty so callers can add numbers to it. Action has only a
            // getter, so it always serializes as 0.
            TenantCardNumbers = new List<string>();
            Action = 0;
        }
    }
}
