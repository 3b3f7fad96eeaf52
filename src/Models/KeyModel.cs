/*
 * Describes staff key grants as returned by a JSON API and turns them into display text.
 * StaffKeyModel carries who granted a key to whom, its type string, and its scope as lists of
 * buildings, floors, rooms and common rooms. It also holds card fields such as bit lists and
 * indexes. KeyType maps the type string to a localized label followed by the scope names.
 * StaffInfo describes the grantor and grantee and derives role text, FloorInfo carries a floor
 * index with its bit list, and PowerControl is a plain record whose timestamps stay as strings.
 */
using System.Linq;

namespace SydeLix.MultiFamily.Models
{
    /// <summary>
    /// Filled only by deserialization, since every property has a private setter; created_at and
    /// updated_at are kept as raw strings.
    /// </summary>
    public class PowerControl
	{
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "name")]
		public string Name { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "hotel_id")]
        public string hotelId { get; private set; }
        
		[Newtonsoft.Json.JsonProperty(PropertyName = "created_at")]
        public string create { get; private set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "updated_at")]
        public string update { get; private set; }
	}

    public class StaffKeyModel
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "hotel_id")]
        public string HotelId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "grantor")]
        public StaffInfo Grantor { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "grantee")]
        public StaffInfo Grantee { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "building")]
        public Models.SimpleInfoModel Building { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "buildings")]
        public System.Collections.Generic.List<Models.SimpleInfoModel> Buildings { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "floors")]
        public System.Collections.Generic.List<Models.SimpleInfoModel> Floors { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "rooms")]
        public System.Collections.Generic.List<Models.SimpleInfoModel> Rooms { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "commonrooms")]
        public System.Collections.Generic.List<Models.SimpleInfoModel> CommonRooms { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "seq_num")]
        public int SeqNum { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "fromdatetime")]
        public System.DateTime StartAt { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "untildatetime")]
        public System.DateTime EndAt { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "created_at")]
        public System.DateTime CreatedAt { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "updated_at")]
        public System.DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Parses a four-digit 24-hour time with the current culture. The format has no date part,
        /// so the date is today's, and the resulting unspecified-kind DateTime gets the local UTC
        /// offset. For example, "2359" gives 23:59 today.
        /// </summary>
        static System.DateTimeOffset ParseTime(string value)
            => new System.DateTimeOffset(System.DateTime.ParseExact(value, "HHmm", null));

        /// <summary>
        /// None of these four times come from JSON. Each new instance starts with 00:00 to 23:59
        /// for the Am pair and 00:00 to 00:00 for the Pm pair, with the date taken at construction.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.DateTimeOffset FromTimeAm { get; private set; } = ParseTime("0000");

        [Newtonsoft.Json.JsonIgnore]
        public System.DateTimeOffset ToTimeAm { get; private set; } = ParseTime("2359");

        [Newtonsoft.Json.JsonIgnore]
        public System.DateTimeOffset FromTimePm { get; private set; } = ParseTime("0000");

        [Newtonsoft.Json.JsonIgnore]
        public System.DateTimeOffset ToTimePm { get; private set; } = ParseTime("0000");

        [Newtonsoft.Json.JsonProperty(PropertyName = "hotel_password")]
        public string HotelPassword { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "card_no")]
        public string CardNumber { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "carduser_id")]
        public string UserId { get; private set; }

        /// <summary>
        /// Card-level fields from here on arrive with the key. Only Start and End can be set
        /// outside the deserializer.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "building_index")]
        public byte BuidlingIndex { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "building_bits")]
        public System.Collections.Generic.List<int> BuidlingBits { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "start_at")]
        public System.DateTime Start { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "end_at")]
        public System.DateTime End { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "floor_bits")]
        public System.Collections.Generic.List<int> FloorBits { get; private set; }

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public string StartEndText
            => $"{Start.ToLocalTime():g} ~ {End.ToLocalTime():g}";

        [Newtonsoft.Json.JsonIgnoreAttribute]
        public string UpdatedAtString => UpdatedAt.ToLocalTime().ToString("g");

        /// <summary>
        /// Returns the Id of the first room, but only for a "mobilekey" grant. Any other type, or a
        /// null or empty Rooms list, gives null.
        /// </summary>
        public string FindRoomIdForMobileKey()
        {
            if (Type == "mobilekey")
            {
                return Rooms?.FirstOrDefault()?.Id;
            }

            return default;
        }
        /// <summary>
        /// Not part of the JSON; callers assign it. KeyType places it before the room names for
        /// mobile keys that have no common rooms.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BuildingName { get; set; }

        /// <summary>
        /// Update time as ticks, for numeric sorting.
        /// </summary>
        public long SortUpdateAt => UpdatedAt.Ticks;
        public string KeyType
        {
            get
            {
                // The raw type string selects a localized label. A null or unknown type reaches
                // default and yields an empty string, and paired cases accept two spellings of the
                // same type.
                switch (Type)
                {
                    case "cardkey_master":
                        return Properties.Resources.CardTypeStaff;
                    case "cardkey_opening":
                        return Properties.Resources.CardTypeOpen;
                    case "cardkey_building":
                        // A null scope list becomes an empty sequence, so it shows as "[]" instead
                        // of throwing. Buildings named A and B give the building label followed by
                        // " [A/B] ".
                        var bld = string.Join("/", Buildings?.Select(o => o.Name) ?? Enumerable.Empty<string>());
                        return Properties.Resources.CardTypeBuilding + $" [{bld}] ";
                    case "cardkey_floor":
                        var floor = string.Join("/", Floors?.Select(o => o.Name) ?? Enumerable.Empty<string>());
                        // Floor keys show the single building, then the joined floor names, e.g. "
                        // [Main][1F/2F] "; a null Building leaves the first brackets empty.
                        return Properties.Resources.CardTypeFloor + $" [{Building?.Name}][{floor}] ";
                    case "cardkey_cleandone":
                        return Properties.Resources.CardTypeCleanDone;
                    case "cardkey_pincode_dele":
                    case "cardkey_pincode_delete":
                        return Properties.Resources.CardTypeDeletePinCode;
                    case "cardkey_pincode_lock":
                    case "cardkey_pincode_lock_clear":
                        return Properties.Resources.CardTypePinCodeLockClear;
                    case "cardkey_ble":
                        return Properties.Resources.CardTypeBleSetup;
                    case "cardkey_init":
                        return Properties.Resources.CardTypeInitialize;
                    case "mobilekey":
                        var rooms = string.Join("/", Rooms?.Select(o => o.Name) ?? Enumerable.Empty<string>());
                        var cr = string.Join("/", CommonRooms?.Select(o => o.Name) ?? Enumerable.Empty<string>());
                        // Mobile keys choose their text in this order. If common rooms are
                        // present, the result is "[rooms][common rooms]". Otherwise a non-null
                        // BuildingName gives "[building][rooms]", and failing both the result is
                        // only "[rooms]". Common room names that join to whitespace count as none.
                        if (!string.IsNullOrWhiteSpace(cr))
                        {
                            return Properties.Resources.MobileKey + $" [{rooms}][{cr}] ";
                        }
                        if (BuildingName != null)
                        {
                            return Properties.Resources.MobileKey + $" [{BuildingName}][{rooms}] ";
                        }
                        return Properties.Resources.MobileKey + $" [{rooms}] ";
                    default:
                        return string.Empty;
                }
            }
        }
    }

    public class StaffInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "role")]
        public string Role { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string ToolTipText
            => $"{Name} [{RoleDisplayText}]";

        [Newtonsoft.Json.JsonIgnore]
        public Enums.RoleType RoleType => Role.GetEnum<Enums.RoleType>();

        [Newtonsoft.Json.JsonIgnore]
        public string RoleDisplayText
             => RoleType.ToDisplay();
    }

    public class FloorInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "floor_index")]
        public byte Index { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "corridor_bots")]
        public System.Collections.Generic.List<int> CorridorBits { get; private set; }

        public FloorInfo()
        {
            // Starts as an empty list, so reading CorridorBits does not meet null when nothing
            // else assigns it.
            CorridorBits = new System.Collections.Generic.List<int>();
        }
    }
}
