/*
 * Maps one staff card log entry to JSON. It holds the card and action, the acting and target
 * staff, and the validity dates with their daily time windows. It also holds the common room,
 * building, weekday, floor and room group lists. The nested Staff type writes each person as an id
 * and a name, and HotelId stays off the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestStaffCardLog
    {
        [JsonProperty(PropertyName = "card_no")]
        public string CardNo { get; set; }

        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }

        [JsonProperty(PropertyName = "hotel_password")]
        public string HotelPassword { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreateTime { get; set; }

        [JsonProperty(PropertyName = "staff")]
        public Staff staff { get; set; }

        [JsonProperty(PropertyName = "target_staff")]
        public Staff TargetStaff { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "fromdatetime")]
        public DateTime FromDate { get; set; }

        /// <summary>
        /// The time windows default to four-digit hour-minute strings, morning 0000 to 2359 and
        /// afternoon 0000 to 0000. Unlike the master card log, they have public setters and can be
        /// overwritten.
        /// </summary>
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

        [JsonProperty(PropertyName = "commonroom_bits")]
        public List<int> CommonRooms { get; set; }

        [JsonProperty(PropertyName = "building_bits")]
        public List<int> Buildings { get; set; }

        /// <summary>
        /// Defaults to all seven day indexes, 0 to 6. Each instance gets its own list, so changing
        /// one log's days does not touch another's.
        /// </summary>
        [JsonProperty(PropertyName = "weekday_bits")]
        public List<int> WeekDays { get; set; } = new List<int>{ 0, 1, 2, 3, 4, 5, 6 };

        [JsonProperty(PropertyName = "seq_num")]
        public int Seq { get; set; }

        [JsonProperty(PropertyName = "building_index")]
        public int BuildingIndex { get; set; }

        /// <summary>
        /// These three lists are private and are not assigned in this class. Their JsonProperty
        /// attributes still let Newtonsoft read and write them.
        /// </summary>
        [JsonProperty(PropertyName = "floors")]
        private List<string> Floors { get; set; }

        [JsonProperty(PropertyName = "roomgroups")]
        private List<string> roomgroups { get; set; }

        [JsonProperty(PropertyName = "roomgroup_b")]
        private List<string> roomgroup_b { get; set; }

        [JsonIgnore]
        public string HotelId { get; set; }
        
        public class Staff
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "name")]
            public string Name { get; set; }
        }
    }
}
