/*
 * Builds a staff floor card request. The constructor fixes staff, hotel, building and the new flag
 * and starts an empty floor list, and AddFloor then appends one floor id at a time. Floors is
 * private, so AddFloor is the only public way to fill it, and each entry is serialized as an
 * object holding an id, in the order added. The time windows and weekdays carry the same defaults
 * as the other staff card requests.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestStaffFloorCard
    {
        [JsonIgnore]
        public string HotelId { get; set; }

        [JsonProperty(PropertyName = "staff_id")]
        public string StaffId { get; set; }

        [JsonProperty(PropertyName = "building_id")]
        public string BuildingId { get; set; }

        [JsonProperty(PropertyName = "is_new")]
        public bool New { get; set; }

        [JsonProperty(PropertyName = "power_control_ids")]
        public List<string> PowerControlBits { get; set; }

        [JsonProperty(PropertyName = "fromdatetime")]
        public DateTime FromDate { get; set; }

        [JsonProperty(PropertyName = "fromtime_am")]
        public string FromTimeAm { get; set; } = "0000";

        [JsonProperty(PropertyName = "untildatetime")]
        public DateTime ToDate { get; set; }

        [JsonProperty(PropertyName = "untiltime_am")]
        public string ToTimeAm { get; set; } = "2359";

        [JsonProperty(PropertyName = "fromtime_pm")]
        public string FromTimePm { get; set; } = "0000";

        [JsonProperty(PropertyName = "untiltime_pm")]
        public string ToTimePm { get; set; } = "0000";

        [JsonProperty(PropertyName = "weekday_bits")]
        public List<int> WeekDays { get; set; } = new List<int>{ 0, 1, 2, 3, 4, 5, 6 };

        [JsonProperty(PropertyName = "floors")]
        private List<Floor> Floors { get; set; } 

        public RequestStaffFloorCard(string staffId, string hotelId, string buildingId, bool isNew)
        {
            StaffId = staffId;
            HotelId = hotelId;
            BuildingId = buildingId;
            New = isNew;
            Floors = new List<Floor>();
        }

        /// <summary>
        /// There is no duplicate check, so adding the same id twice sends it twice.
        /// </summary>
        public void AddFloor(string id)
        {
            Floors.Add(new Floor(id));
        }

        /// <summary>
        /// Internal, so code outside the assembly cannot build floors itself and must go through
        /// AddFloor.
        /// </summary>
        internal class Floor
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            public Floor(string id)
            {
                Id = id;
            }
        }
    }
}
