/*
 * Carries a building's name, common rooms and type id as a JSON body whose properties are fixed by
 * the constructor.
 */
using SydeLix.MultiFamily.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SydeLix.MultiFamily.Service
{
    public class RequestBuilding
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; }
        [JsonProperty(PropertyName = "commonrooms")]
        public List<CommonDoorModel> CommonDoors { get; }
        [JsonProperty(PropertyName = "buildingtype_id")]
        public string BuildTypeId { get; }
        /// <summary>
        /// Protected, yet serialized because of JsonProperty; it is always false, since it is
        /// readonly and nothing assigns it after its initializer.
        /// </summary>
        [JsonProperty(PropertyName = "default_floor")]
        protected readonly bool DefaultFloor = false;

        public RequestBuilding(string name, List<CommonDoorModel> commondoors, string typeId)
        {
            Name = name;
            CommonDoors = commondoors;
            BuildTypeId = typeId;
        }
    }
}
