/*
 * JSON body that asks for a mobile key for one room, given only its room id.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestMobileKey
    {
        [JsonProperty(PropertyName = "room_id")]
        private string RoomId { get; set; }

        public RequestMobileKey(string roomId)
        {
            RoomId = roomId;
        }
    }
}
