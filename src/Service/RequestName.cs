/*
 * JSON body carrying a single name, set once through the constructor.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class RequestName
    {
        [JsonProperty(PropertyName = "name")]
        private string Name { get; set; }

        public RequestName(string name)
        {
            Name = name;
        }
    }
}
