/*
 * Builds a staff card request covering ranges of rooms in one building. The constructor fixes
 * staff, hotel, building and the new flag and starts RoomRanges empty. Callers then add RoomRange
 * entries, each a start and end room id, to the public list. The time windows and weekdays default
 * as in the other staff card requests, and HotelId stays off the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestStaffGroupBCard
    {
        [JsonIgnore]
        public string HotelId { get; set; }

        [JsonProperty(PropertyName = "staff_id")]
        public string StaffId { get; set; }

        [JsonProperty(PropertyName = "building_id")]
        public string BuildingId { get; set; }

        /// <summary>
        /// Because the setter is public, assigning a value replaces the empty list the constructor
        /// made.
        /// </summary>
        [JsonProperty(PropertyName = "roomranges")]
        public List<RoomRange> RoomRanges { get; set; }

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


        public RequestStaffGroupBCard(string staffId, string hotelId, string buildingId, bool isNew)
        {
            StaffId = staffId;
            HotelId = hotelId;
            BuildingId = buildingId;
            New = isNew;
            RoomRanges = new List<RoomRange>();
        }

        /// <summary>
        /// Nothing checks that the start and end ids are in order or that ranges do not overlap, so
        /// the ids are passed through as given.
        /// </summary>
        public class RoomRange
        {
            [JsonProperty(PropertyName = "start")]
            public string FromId { get; set; }

            [JsonProperty(PropertyName = "end")]
            public string ToId { get; set; }

            public RoomRange(string from, string to)
            {
                FromId = from;
                ToId = to;
            }
        }
    }
}
