/*
 * Room settings body with two constructors, each filling a different subset of properties; members
 * a constructor skips keep their defaults.
 */
using Newtonsoft.Json;
namespace SydeLix.MultiFamily.Service
{
    class RequestRoom
    {
        [JsonProperty(PropertyName = "name")]
        string Name { get; }
        [JsonProperty(PropertyName = "allow_keytag")]
        public bool UseKeyTag { get; }

        [JsonProperty(PropertyName = "advertise_strength")]
        public int TxAdvertize { get; }
        [JsonProperty(PropertyName = "connected_strength")]
        public int TxConnected { get; }

        public RequestRoom(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Leaves the private Name null; keytag true sets the strengths to 5 and 7, while false
        /// leaves both at 0.
        /// </summary>
        public RequestRoom(bool keytag)
        {
            UseKeyTag = keytag;
            if (keytag)
            {
                TxAdvertize = 5;
                TxConnected = 7;
            }
        }
    }
}
