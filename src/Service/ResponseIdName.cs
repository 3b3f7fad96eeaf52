/*
 * Reads an id and name pair from JSON; the private setters let Newtonsoft fill both values while
 * other code can only read them.
 */
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseIdName
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; private set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; private set; }
    }
}
