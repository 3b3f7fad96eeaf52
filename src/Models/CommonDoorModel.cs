/*
 * A common door as sent by the server, made bindable through MvvmLight's ObservableObject. Only
 * IsSelected raises change notifications through Set. The other properties are plain, so a view
 * bound to them does not refresh when they change.
 */
using System;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    public class CommonDoorModel : ObservableObject
    {
        private bool _IsSelected;

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "hotel_id")]
        public string HotelId { get; set; }
        [JsonProperty(PropertyName = "building_id")]
        public string BuildingId { get; set; }
        [JsonProperty(PropertyName = "card_index")]
        public int CardIndex { get; set; }
        [JsonProperty(PropertyName = "created_at")]
        public DateTime Created { get; set; }
        [JsonProperty(PropertyName = "updated_at")]
        public DateTime Updated { get; set; }

        /// <summary>
        /// Set from the property's door locks: a door lock refers to this door and is installed.
        /// </summary>
        [JsonIgnore]
        public bool IsInstalled { get; set; }
        [JsonIgnore]
        public bool IsSelected { get => _IsSelected; set => Set(ref _IsSelected, value); }

        /// <summary>
        /// Returns Name, so a list or combo box that shows the object displays the door's name.
        /// </summary>
        public override string ToString() => Name;
    }
}
