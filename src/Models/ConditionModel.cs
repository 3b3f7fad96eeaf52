/*
 * Holds view-model data for staff members, tenant cards, tenant prohibition history and time
 * zones, mostly read from JSON by Newtonsoft.Json and shown through bindings. StaffModel and
 * TimeZoneModel derive from MvvmLight's ObservableObject, so their Set-backed properties raise
 * change notifications. Most other staff fields have private setters that only the deserializer
 * fills. Display strings such as dates, roles and key counts are computed on each read from the
 * stored raw values, so there is no cached text to refresh.
 */
using System;
using GalaSoft.MvvmLight;

namespace SydeLix.MultiFamily.Models
{
    public class StaffModel : ObservableObject
    {
        /// <summary>
        /// Roles whose staff may hold mobile keys; IsEnableMobileKey checks the parsed RoleType
        /// against this shared set.
        /// </summary>
        static System.Collections.Generic.HashSet<Enums.RoleType> EnableMobileKey = new System.Collections.Generic.HashSet<Enums.RoleType>
        {
            Enums.RoleType.MASTER,
            Enums.RoleType.MANAGER,
            Enums.RoleType.HOUSEKEEPING,
            Enums.RoleType.MANAGER_MOBILEKEY,
        };

        private string _status;

        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string ID { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "hotel_id")]
        public string HotelId { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "phone_number")]
        public string PhoneNumber { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "role")]
        public string Role { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "status")]
        public string Status
        {
            get => _status;
            // Set raises PropertyChanged only when the value differs, so Status is the one staff
            // field whose later changes bindings can follow.
            set => Set(ref _status, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "desc")]
        public string Desc { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "created_at")]
        public System.DateTime Created { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "updated_at")]
        public System.DateTime Updated { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mobilekey_count")]
        public string MobileKeyCount { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "cardkey_count")]
        public string CdKeyCount { get; set; }

        /// <summary>
        /// Created as ticks, giving a plain numeric sort key.
        /// </summary>
        public long SortCreatedAt => Created.Ticks;

        /// <summary>
        /// Converts to local time, then formats with the current culture's short date and short
        /// time pattern ("g").
        /// </summary>
        public string CreateString => Created.ToLocalTime().ToString("g");

        [Newtonsoft.Json.JsonIgnore]
        public string PhoneNumberString
        {
            get
            {
                // Only the third item of the tuple returned for the raw number is exposed.
                var util = Commons.Util.GetPhoneNumber(PhoneNumber);
                return util.Item3;
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Enums.RoleType RoleType => Role.GetEnum<Enums.RoleType>();

        [Newtonsoft.Json.JsonIgnore]
        public string RoleDisplayText
             => RoleType.ToDisplay();

        [Newtonsoft.Json.JsonIgnore]
        public bool IsEnableMobileKey => EnableMobileKey.Contains(RoleType);

        public string Keys
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                // Counts are stored as strings, and a missing, non-numeric, zero or negative count
                // is left out. With MobileKeyCount "3" and CdKeyCount "2" the result is "M:3 C:2".
                // With only "3" it is "M:3 " with a trailing space, and with neither it is an
                // empty string.
                if (int.TryParse(MobileKeyCount, out var mobileKeyCount) && mobileKeyCount > 0)
                {
                    sb.Append($"M:{mobileKeyCount} ");
                }
                if (int.TryParse(CdKeyCount, out var cdKeyCount) &&cdKeyCount > 0)
                {
                    sb.Append($"C:{cdKeyCount}");
                }
                return sb.ToString();
            }
        }
    }

    public class TenantCardModel : ObservableObject
    {
        /// <summary>
        /// The full 32-bit value; the three read-only views below format or narrow it.
        /// </summary>
        private uint _Number;
        public string Name => Convert.ToString(_Number);
        /// <summary>
        /// Eight uppercase hex digits, zero-padded: 0x0001ABCD gives "0001ABCD".
        /// </summary>
        public string NumberHex => string.Format("{0:X8}", _Number);
        /// <summary>
        /// In an unchecked context this keeps only the low 16 bits, so 0x0001ABCD becomes 0xABCD
        /// (43981) while Name still shows 109517.
        /// </summary>
        public ushort Number => (ushort)_Number;

        public TenantCardModel(uint number)
        {
            _Number = number;
        }
    }

    public class TenantProhibitHistoryModel
    {
        private DateTime _Created;
        public string TenantCards { get; }
        public string BuildingName { get; }
        public string Created => _Created.ToString("G");
        public TenantProhibitHistoryModel(string cards, string building, DateTime created)
        {
            TenantCards = cards;
            BuildingName = building;
            // Converted to local time once here, and Created formats that stored value with the
            // general "G" pattern; a value already of Local kind is not shifted again.
            _Created = created.ToLocalTime();
        }
    }

    public class TimeZoneModel : ObservableObject, IComboFilterItem
    {
        private string _code;
        private string _DisplayName;

        public string Code
        {
            get => _code;
            set => Set(ref _code, value);
        }
        public string DisplayName
        {
            get => _DisplayName;
            set => Set(ref _DisplayName, value);
        }
        public string ZoneId { get; set; }

        /// <summary>
        /// IComboFilterItem filter text, which follows DisplayName.
        /// </summary>
        public string FilterText => DisplayName;
        public TimeZoneModel(string displayName, string code, string zoneId)
        {
            DisplayName = displayName;
            Code = code;
            ZoneId = zoneId;
        }
    }
}
