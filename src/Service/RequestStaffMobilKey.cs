/*
 * Builds the JSON body for a staff mobile-key request. The constructor fixes every value, and
 * Newtonsoft still writes the internal read-only properties under their snake_case names because
 * each one carries JsonProperty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SydeLix.MultiFamily.Service
{
    public class RequestStaffMobilKey
    {
        [JsonProperty(PropertyName = "permission_id")]
        internal string PermissionId { get; }

        [JsonProperty(PropertyName = "start_at")]
        internal string Start { get; }

        [JsonProperty(PropertyName = "end_at")]
        internal string End { get; }

        [JsonProperty(PropertyName = "is_new")]
        internal bool IsNew { get; }

        [JsonProperty(PropertyName = "room_ids")]
        internal List<string> Rooms { get; }

        [JsonProperty(PropertyName = "commonroom_ids")]
        internal List<string> CommonRooms { get; }

        /// <summary>
        /// v1 becomes start_at and v2 becomes end_at, passed through as strings unchanged. Both
        /// room lists are kept by reference, so later changes to them show up in the JSON.
        /// </summary>
        public RequestStaffMobilKey(string permissionId, string v1, string v2, bool isNew, List<string> rooms, List<string> commonRooms)
        {
            PermissionId = permissionId;
            Start = v1;
            End = v2;
            IsNew = isNew;
            Rooms = rooms;
            CommonRooms = commonRooms;
        }
    }
}
