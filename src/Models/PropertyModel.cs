/*
 * Holds one property's settings as read from JSON and exposes them to bound views. Json.NET fills
 * the mapped properties, including those with private setters, because they carry JsonProperty.
 * The JsonIgnore members hold UI state or values derived on each read. Setters that go through Set
 * raise change notifications, and plain auto-properties do not. FindRoom searches the building
 * tree in Buildings, and Buildings2 copies that tree with a leading all-buildings entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Properties;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    public class PropertyModel : ObservableObject
    {
        private string _Role;
        private string _Name;
        private string _address;
        private string _Country;
        private string _Timezone;
        private List<CommonDoorModel> _CommonRooms;
        private string _HotelLogo;
        private ObservableCollection<BuildingModel> _buildings;

        /// <summary>
        /// A public field kept out of JSON; replacing it raises no change notification.
        /// </summary>
        [JsonIgnore] public List<DoorLockModel> Doors;

        public PropertyModel()
        {
            // Same default as the initializer; it stays unless the JSON supplies
            // pincode_day_type_offset.
            PincodeDayTypeOffset = "0000";
        }

        [JsonProperty(PropertyName = "id")]
        public string HotelId { get; set; }
        [JsonProperty(PropertyName = "role")]
        public string Role
        {
            get => _Role; set
            {
                Set(ref _Role, value);
                // IsMasterAuth is computed from Role, so bound views are told to re-read it
                // whenever Role changes.
                RaisePropertyChanged(nameof(IsMasterAuth));
            }
        }
        [JsonProperty(PropertyName = "name")]
        public string Name { get => _Name; set => Set(ref _Name, value); }
        [JsonProperty(PropertyName = "address")]
        public string Address { get => _address; set => Set(ref _address, value); }
        [JsonProperty(PropertyName = "country_code")]
        public string Country { get => _Country; set => Set(ref _Country, value); }
        [JsonProperty(PropertyName = "timezone")]
        public string Timezone { get => _Timezone; set => Set(ref _Timezone, value); }
        [JsonProperty(PropertyName = "commonrooms")]
        public List<CommonDoorModel> CommonRooms { get => _CommonRooms; set => Set(ref _CommonRooms, value); }
        [JsonProperty(PropertyName = "booking_logo")]
        public string BookingLogo { get; private set; }
        [JsonProperty(PropertyName = "staff_logo")]
        public string StaffLogo { get; private set; }
        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreatedDateTime { get; set; }
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdatedDateTime { get; set; }
        [JsonProperty(PropertyName = "powercontrol")]
        public List<PowerControl> PowerControls { get; private set; }
        [JsonProperty(PropertyName = "checkin_hour")]
        public int CheckInHour { get; set; }
        [JsonProperty(PropertyName = "checkin_minute")]
        public int CheckInMinute { get; set; }
        [JsonProperty(PropertyName = "checkout_hour")]
        public int CheckOutHour { get; set; }
        [JsonProperty(PropertyName = "checkout_minute")]
        public int CheckOutMinute { get; set; }
        [JsonProperty(PropertyName = "pincode_version")]
        public string PincodeVersion { get; private set; }
        [JsonProperty(PropertyName = "pincode_length")]
        public int PincodeLength { get; private set; }
        [JsonProperty(PropertyName = "pincode_auth_timeout_min")]
        public int PushPinCodeExpiration { get; private set; }
        [JsonProperty(PropertyName = "dl_auto_mode")]
        public string DLAutoMode { get; private set; }
        [JsonProperty(PropertyName = "is_pincode_issuable")]
        public string IsPincodeIssuable { get; private set; }
        [JsonProperty(PropertyName = "is_duplicatable_booking")]
        public string IsDuplicatableBooking { get; private set; }
        [JsonProperty(PropertyName = "latch_warning")]
        public string LatchWarning { get; private set; }
        [JsonProperty(PropertyName = "pincode_day_type_offset")]
        public string PincodeDayTypeOffset { get; private set; } = "0000";
        [JsonProperty(PropertyName = "building_counts")]
        public string BuildingCount { get; set; }
        [JsonProperty(PropertyName = "room_counts")]
        public string RoomCount { get; set; }
        [JsonProperty(PropertyName = "use_slimkey")]
        public bool UseSlimKey { get; set; }
        [JsonProperty(PropertyName = "use_tenants_prohibit")]
        public bool UseTenantProhibit { get; set; }
        [JsonProperty(PropertyName = "allow_infinity_pincode")]
        public bool AllowInfinityPincode { get; set; }

        /// <summary>
        /// This has no attribute, so Json.NET reads and writes it under its own name, CardIndex.
        /// </summary>
        public int CardIndex { get; set; }
        [JsonIgnore]
        public string HotelLogo
        {
            get
            {
                // A blank logo is replaced by the default image and cached in the field directly,
                // without a change notification.
                if (string.IsNullOrWhiteSpace(_HotelLogo))
                    _HotelLogo = Util.GetDefaultHotelImage();
                return _HotelLogo;
            }
            set => Set(ref _HotelLogo, value);
        }
        [JsonIgnore]
        public bool IsMasterAuth => Role?.GetEnum<RoleType>(true) == RoleType.MASTER;

        [JsonIgnore]
        public ObservableCollection<BuildingModel> Buildings
        {
            // The collection is created on first read, so callers never get null even if it was
            // never set.
            get => _buildings = _buildings ?? new ObservableCollection<BuildingModel>();
            set => Set(ref _buildings, value);
        }

        [JsonIgnore]
        public ObservableCollection<BuildingModel> Buildings2
        {
            get
            {
                // A new collection is built on every read, so items added to the result do not
                // reach Buildings. The entry with Id 0 leads the list as the choice that covers
                // all buildings.
                var allBuilding = new BuildingModel
                {
                    Name = Resources.AllBuildings,
                    Id = "0"
                };
                var buildings = new ObservableCollection<BuildingModel>
                {
                    allBuilding
                };

                foreach (var building in Buildings)
                    buildings.Add(building);

                return buildings;
            }
        }
        [JsonIgnore]
        public string BuildingStatus
        {
            get
            {
                // BuildingCount is a string from JSON and is inserted as is; a null count formats
                // as empty text.
                return string.Format(Resources.BuildingStatus, BuildingCount);
            }
        }

        [JsonIgnore]
        public bool IsDummy { get => _isDummy; set => Set(ref _isDummy, value); }
        private bool _isDummy;

        [JsonIgnore]
        public int VisualIndex { get => _VisualIndex; set => Set(ref _VisualIndex, value); }
        private int _VisualIndex;

        /// <summary>
        /// Walks buildings, then floors, then rooms, and returns the first room whose id matches
        /// ignoring case, or null when none does.
        /// </summary>
        public RoomModel FindRoom(string roomId) => Buildings.SelectMany(b => b.Floors).SelectMany(f => f.Rooms).FirstOrDefault(r => r.Id.Equals(roomId, StringComparison.OrdinalIgnoreCase));

        [JsonIgnore]
        public string CheckInTime
        {
            get
            {
                // D2 pads each part to two digits; for example, hour 9 and minute 5 give 09:05.
                return $"{CheckInHour:D2}:{CheckInMinute:D2}";
            }
        }

        [JsonIgnore]
        public string CheckOutTime
        {
            get
            {
                return $"{CheckOutHour:D2}:{CheckOutMinute:D2}";
            }
        }

        [JsonIgnore]
        public bool IsPrileTec
        {
            get
            {
                // True only when HotelId exactly equals one of these two ids; a null HotelId
                // matches neither.
                var ids = new string[] { "7070453161429e6e15a033f1ca473d6d975964a6", "3b934ca7fe378a897969617c9653eac08ce7b111" };
                return ids.FirstOrDefault(id => id == HotelId) != null;
            }
        }

        [JsonIgnore]
        public bool IsZaltavexForestTrip
        {
            get
            {
                // No hotel id of this site is known yet.
                var ids = new string[] { };
                // With an empty array, this is false for every HotelId.
                return ids.FirstOrDefault(id => id == HotelId) != null;
            }
        }
    }
}
