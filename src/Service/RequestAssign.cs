/*
 * Holds common-room, common-room-bit and room id lists for an assignment request body; the
 * constructor keeps the caller's list references, not copies.
 */
using SydeLix.MultiFamily.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using static SydeLix.MultiFamily.Extensions;


namespace SydeLix.MultiFamily.Service
{
    public class RequestAssign
    {
        public RequestAssign(List<string> commonDoors,List<string> rooms, List<string> commonRoomBits = null)
        {
            CommonRoomBits = commonRoomBits;
            CommonRooms = commonDoors;
            Rooms = rooms;
        }
        [JsonProperty(PropertyName = "commonroom_bits")]
        public List<string> CommonRoomBits { get; set; }
        [JsonProperty(PropertyName = "commonroom_ids")]
        public List<string> CommonRooms { get; set; }
        /// <summary>
        /// Has no JsonProperty, so it is written under its member name unless serializer settings
        /// rename members.
        /// </summary>
        public List<string> Rooms { get; set; }
    }
}
