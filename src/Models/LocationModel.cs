/*
 * Models the property layout shown by the UI: buildings with their floors and common doors, and
 * rooms with their lock and issuing state. It also models countries and house types for filterable
 * combo boxes. BuildingModel and RoomModel derive from MvvmLight's ObservableObject, and most of
 * their properties go through Set so bindings update on change. Some setters also announce derived
 * flags such as IsEnable and IsIssued. Members marked JsonIgnore, such as Floors, FloorName, Info,
 * Reservations and KeyTag, are left for calling code to fill. Several getters turn raw strings
 * into numbers or flags, with fallbacks for text that does not parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;

namespace SydeLix.MultiFamily.Models
{
    public class BuildingModel : ObservableObject
    {
        private string _Name;
        private string _id;
        private string _PropertyId;
        private DateTime _createTime;
        private DateTime _UpdateTime;
        private List<CommonDoorModel> _CommonRooms;
        private string _BuildTypeId;

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name
        {
            get => _Name;
            set => Set(ref _Name, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id
        {
            get => _id;
            set => Set(ref _id, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "hotel_id")]
        public string PropertyId
        {
            get => _PropertyId;
            set => Set(ref _PropertyId, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "created_at")]
        public System.DateTime CreateTime
        {
            get => _createTime;
            set => Set(ref _createTime, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "updated_at")]
        public System.DateTime UpdateTime
        {
            get => _UpdateTime;
            set => Set(ref _UpdateTime, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "commonrooms")]
        public System.Collections.Generic.List<CommonDoorModel> CommonRooms
        {
            get => _CommonRooms;
            set => Set(ref _CommonRooms, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "buildingtype_id")]
        public string BuildTypeId
        {
            get => _BuildTypeId;
            set => Set(ref _BuildTypeId, value);
        }

        public int CommonDoorCount
        {
            get
            {
                // A null list counts as zero common doors. The value is computed, so no
                // notification is raised for it when CommonRooms is replaced.
                return CommonRooms?.Count() ?? 0;
            }

        }
        private System.Collections.ObjectModel.ObservableCollection<FloorModel> _floors;
        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.ObjectModel.ObservableCollection<FloorModel> Floors
        {
            // Created lazily on first read, so Floors never returns null even though JSON never
            // fills it. Assigning a new collection goes through Set and notifies.
            get => _floors ?? (_floors = new System.Collections.ObjectModel.ObservableCollection<FloorModel>());
            set => Set(ref _floors, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "room_counts")]
        public string roomCount { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "card_index")]
        public int CardIndex { get; set; }

        public int RoomCount
        {
            get
            {
                // Null or unparseable text yields 0: "12" gives 12, while "12a" gives 0.
                if (!int.TryParse(this.roomCount, out var result))
                {
                    return 0;
                }

                return result;
            }
        }
        public override string ToString()
        {
            // Makes the building's name its text form wherever the object is converted to a
            // string.
            return Name;
        }

        private int _VisualIndex;
        [Newtonsoft.Json.JsonIgnore]
        public int VisualIndex
        {
            get => _VisualIndex;
            // A UI-side index, not serialized, that notifies on change.
            set => Set(ref _VisualIndex, value);
        }
    }

    public class Country : IComboFilterItem
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string _name { get; private set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "code")]
        public string _code { get; private set; }

        public int TelNumber { get; private set; }

        /// <summary>
        /// The country name serves as the IComboFilterItem filter text.
        /// </summary>
        public string FilterText => _name;
        public Country(string name, string code, int tel)
        {
            _name = name;
            _code = code;
            TelNumber = tel;
        }
    }
    public class RoomModel : ObservableObject
    {
        private string _Name;
        private string _id;
        private string _HotelIdid;
        private string _BuildingId;
        private string _FloorId;
        private DateTime _creatTime;
        private DateTime _UpdateTime;
        private string _Status;
        private string _MobileStatus;
        private string _CardStatus;
        private DoorLockModel _Doorlock;
        private bool _IsCleaning;
        [Newtonsoft.Json.JsonIgnore]
        public string FloorName;
        [Newtonsoft.Json.JsonIgnore]
        public string _Info;

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name
        {
            get => _Name;
            set => Set(ref _Name, value);
        }
        [Newtonsoft.Json.JsonIgnore]
        public int NameDecimal
        {
            get
            {
                // int.Parse throws on a null, non-numeric or out-of-range name, and the catch maps
                // all of these to int.MaxValue. So "101" gives 101, while "A1" or "99999999999"
                // gives int.MaxValue and sorts after every numeric name in ascending order.
                try
                {
                    return int.Parse(Name);
                }
                catch
                {
                    return int.MaxValue;
                }
            }

        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id
        {
            get => _id;
            set => Set(ref _id, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "hotel_id")]
        public string HotelId
        {
            get => _HotelIdid;
            set => Set(ref _HotelIdid, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "building_id")]
        public string BuildingId
        {
            get => _BuildingId;
            set => Set(ref _BuildingId, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "floor_id")]
        public string FloorId
        {
            get => _FloorId;
            set => Set(ref _FloorId, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "rms_id")]
        public string RmsId { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "created_at")]
        public System.DateTime CreateTime
        {
            get => _creatTime;
            set => Set(ref _creatTime, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "updated_at")]
        public System.DateTime UpdateTime
        {
            get => _UpdateTime;
            set => Set(ref _UpdateTime, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "status")]
        public string Status
        {
            get => _Status;
            set
            {
                Set(ref _Status, value);
                // IsEnable depends on Status, so it is announced here. Set notifies Status only
                // when the value differs, but IsEnable is raised on every assignment.
                RaisePropertyChanged("IsEnable");
            }
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "mobile_status")]
        public string MobileStatus
        {
            get => _MobileStatus;
            set
            {
                Set(ref _MobileStatus, value);
                // IsIssued depends on both MobileStatus and CardStatus, so each of their setters
                // announces it.
                RaisePropertyChanged("IsIssued");
            }
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "card_status")]
        public string CardStatus
        {
            get => _CardStatus;
            set
            {
                Set(ref _CardStatus, value);
                RaisePropertyChanged("IsIssued");
            }
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "doorlock")]
        public DoorLockModel Doorlock
        {
            get => _Doorlock;
            set => Set(ref _Doorlock, value);
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "is_cleaning")]
        public bool IsCleaning
        {
            get => _IsCleaning;
            set => Set(ref _IsCleaning, value);
        }
        [Newtonsoft.Json.JsonIgnore]
        public string DisplayName
        {
            // Joined as "floor/room"; a null FloorName leaves a leading slash, e.g. "/101".
            get => FloorName + "/" + Name;
        }
        [Newtonsoft.Json.JsonIgnore]
        public string Info
        {
            get => _Info;
            set => Set(ref _Info, value);
        }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsEnable
        {
            get
            {
                // True only for "installed" or "updated", compared case-sensitively. Status must
                // be non-null when this is read.
                return Status.Equals("installed")
                    || Status.Equals("updated");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsIssued
        {
            get
            {
                // True when either status is "issued". MobileStatus must be non-null here, and
                // CardStatus must be too unless MobileStatus is already "issued".
                return MobileStatus.Equals("issued") || CardStatus.Equals("issued");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNotyet
        {
            get
            {
                // True when the room has no reservations. Each read of Reservations builds a
                // sorted collection.
                return this.Reservations == null || this.Reservations.Count <= 0;
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<BookingModel> _reservations;

        [Newtonsoft.Json.JsonIgnore]
        public System.Collections.ObjectModel.ObservableCollection<BookingModel> Reservations
        {
            get
            {
                // The backing collection is created lazily, so reads never see null.
                _reservations = _reservations ?? new System.Collections.ObjectModel.ObservableCollection<BookingModel>();
                // Each read returns a collection built from a fresh list ordered by CheckIn, not
                // the backing collection itself. Items added to the result are not kept, so change
                // reservations through the setter.
                return _reservations.OrderBy(o => o.CheckIn).ToList().ToObservableCollection();
            }
            set => Set(ref _reservations, value);
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "card_index")]
        public int CardIndex { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "floor_index")]
        public int FloorIndex { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "card_guest_seq_num")]
        public int Sequence { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        string _RoomInterfaceId;
        public string RoomInterfaceId
        {
            // A non-blank RmsId wins over the stored value. With RmsId "R12", reads give "R12";
            // with RmsId blank, they give whatever was last stored.
            get => string.IsNullOrWhiteSpace(RmsId) ? _RoomInterfaceId : RmsId;
            // While RmsId is non-blank, the setter stores RmsId instead of the given value. If
            // RmsId later becomes blank, reads expose that stored copy, not the assigned value.
            set => Set(ref _RoomInterfaceId, string.IsNullOrWhiteSpace(RmsId) ? value : RmsId);
        }

        [Newtonsoft.Json.JsonIgnore]
        public KeyTagModel KeyTag;
        [Newtonsoft.Json.JsonIgnore]
        private bool _HasKeyTag;

        [Newtonsoft.Json.JsonIgnore]
        public bool HasKeyTag
        {
            // The getter derives from KeyTag alone and ignores _HasKeyTag.
            get => KeyTag != null;
            // The assigned value is discarded. Setting HasKeyTag to anything after changing KeyTag
            // records whether KeyTag is non-null. PropertyChanged is raised only if that differs
            // from the last recorded state, which is how bindings learn of a new or removed tag.
            set => Set(ref _HasKeyTag, KeyTag != null);
        }
    }
    public class HouseTypeModel : IComboFilterItem
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// The house type name serves as the combo filter text.
        /// </summary>
        public string FilterText { get => Name; }

        public HouseTypeModel(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
