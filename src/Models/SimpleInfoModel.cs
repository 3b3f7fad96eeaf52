/*
 * Minimal name and id pair; JsonContext uses it for buildings and floors, and StaffOperation
 * displays only the Name.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Models
{
    public class SimpleInfoModel
    {
        /// <summary>
        /// Name
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get; set;
        }
        /// <summary>
        /// Id
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get; set;
        }
    }
}
