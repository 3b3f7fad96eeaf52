/*
 * A floor as sent by the server, made observable for binding. Name and Rooms raise change
 * notifications. Rooms is not read from JSON and is filled locally. NameDecimal turns the floor
 * name into a numeric sort key.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    public class FloorModel : ObservableObject
    {
        private string _Name;
        private ObservableCollection<RoomModel> _rooms;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get => _Name; set => Set(ref _Name, value); }
        /// <summary>
        /// Numeric floor names sort by value; names that do not parse get int.MaxValue and so sort
        /// after all numeric names.
        /// </summary>
        [JsonIgnore]
        public int NameDecimal
        {
            get
            {
                try
                {
                    // int.Parse throws on null, empty, non-digit or out-of-range text, such as
                    // "B1" or "1F". The catch turns every one of these into int.MaxValue.
                    return int.Parse(Name);
                }
                catch
                {
                    return int.MaxValue;
                }
            }
        }
        [JsonProperty(PropertyName = "hotel_id")]
        public string PropertyId { get; set; }
        [JsonProperty(PropertyName = "building_id")]
        public string BuildingId { get; set; }
        [JsonProperty(PropertyName = "floor_index")]
        public int Index { get; set; }
        [JsonProperty(PropertyName = "created_at")]
        public DateTime CreateTime { get; set; }
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime UpdateTime { get; set; }

        [JsonIgnore]
        public ObservableCollection<RoomModel> Rooms
        {
            // Created on first read, so callers can Add to Rooms without checking for null. This
            // lazy creation raises no PropertyChanged.
            get => _rooms ?? (_rooms = new ObservableCollection<RoomModel>());
            // Assigning a collection notifies bindings. If null is assigned, the next read creates
            // a fresh empty collection.
            set => Set(ref _rooms, value);
        }

        /// <summary>
        /// The "all floors" entry of a floor filter.
        /// </summary>
        [JsonIgnore]
        public bool IsFloorTotal { get; set; }

        /// <summary>
        /// Returns Name, so a floor shows its name wherever it is displayed as text.
        /// </summary>
        public override string ToString() => Name;
    }
}
