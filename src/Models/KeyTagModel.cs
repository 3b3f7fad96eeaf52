/*
 * Holds one record with its own id and name, id links to a hotel, building, floor and room, and
 * created and updated times, all mapped to snake_case JSON names. Each setter goes through
 * MvvmLight's Set, which stores the value and raises PropertyChanged only when it differs. Views
 * bound to these properties therefore refresh only on a real change.
 */
using System;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;

namespace SydeLix.MultiFamily.Models
{
    /// <summary>
    /// Bindable model whose change notifications let views bind to it directly. The same object can
    /// be filled by Newtonsoft deserialization.
    /// </summary>
    public class KeyTagModel : ObservableObject
    {
        private string _Name;
        private string _id;
        /// <summary>
        /// Backing field for HotelId.
        /// </summary>
        private string _HotelIdid;
        private string _BuildingId;
        private string _FloorId;
        private string _RoomId;
        private DateTime _creatTime;
        private DateTime _UpdateTime;

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Set compares with the stored value and returns false without notifying when they
                // are equal. The other setters follow the same pattern.
                Set(ref _Name, value);
            }
        }

        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                Set(ref _id, value);
            }
        }

        [JsonProperty(PropertyName = "hotel_id")]
        public string HotelId
        {
            get
            {
                return _HotelIdid;
            }
            set
            {
                Set(ref _HotelIdid, value);
            }
        }

        [JsonProperty(PropertyName = "building_id")]
        public string BuildingId
        {
            get
            {
                return _BuildingId;
            }
            set
            {
                Set(ref _BuildingId, value);
            }
        }

        [JsonProperty(PropertyName = "floor_id")]
        public string FloorId
        {
            get
            {
                return _FloorId;
            }
            set
            {
                Set(ref _FloorId, value);
            }
        }

        [JsonProperty(PropertyName = "room_id")]
        public string RoomId
        {
            get
            {
                return _RoomId;
            }
            set
            {
                Set(ref _RoomId, value);
            }
        }

        /// <summary>
        /// created_at and updated_at are read straight into DateTime. A field absent from the JSON
        /// leaves default(DateTime).
        /// </summary>
        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreateTime
        {
            get
            {
                return _creatTime;
            }
            set
            {
                Set(ref _creatTime, value);
            }
        }

        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdateTime
        {
            get
            {
                return _UpdateTime;
            }
            set
            {
                Set(ref _UpdateTime, value);
            }
        }
    }
}
