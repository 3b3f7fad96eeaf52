/*
 * JSON body to set up a BLE card for one staff member. HotelId is kept off the JSON.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestSetupBleCard
    {
        [JsonIgnore]
        public string HotelId { get; set; }

        [JsonProperty(PropertyName = "staff_id")]
        public string StaffId { get; set; }

        [JsonProperty(PropertyName = "is_new")]
        public bool New { get; set; }

        /// <summary>
        /// The constructor does not set this, so it is sent as 0 unless assigned.
        /// </summary>
        [JsonProperty(PropertyName = "delay_ms")]
        public int Delay { get; set; }
        
        public RequestSetupBleCard(string hotelId, string staffId, bool isNew)
        {
            HotelId = hotelId;
            StaffId = staffId;
            New = isNew;
        }
    }
}
