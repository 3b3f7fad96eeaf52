/*
 * Builds a hotel creation body with name, country code, timezone, address and common rooms, all
 * read-only and set once by the constructor.
 */
using SydeLix.MultiFamily.Models;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SydeLix.MultiFamily.Service
{
    public class RequestCreateHotel
    {
        [JsonProperty(PropertyName = "name")]
        public string name { get; }
        [JsonProperty(PropertyName = "country_code")]
        public string country { get; }
        [JsonProperty(PropertyName = "timezone")]
        public string timezone { get; }
        [JsonProperty(PropertyName = "address")]
        public string adress { get; }
        [JsonProperty(PropertyName = "commonrooms")]
        public List<CommonDoorModel> Commonromms { get; }
        
        public RequestCreateHotel(string name,string country, string city, string detail, List<CommonDoorModel> commonDoors)
        {
            this.name = name;
            this.country = country;
            // The constructor's city argument fills the "timezone" key, and detail fills "address"
            // on the next line, so whatever a caller passes as city is sent as the timezone.
            this.timezone = city;
            this.adress = detail;
            this.Commonromms = commonDoors;
        }
        
    }
    

   

}
