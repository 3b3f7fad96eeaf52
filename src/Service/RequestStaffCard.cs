/*
 * Builds a staff card permission body through chained constructors. The string-date constructors
 * store start and end as given. The DateTime? constructors go through a private constructor that
 * formats dates with Toiso8601 and fills default time windows, every weekday and empty common-room
 * and power-control lists. They then add either a building list or one building with its floors.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using static SydeLix.MultiFamily.Extensions;

namespace SydeLix.MultiFamily.Service
{
    public class RequestStaffCard
    {
        #region constructor

        /// <summary>
        /// Stores start and end exactly as passed, with no formatting; the time windows, weekdays,
        /// lists, buildings and floors stay null.
        /// </summary>
        public RequestStaffCard(string permissionId, string start, string end)
        {
            PermissionId = permissionId;
            Start = start;
            End = end;
        }

        /// <summary>
        /// Adds IsNew on top of the three-argument constructor, so the same members stay null.
        /// </summary>
        public RequestStaffCard(string permissionId, string start, string end, bool isNew) : this(permissionId, start , end)
        {
            IsNew = isNew;
        }

        /// <summary>
        /// Copies buildings into a new list so later edits to the caller's list do not show here; a
        /// null list makes AddRange throw ArgumentNullException.
        /// </summary>
        public RequestStaffCard(string permissionId, DateTime? start, DateTime? end, bool isNew, List<string> buildings) : this(permissionId, start, end, isNew)
        {
            Buildings = new List<String>();
            Buildings.AddRange(buildings);
        }


        /// <summary>
        /// Copies floors one by one into a new list; a null list throws when the loop starts, and
        /// Buildings stays null.
        /// </summary>
        public RequestStaffCard(string permissionId, DateTime? start, DateTime? end, bool isNew, string building, List<string> floors) : this(permissionId,start,end,isNew)
        {
            Building = building;
            Floors = new List<string>();
            foreach(var f in floors)
            {
                Floors.Add(f);
            }
        }

        /// <summary>
        /// Private, so outside callers who pass literal nulls for both dates get the public string
        /// overload instead.
        /// </summary>
        private RequestStaffCard(string permissionId, DateTime? start, DateTime? end, bool isNew)
        {
            PermissionId = permissionId;
            Start = start.HasValue ? start.Value.Toiso8601() : null;
            End = end.HasValue ? end.Value.Toiso8601() : null;
            IsNew = isNew;
            // Default windows: 0000 to 1259 for the am pair and 1300 to 2359 for the pm pair.
            StartAm = "0000";
            EndAm = "1259";
            StartPm = "1300";
            EndPm = "2359";
            // Holds all seven values, 0 through 6.
            WeekDays = new List<int>() { 0, 1, 2, 3, 4, 5, 6};
            CommonRooms = new List<string>();
            PowerControls = new List<string>();
        }

        #endregion

        [JsonProperty(PropertyName = "permission_id")]
        public string PermissionId { get; private set; }

        [JsonProperty(PropertyName = "start_at")]
        public string Start { get; private set; }

        [JsonProperty(PropertyName = "end_at")]
        public string End { get; private set; }

        [JsonProperty(PropertyName = "is_new")]
        public bool IsNew { get; private set; }

        //for hotel
        [JsonProperty(PropertyName = "building_id")]
        public string Building { get; private set; }
        [JsonProperty(PropertyName = "building_ids")]
        public List<string> Buildings { get; private set; }

        [JsonProperty(PropertyName = "fromtime_am")]
        public string StartAm { get; private set; }
        [JsonProperty(PropertyName = "untiltime_am")]
        public string EndAm { get; private set; }
        [JsonProperty(PropertyName = "fromtime_pm")]
        public string StartPm { get; private set; }
        [JsonProperty(PropertyName = "untiltime_pm")]
        public string EndPm { get; private set; }

        [JsonProperty(PropertyName = "weekday_bits")]
        public List<int> WeekDays { get; private set; }

        [JsonProperty(PropertyName = "commonroom_ids")]
        public List<string> CommonRooms { get; private set; }

        [JsonProperty(PropertyName = "power_control_ids")]
        public List<string> PowerControls { get; private set; }


        [JsonProperty(PropertyName = "floor_ids")]
        public List<string> Floors { get; private set; }

        /// <summary>
        /// Nested shape pairing an id with corridor ids, with the list starting empty; Floors
        /// itself holds plain id strings.
        /// </summary>
        public class Floor
        {
            [JsonProperty(PropertyName = "id")]
            public string Id { get; internal set; }

            [JsonProperty(PropertyName = "corridor_ids")]
            public List<string> CorridorIds { get; private set; }
            public Floor(string id)
            {
                Id = id;
                CorridorIds = new List<string>();
            }
        }


    }
}
